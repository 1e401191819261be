using callerio.biOnyx.Shared.JsonRpc;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.JsonRpc.CertificateSigning
{
    /// <summary>
    /// Tells the device that its certificate signing request was refused.
    /// </summary>
    public class NotifyCsrForbiddenParams
    {
        [JsonProperty("sessid")]
        public int? SessionId { get; set; }

        [JsonProperty("error")]
        public JsonRpcErrorCode ErrorCode { get; set; }

        [JsonProperty("errorReason")]
        public string ErrorReason { get; set; }
    }

    /// <summary>
    /// Hands the device its signed certificate (PEM) for a signing session.
    /// </summary>
    public class SetCertificateParams
    {
        [JsonProperty("sessid")]
        public int? SessionId { get; set; }

        [JsonProperty("certificate")]
        public string Certificate { get; set; }

        /// <summary>
        /// The CA chain (PEM) above the certificate.
        /// </summary>
        [JsonProperty("certificateChain")]
        public string CertificateChain { get; set; }
    }
}
