/*
 * Requests "startProduction"; only the Method override is declared, with no params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartProduction;

internal sealed class StartProductionCommandDto : BaseCommandDto
{
    public override string Method => "startProduction";
}
