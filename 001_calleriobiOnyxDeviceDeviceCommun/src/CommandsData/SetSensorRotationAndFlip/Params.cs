/*
 * Writes a single integer under the JSON key "imgRotFlip".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSensorRotationAndFlip;

public class Params
{
    [JsonProperty("imgRotFlip")]
    public int ImgRotFlip { get; set; }
}
