/*
 * Overview status in tens, from Unknown 0 to UpdateNeeded 40.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public enum DeviceOverviewSystemStatusEnum
    {
        Unknown = 0,
        Online = 10,
        Offline = 20,
        Updating = 30,
        UpdateNeeded = 40
    }
}
