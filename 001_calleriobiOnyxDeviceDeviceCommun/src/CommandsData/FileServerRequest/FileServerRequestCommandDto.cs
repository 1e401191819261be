/*
 * Command fileServerRequest wrapping a request whose method, uri and content are held in this
 * namespace's Params class.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.FileServerRequest;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class FileServerRequestCommandDto : BaseCommandDto
{
    public override string Method => "fileServerRequest";

    [JsonProperty("params")]
    public Params Params { get; set; }
}
