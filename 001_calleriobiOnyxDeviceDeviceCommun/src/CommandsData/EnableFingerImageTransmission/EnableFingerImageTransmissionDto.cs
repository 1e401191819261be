/*
 * Command enableFingerImageTransmission whose params object switches transmission on or off and
 * carries a validUntil string.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.EnableFingerImageTransmission;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class EnableFingerImageTransmissionDto : BaseCommandDto
{
    public override string Method => "enableFingerImageTransmission";

    [JsonProperty("params")]
    public Params Params { get; set; }
}
