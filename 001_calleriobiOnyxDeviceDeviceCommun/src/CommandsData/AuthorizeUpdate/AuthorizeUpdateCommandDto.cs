/*
 * Builds the authorizeUpdate command: the fixed method name plus a params object whose upvers key
 * carries the version.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.AuthorizeUpdate;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
internal sealed class AuthorizeUpdateCommandDto : BaseCommandDto
{
    public override string Method => "authorizeUpdate";

    [JsonProperty("params")]
    public Params Params { get; set; }
}

/// <summary>
/// This type has no opt-in attribute, so Newtonsoft writes any added public property under its C#
/// name.
/// </summary>
internal sealed class Params
{
    [JsonProperty("upvers")]
    public string UpVers { get; set; }
}
