/*
 * Names the device method "getNumOfRelais" through the Method override and adds no params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetNumRelais;

internal sealed class GetNumRelaisCommandDto : BaseCommandDto
{
    public override string Method => "getNumOfRelais";
}
