/*
 * Requests "getOwningChallenge" from the device; only the Method override is added, with no
 * params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetOwningChallenge;

internal sealed class GetOwningChallengeCommandDto : BaseCommandDto
{
    public override string Method => "getOwningChallenge";
}
