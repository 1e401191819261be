/*
 * Sends "setCertificate" with Params under "params", holding a session id and a certificate chain
 * string.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetCertificate;

internal sealed class SetCertificateCommandDto : BaseCommandDto
{
    public override string Method => "setCertificate";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
