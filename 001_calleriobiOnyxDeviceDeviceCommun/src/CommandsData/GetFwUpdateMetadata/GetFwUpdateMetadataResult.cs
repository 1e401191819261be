/*
 * Firmware update metadata reply that combines version details in VersionInfo with production
 * identity in ProductionInfo; either one is null when its key is missing.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetFwUpdateMetadata;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public class GetFwUpdateMetadataResult
{
    [JsonProperty("versions")]
    public VersionInfo Versions { get; set; }

    [JsonProperty("production")]
    public ProductionInfo Production { get; set; }
}
