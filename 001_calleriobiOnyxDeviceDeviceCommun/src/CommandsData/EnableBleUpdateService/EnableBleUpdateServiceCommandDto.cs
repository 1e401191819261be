/*
 * Parameterless command that sends only the method name enableBleUpdateService; no params member
 * is declared here.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.EnableBleUpdateService;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
internal sealed class EnableBleUpdateServiceCommandDto : BaseCommandDto
{
    public override string Method => "enableBleUpdateService";
}
