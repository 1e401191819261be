using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages
{
    /// <summary>
    /// An error a device answered with: its code and message.
    /// </summary>
    public class ErrorResponse
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return $"{Code}: {Message}";
        }
    }
}
