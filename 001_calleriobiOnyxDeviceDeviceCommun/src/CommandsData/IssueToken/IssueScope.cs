namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;

/// <summary>
/// What a token issued by the device allows ("issueScope", "scope").
/// </summary>
public enum IssueScope
{
    /// <summary>
    /// Everything, including issuing tokens to others.
    /// </summary>
    Admin = 0,

    /// <summary>
    /// Enrolling and deleting access properties (fingers).
    /// </summary>
    AdministrateAccessProperties = 1,

    /// <summary>
    /// Running the device's functions from the app.
    /// </summary>
    UseAppFunction = 2,
}
