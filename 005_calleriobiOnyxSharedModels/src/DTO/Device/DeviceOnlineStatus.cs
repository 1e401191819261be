
/*
 * Online state with three values; every alias maps onto one of them, e.g. NewlyOnboarded is Online
 * (10) and StillLoadingStatus is Unknown (0).
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeviceOnlineStatus
    {
        Unknown = 0,
        Online = 10,
        Offline = 20,
        Confirmed = Online,
        LocalConfigRequired = Offline,
        NewlyOnboarded = Online,
        None = Unknown,
        OFFLINE = Offline,
        StillLoadingStatus = Unknown,
        Unavailable = Offline,
    }
}
