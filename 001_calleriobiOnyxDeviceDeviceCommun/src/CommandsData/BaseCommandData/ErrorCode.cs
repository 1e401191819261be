namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.BaseCommandData;

/// <summary>
/// Code of a JSON-RPC reply's "error" object; any code other than <see cref="Ok"/> is a failure.
/// </summary>
public enum ErrorCode
{
    Ok = 0,
}
