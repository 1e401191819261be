namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;

/// <summary>
/// State of a firmware update sent over the local link, as the device reports it under "state".
/// </summary>
public enum UpdateState
{
    /// <summary>
    /// The update failed; it has to be started again.
    /// </summary>
    Error = 0,

    /// <summary>
    /// The file header was accepted; the device waits for the update to be authorized.
    /// </summary>
    WaitingAuthorize = 1,

    /// <summary>
    /// The device takes chunks in the announced file range.
    /// </summary>
    Transferring = 2,

    /// <summary>
    /// The device takes chunks but made no progress since the last query.
    /// </summary>
    TransferringNoProgress = 3,

    /// <summary>
    /// The whole image is there and checked; the device asks to be restarted to install it.
    /// </summary>
    AskRestart = 4,
    /// <summary>
    /// The update may not be authorized or restarted: nothing is pending for it.
    /// </summary>
    InsufficientAuthorization = 5,
    /// <summary>
    /// The update ended for another reason than the states above (e.g. it was cancelled).
    /// </summary>
    OtherError = 6,
}
