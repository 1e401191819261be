/*
 * Carries a single integer written under the JSON key "rsaPkcs".
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetPublicKey;

internal sealed class GetPublicKeyParams
{
    [JsonProperty("rsaPkcs")]
    public int RsaPkcs { get; set; }
}
