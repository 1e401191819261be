/*
 * Maps three integers from the reply, "chunkSize", "fromFilePos" and "toFilePos"; each stays 0
 * when its key is absent.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;

public class StartLocalUpdateResult
{
    [JsonProperty("chunkSize")]
    public int ChunkSize { get; set; }

    [JsonProperty("fromFilePos")]
    public int FromFilePos { get; set; }

    [JsonProperty("toFilePos")]
    public int ToFilePos { get; set; }
}
