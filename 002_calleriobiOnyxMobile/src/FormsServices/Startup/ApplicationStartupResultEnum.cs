namespace callerio.biOnyx.Mobile.FormsServices.Startup
{
    /// <summary>
    /// How the start of the app went; every value except Ok names what stopped it.
    /// </summary>
    public enum ApplicationStartupResultEnum
    {
        Ok = 0,
        BackendVersionMismatch,
        BackupKeyMissing,
        EmailConfirmationFailed,
        ForbiddenError,
        InvitationAcceptError,
        InvitationAcceptErrorUnkownClient,
        InvitationAcceptErrorWrongEmail,
        OnboardSystemError,
        PinCodeMissing,
        UserSystemInfoObtainingError,
    }
}
