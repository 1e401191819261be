namespace callerio.biOnyx.Mobile.Core.Logging
{
    /// <summary>
    /// Member order sets the numeric values, so append new events only at the end.
    /// </summary>
    public enum TrackableEvent
    {
        SignIn,
        SignOut,
        ConnectionError,
        SignInCancelled,
        Error,
        UploadPicture,
        HttpGet,
        HttpPost,
        SignUpCancelled,
        SignUp,
        ResetPasswordTriggered,
        HttpDelete,
        HttpPut,
        OnboardingStart,
        HttpPatch,
        OnboardingStep,

        ChangeEmailConfirmResend,
        AddingDevice,
        ResetPasswordCancelled,
        EditPermissionsTriggered,
        EditEmailTriggered,
        SavingChanges,
        SavedChanges,
        RequestedNewEmail,
        SavingNewPermissions,
        SavedNewPermissions,
        CancelledUploadPicture,
        RemoveUserFromSystemCancelled,
        RemoveUserFromSystem,
        RemoveFingerFromSystemCancelled,
        RemoveFingerFromSystem,
        EditAccessPointTrigger,
        EditDeviceTrigger
    }
}
