/*
 * Declares device reset in three parts. There are checks for whether a reset is needed, a step
 * that handles a required reset, and per-device reset, pre-check and silent delete, each of which
 * reports a DeviceResetResultEnum.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.FormsServices.DeviceReset;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice
{
    /// <summary>
    /// Finds devices that need a reset, resets them and deletes them from the system.
    /// </summary>
    public interface IDeviceResetService
    {
        /// <summary>
        /// Judges a device list the caller already holds, unlike the async check below, which takes
        /// no input.
        /// </summary>
        bool IsDeviceResetRequired(IEnumerable<DeviceOverviewDTO> userDevices);

        Task<bool> CheckIfDeviceResetIsRequiredAsync();

        Task<DeviceResetResult> HandleDeviceResetRequiredAsync();

        Task<DeviceResetResultEnum> ResetAndDeleteDeviceAsync(DeviceDetailsDTO deviceDetails, bool showSuccess = true);

        Task<DeviceResetResultEnum> IsResetDeleteDevicePossibleAsync(string deviceId, string name);

        Task<DeviceResetResultEnum> DeleteSingleDeviceSilentAsync(string deviceId);
    }
}
