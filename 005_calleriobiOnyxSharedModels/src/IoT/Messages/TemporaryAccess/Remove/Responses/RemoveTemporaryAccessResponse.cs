namespace callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses
{
    /// <summary>
    /// Answer to the removal of a temporary access grant.
    /// </summary>
    public class RemoveTemporaryAccessResponse : BaseDmiCallResponse
    {
    }
}
