/*
 * Requests "getSwVersion"; only the Method override is declared, with no params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSwVersion;

internal sealed class GetSwVersionCommandDto : BaseCommandDto
{
    public override string Method => "getSwVersion";
}
