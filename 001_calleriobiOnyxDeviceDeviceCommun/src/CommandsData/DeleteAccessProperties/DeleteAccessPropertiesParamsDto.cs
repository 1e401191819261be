/*
 * Parameter object for deleteAP that holds the identifiers to delete.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.DeleteAccessProperties;

/// <summary>
/// The list defaults to empty, so an unset instance serializes apids as [] rather than null.
/// </summary>
[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public sealed class DeleteAccessPropertiesParamsDto
{
    /// <summary>
    /// Access property list
    /// </summary>
    [JsonProperty("apids")]
    public IReadOnlyList<System.Guid> AccessPropertyIds { get; set; } = [];
}
