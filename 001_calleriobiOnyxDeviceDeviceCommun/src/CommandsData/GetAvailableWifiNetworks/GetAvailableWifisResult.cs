/*
 * Wi-Fi scan reply held as an array of networks; a missing networks key leaves the array null.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetAvailableWifisResult
{
    [JsonProperty("networks")]
    public Network[] Networks { get; set; }

}
