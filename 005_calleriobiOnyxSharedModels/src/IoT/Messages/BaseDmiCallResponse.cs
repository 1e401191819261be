using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.IoT.Messages
{
    /// <summary>
    /// Answer of a device to a direct method invocation: whether it succeeded, and the error if not.
    /// </summary>
    public class BaseDmiCallResponse
    {
        [JsonProperty("success")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public ErrorResponse Error { get; set; }
    }

    /// <summary>
    /// Answer of a direct method invocation that carries a result.
    /// </summary>
    public class BaseDmiCallResponse<TResult> : BaseDmiCallResponse
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public TResult Result { get; set; }
    }

    /// <summary>
    /// Answer to a "queryMsg" call: the device's reply on the logic channel.
    /// </summary>
    public class QueryMsgResponse : BaseDmiCallResponse<QueryMsgResult>
    {
    }

    public class QueryMsgResult
    {
        /// <summary>
        /// Base64 of the reply, as the device sent it.
        /// </summary>
        [JsonProperty("msgResult")]
        public string msgResult { get; set; }
    }
}
