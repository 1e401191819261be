/*
 * Requests the device method "getSavedAPs"; its Method override is its only member.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;

public sealed class GetStoredAccessPropertiesCommandDto
    : BaseCommandDto
{
    public override string Method => "getSavedAPs";
}
