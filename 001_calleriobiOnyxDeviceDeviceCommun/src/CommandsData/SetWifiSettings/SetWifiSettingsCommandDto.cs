/*
 * Sends "setWifiSettings" with Params under "params", carrying ssid, password and the encStandard
 * integer.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettings;

internal sealed class SetWifiSettingsCommandDto : BaseCommandDto
{
    public override string Method => "setWifiSettings";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
