/*
 * Requests "getUpdateState"; it adds no params beyond the Method override.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetUpdateState;

internal sealed class GetUpdateStateCommandDto : BaseCommandDto
{
    public override string Method => "getUpdateState";
}
