/*
 * Requests "getProductionState"; the Method override is its only member, with no params added.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionState;

internal sealed class GetProductionStateCommandDto : BaseCommandDto
{
    public override string Method => "getProductionState";
}
