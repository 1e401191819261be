/*
 * Parameters for finger image transmission.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.EnableFingerImageTransmission;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class Params
{
    [JsonProperty("enable")]
    public bool Enable { get; set; }
        
    /// <summary>
    /// ValidUntil is passed as raw text; no date format is enforced or parsed here.
    /// </summary>
    [JsonProperty("validUntil")]
    public string ValidUntil { get; set; }
}
