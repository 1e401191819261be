using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

/// <summary>
/// State of a link as the device reports it under "constate". The device writes the member name as a string.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ConnectionStateInfo
{
    state_down = 0,
    state_pending = 1,
    state_up = 2,
    state_failure = 3,
}
