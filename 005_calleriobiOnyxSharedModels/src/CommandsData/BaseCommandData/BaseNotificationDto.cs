/*
 * Two message shapes carry a "method" field: an abstract base whose subclasses fix the method
 * string, and a separate sealed generic type whose method and params are both settable.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData
{
    public abstract class BaseNotificationDto
    {
        [JsonProperty("method")]
        public abstract string Method { get; }
    }

    public sealed class BaseNotificationDto<T>
    {
        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("params")]
        public T Parameters { get; set; }
    }
}
