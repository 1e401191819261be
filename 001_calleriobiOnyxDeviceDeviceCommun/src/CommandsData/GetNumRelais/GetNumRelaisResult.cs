/*
 * Reply carrying NrOfRelais from the devNRel key; a missing key reads as 0.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetNumRelais;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetNumRelaisResult
{
    [JsonProperty("devNRel")]
    public int NrOfRelais { get; set; }
}
