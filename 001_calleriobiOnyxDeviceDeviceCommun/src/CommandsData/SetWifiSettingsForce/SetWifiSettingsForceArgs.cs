/*
 * Holds the ssid and password strings, matching the internal Params.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettingsForce;

public class SetWifiSettingsForceArgs
{
    public string? Ssid { get; set; }
    public string? Password { get; set; }
}
