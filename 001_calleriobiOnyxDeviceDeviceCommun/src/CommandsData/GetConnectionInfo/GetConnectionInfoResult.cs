/*
 * Newtonsoft.Json deserialization target for JSON carrying a "result" object and an integer "id".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo
{
    public class GetConnectionInfoResult
    {
        [JsonProperty("result")] public GetConnectionInfoDTO Result { get; set; }
        /// <summary>
        /// A missing "id" leaves 0.
        /// </summary>
        [JsonProperty("id")] public int Id { get; set; }
    }
}
