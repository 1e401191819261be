/*
 * Holds the outcome of an API call, serialized as a success flag and a numeric code.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall
{
    public sealed class ApiCallResultDto
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }
    }
}
