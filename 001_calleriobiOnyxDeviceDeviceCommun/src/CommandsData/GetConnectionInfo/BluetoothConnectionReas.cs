using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

/// <summary>
/// Why the Bluetooth link is in its state ("conreas"). The device writes the member name as a string.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum BluetoothConnectionReas
{
    unknown = 0,
}
