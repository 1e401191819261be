/*
 * Command sending deleteAP, with the list of access property identifiers typed through
 * DeleteAccessPropertiesParamsDto as the generic argument.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.DeleteAccessProperties;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
public sealed class DeleteAccessPropertiesCommandDto : BaseCommandDto<DeleteAccessPropertiesParamsDto>
{
    public override string Method => "deleteAP";
}
