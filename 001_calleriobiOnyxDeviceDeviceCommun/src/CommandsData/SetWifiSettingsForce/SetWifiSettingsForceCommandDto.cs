/*
 * Sends "setWifiSettingsForce" with Params under "params", carrying only ssid and password.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettingsForce;

internal sealed class SetWifiSettingsForceCommandDto : BaseCommandDto
{
    public override string Method => "setWifiSettingsForce";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
