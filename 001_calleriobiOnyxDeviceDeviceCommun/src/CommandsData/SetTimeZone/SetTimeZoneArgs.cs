/*
 * Holds a nullable Tz string, matching the internal Params field.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetTimeZone;

public class SetTimeZoneArgs
{
    public string? Tz { get; set; }
}
