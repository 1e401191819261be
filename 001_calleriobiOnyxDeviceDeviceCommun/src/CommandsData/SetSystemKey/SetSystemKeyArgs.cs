/*
 * Holds the same two nullable strings as the internal Params.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSystemKey;

public class SetSystemKeyArgs
{
    public string? EncKey { get; set; }
    public string? SysKey { get; set; }
}
