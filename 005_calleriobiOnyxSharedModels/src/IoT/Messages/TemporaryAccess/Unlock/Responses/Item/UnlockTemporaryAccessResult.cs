using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses.Item
{
    /// <summary>
    /// A temporary access grant: its id (to remove it) and until when it lasts.
    /// </summary>
    public class UnlockTemporaryAccessResult
    {
        [JsonProperty("accessId")]
        public uint AccessId { get; set; }

        [JsonProperty("unlockUntil")]
        public string UnlockUntil { get; set; }
    }
}
