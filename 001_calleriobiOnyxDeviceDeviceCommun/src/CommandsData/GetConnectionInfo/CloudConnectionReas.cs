using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

/// <summary>
/// Why the cloud link is in its state ("conreas"). The device writes the member name as a string.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum CloudConnectionReas
{
    unknown = 0,
    dns_resolution_failed = 1,
    connection_timeout = 2,
    sslHandshakeError = 3,
    iothub_not_found = 4,
    device_certificate_address_and_key_mismatch = 5,
}
