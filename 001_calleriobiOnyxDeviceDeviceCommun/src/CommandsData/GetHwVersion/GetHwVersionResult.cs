/*
 * Reply holding the hardware version as text, unlike the integer hardware field in VersionInfo.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetHwVersion;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetHwVersionResult
{
    [JsonProperty("hwVersion")]
    public string HwVersion { get; set; }
}
