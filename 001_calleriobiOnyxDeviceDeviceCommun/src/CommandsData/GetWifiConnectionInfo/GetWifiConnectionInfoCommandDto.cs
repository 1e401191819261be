/*
 * Requests "getWifiConnectionInfo"; only the Method override is declared, so no params are added.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetWifiConnectionInfo;

internal sealed class GetWifiConnectionInfoCommandDto : BaseCommandDto
{
    public override string Method => "getWifiConnectionInfo";
}
