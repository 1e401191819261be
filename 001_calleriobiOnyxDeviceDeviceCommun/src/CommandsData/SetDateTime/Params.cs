/*
 * Carries seven integer fields under the keys "tsec" through "twda"; none is range-checked here,
 * so a value such as Tmon = 13 is serialized unchanged.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDateTime;

public class Params
{
    [JsonProperty("tsec")]
    public int Tsec { get; set; }

    [JsonProperty("tmin")]
    public int Tmin { get; set; }

    [JsonProperty("thou")]
    public int Thou { get; set; }

    [JsonProperty("tday")]
    public int Tday { get; set; }

    [JsonProperty("tmon")]
    public int Tmon { get; set; }

    [JsonProperty("tyear")]
    public int Tyear { get; set; }

    [JsonProperty("twda")]
    public int Twda { get; set; }
}
