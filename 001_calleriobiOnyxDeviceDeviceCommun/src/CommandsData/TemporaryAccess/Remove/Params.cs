/*
 * Parameters for removing a temporary access entry, serialized under the JSON key accessId.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.TemporaryAccess.Remove
{
    public class Params
    {
        [JsonProperty("accessId")]
        public uint AccessId { get; set; }
    }
}
