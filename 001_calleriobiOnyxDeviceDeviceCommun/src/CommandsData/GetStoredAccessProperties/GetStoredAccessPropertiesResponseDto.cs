/*
 * Reads the JSON array "apids" into a read-only list of Guid values, one per entry.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;

public sealed class GetStoredAccessPropertiesResponseDto
{
    [JsonProperty("apids")]
    public IReadOnlyList<Guid> AccessPropertyIds { get; set; }
}
