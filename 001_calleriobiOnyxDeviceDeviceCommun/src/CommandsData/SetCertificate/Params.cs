/*
 * Carries a nullable "sessid" and the certificate chain string under "cert".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetCertificate;

internal sealed class Params
{
    [JsonProperty("sessid")]
    public int? SessionId { get; set; }

    [JsonProperty("cert")]
    public string? CertificateChain { get; set; }
}
