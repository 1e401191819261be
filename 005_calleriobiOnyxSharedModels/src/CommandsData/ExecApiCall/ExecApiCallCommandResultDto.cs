/*
 * Reply shape for execApiCall, nesting the call outcome under apiCallResponse.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall
{
    public sealed class ExecApiCallCommandResultDto
    {
        [JsonProperty("apiCallResponse")]
        public ApiCallResultDto ApiCallResponse { get; set; }
    }

}
