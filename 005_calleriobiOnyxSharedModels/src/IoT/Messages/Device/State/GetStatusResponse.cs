/*
 * Describes the JSON of a device's reply to a status query: the generic response wrapper carries
 * the device id, online and system state, firmware version and Wi-Fi state.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.Device.State
{
    /// <summary>
    /// Answer to "getStatus".
    /// </summary>
    public class GetStatusResponse : BaseDmiCallResponse<GetStatusResult>
    {
    }

    /// <summary>
    /// The status a device reports about itself.
    /// </summary>
    public class GetStatusResult
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("onlineStatus")]
        public DeviceOnlineStatus OnlineStatus { get; set; }

        [JsonProperty("systemStatus")]
        public DeviceSystemStatus SystemStatus { get; set; }

        /// <summary>
        /// Kept as the device's text, with no parsing or format check here.
        /// </summary>
        [JsonProperty("fwVersion")]
        public string FirmwareVersion { get; set; }

        [JsonProperty("wifiState")]
        public WifiState WifiState { get; set; }
    }
}
