/*
 * Parameterless command that sends only the method name disableBleUpdateService; no params member
 * is declared here.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.DisableBleUpdateService;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
internal sealed class DisableBleUpdateServiceCommandDto : BaseCommandDto
{
    public override string Method => "disableBleUpdateService";
}
