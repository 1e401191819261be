/*
 * Requests "getReplaceTokenList"; only the Method override is declared, so it adds no params.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetReplaceTokenList;

internal sealed class GetReplaceTokenListCommandDto : BaseCommandDto
{
    public override string Method => "getReplaceTokenList";
}
