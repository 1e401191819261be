/*
 * Holds the same three fields as the internal Params, as a public type.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettings;

public class SetWifiSettingsArgs
{
    public string? Ssid { get; set; }
    public string? Password { get; set; }
    public int EncStandard { get; set; }
}
