/*
 * Parameters for unlocking temporary access, serialized as unlockUntil, temporaryKey and profile;
 * unlockUntil is kept as a string, so its format is not checked here.
 */
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.TemporaryAccess.Unlock
{
    public class Params
    {
        [JsonProperty("unlockUntil")]
        public string UnlockUntil { get; set; }

        [JsonProperty("temporaryKey")]
        public string TemporaryKey { get; set; }

        [JsonProperty("profile")]
        public UnlockProfile Profile { get; set; }
    }
}
