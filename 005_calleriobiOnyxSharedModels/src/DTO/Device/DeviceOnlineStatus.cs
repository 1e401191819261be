
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeviceOnlineStatus
    {
        /// <summary>
        /// Zero is Unknown, which is neither online nor offline.
        /// </summary>
        Unknown = 0,
        Online = 10,
        Offline = 20,
        Confirmed = 21,
        LocalConfigRequired = 22,
        NewlyOnboarded = 23,
        None = Unknown,
        OFFLINE = Offline,
        StillLoadingStatus = 25,
        Unavailable = 26,
    }
}
