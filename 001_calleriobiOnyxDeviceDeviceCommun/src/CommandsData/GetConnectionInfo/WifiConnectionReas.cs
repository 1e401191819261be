using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

/// <summary>
/// Why the Wi-Fi link is in its state ("conreas"). The device writes the member name as a string.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum WifiConnectionReas
{
    unknown = 0,
    ssid_not_found = 1,
    timeout = 2,
}
