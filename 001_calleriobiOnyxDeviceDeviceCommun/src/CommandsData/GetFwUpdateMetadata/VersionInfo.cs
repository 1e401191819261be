/*
 * Version block of the update metadata: nested API versions, a System.Version for the software and
 * an integer hardware revision.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetFwUpdateMetadata;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class VersionInfo
{
    [JsonProperty("api")]
    public ApiInfo Api { get; set; }

    [JsonProperty("software")]
    public Version Software { get; set; }

    [JsonProperty("hardware")]
    public int Hardware { get; set; }
}
