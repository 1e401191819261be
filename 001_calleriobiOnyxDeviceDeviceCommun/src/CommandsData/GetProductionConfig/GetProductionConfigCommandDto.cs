/*
 * Requests "getProductionConfig" from the device; the Method override is its only member, so it
 * adds no params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProductionConfig;

internal sealed class GetProductionConfigCommandDto : BaseCommandDto
{
    public override string Method => "getProductionConfig";
}
