/*
 * Numeric command codes and parameter key names used for device requests.
 */
namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    public enum DeviceRequestCommands : int
    {
        NameDevice = 10
    }

    public static class DeviceRequestParamNames
    {
        public const string Command = "command";
        public const string LocationId = "LocationId";
    }
}
