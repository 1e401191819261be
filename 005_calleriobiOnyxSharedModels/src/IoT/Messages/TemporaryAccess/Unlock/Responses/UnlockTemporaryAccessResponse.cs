using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses.Item;

namespace callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses
{
    /// <summary>
    /// Answer to a temporary unlock: the grant the device made.
    /// </summary>
    public class UnlockTemporaryAccessResponse : BaseDmiCallResponse<UnlockTemporaryAccessResult>
    {
    }
}
