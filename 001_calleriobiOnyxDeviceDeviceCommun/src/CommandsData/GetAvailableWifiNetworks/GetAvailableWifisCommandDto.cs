/*
 * Parameterless command that sends only the method name getAvailableWifis, with no params member
 * declared.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;

[ExcludeFromCodeCoverage]
internal sealed class GetAvailableWifisCommandDto : BaseCommandDto
{
    public override string Method => "getAvailableWifis";
}
