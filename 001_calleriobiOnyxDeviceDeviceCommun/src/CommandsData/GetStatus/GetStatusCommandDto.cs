/*
 * Requests "getStatus"; it adds no params beyond the Method override.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStatus;

internal sealed class GetStatusCommandDto : BaseCommandDto
{
    public override string Method => "getStatus";
}
