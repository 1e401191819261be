/*
 * Parameterless command that sends only the method name getDeviceInfo.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetDeviceInfo;

[ExcludeFromCodeCoverage]
internal sealed class GetDeviceInfoCommandDto : BaseCommandDto
{
    public override string Method => "getDeviceInfo";
}
