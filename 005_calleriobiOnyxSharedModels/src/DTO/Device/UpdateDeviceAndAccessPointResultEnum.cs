
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// Every nonzero value means a partial or complete failure; values 2 and 3 mean the device
    /// update itself succeeded.
    /// </summary>
    public enum UpdateDeviceAndAccessPointResultEnum
    {
        /// <summary>
        /// updating the device and creating a new access point was successful
        /// </summary>
        Success = 0,

        /// <summary>
        /// updating the device failed
        /// </summary>
        ErrorUpdatingDevice = 1,

        /// <summary>
        /// updating the device was successful but creating a new access point failed
        /// </summary>
        ErrorCreatingAccessPoint = 2,

        /// <summary>
        /// updating the device was successful but moving a device to another access point failed
        /// </summary>
        ErrorMovingAccessPoint = 3,
        InvalidParameter = ErrorUpdatingDevice,
        Ok = Success,
    }
}
