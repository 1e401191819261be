
/*
 * Device creation outcomes 0 to 4; every alias maps onto these five, e.g.
 * ERR_NOT_IN_ONBOARDING_QUEUE and DeviceInUseOrBeingDeleted both equal Locked (3).
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum CreateDeviceResult
    {
        Success = 0,
        InvalidCallange = 1,
        DeviceLimitReached = 2,
        Locked = 3,
        Error = 4,
        Create = Success,
        DeviceInUseOrBeingDeleted = Locked,
        ERR_DEVICE_LIMIT = DeviceLimitReached,
        ERR_NOT_IN_ONBOARDING_QUEUE = Locked,
        Failed = Error,
        MaximumOfDevicesReached = DeviceLimitReached,
        OP_SUCCESS = Success,
    }
}
