namespace callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess
{
    /// <summary>
    /// On whose behalf a temporary unlock is requested.
    /// </summary>
    public enum UnlockProfile
    {
        None = 0,
        App = 1,
        AlexaApi = 2,
    }
}
