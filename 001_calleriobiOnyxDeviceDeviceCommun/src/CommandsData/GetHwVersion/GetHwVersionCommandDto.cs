/*
 * Parameterless command that sends only the method name getHwVersion.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetHwVersion;

[ExcludeFromCodeCoverage]
internal sealed class GetHwVersionCommandDto : BaseCommandDto
{
    public override string Method => "getHwVersion";
}
