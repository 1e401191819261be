/*
 * Command resetFactoryDefault whose params carry the device id under the devid key.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.FactoryReset;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FactoryResetCommandDto : BaseCommandDto
{
    public override string Method => "resetFactoryDefault";

    [JsonProperty("params")]
    public Params Params { get; set; }
}

/// <summary>
/// Each namespace declares its own Params type, so same-named classes elsewhere are distinct and
/// must be qualified when namespaces are mixed.
/// </summary>
internal sealed class Params
{
    [JsonProperty("devid")]
    public string DeviceId { get; set; }
}
