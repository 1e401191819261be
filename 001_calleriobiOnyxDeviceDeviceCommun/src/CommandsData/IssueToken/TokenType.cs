namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;

/// <summary>
/// Kind of token the device issues ("tokenType"). The short names share the values of the long
/// ones.
/// </summary>
public enum TokenType
{
    /// <summary>
    /// Short-lived token sent with each command.
    /// </summary>
    AccessToken = 0,

    /// <summary>
    /// Long-lived token that gets new access tokens.
    /// </summary>
    RecoveryToken = 1,
    Recovery = RecoveryToken,

    /// <summary>
    /// Token handed to an invited phone, exchanged for its own tokens.
    /// </summary>
    InvitationToken = 2,
    Invite = InvitationToken,
}
