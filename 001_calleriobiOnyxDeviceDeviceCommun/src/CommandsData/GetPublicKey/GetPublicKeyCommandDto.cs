/*
 * Sends "getPublicKey" with GetPublicKeyParams written under "params", whose only field is the
 * integer "rsaPkcs".
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetPublicKey;

internal sealed class GetPublicKeyCommandDto : BaseCommandDto
{
    public override string Method => "getPublicKey";

    [JsonProperty("params")]
    public GetPublicKeyParams? Params { get; set; }
}
