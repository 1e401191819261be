/*
 * Four integer API versions for cloud, app, firmware and update, nested in the firmware update
 * metadata; missing keys read as 0.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetFwUpdateMetadata;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class ApiInfo
{
    [JsonProperty("cloud")]
    public int Cloud { get; set; }

    [JsonProperty("app")]
    public int App { get; set; }

    [JsonProperty("firmware")]
    public int Firmware { get; set; }

    [JsonProperty("update")]
    public int Update { get; set; }
}
