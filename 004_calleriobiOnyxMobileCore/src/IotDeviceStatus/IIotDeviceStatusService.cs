using callerio.biOnyx.Shared.Models.DTO.Device;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.IotDeviceStatus
{
    /// <summary>
    /// Periodic updates are request-counted through AddPeriodicUpdateRequest and
    /// RemovePeriodicUpdateRequest.
    /// </summary>
    public interface IIotDeviceStatusService
    {
        event EventHandler<DeviceStatusUpdatedEventArgs> OnDeviceStatusUpdate;

        void AddPeriodicUpdateRequest();
        void RemovePeriodicUpdateRequest();
        /// <summary>
        ///     Executes one status-update-run for a group of devices
        /// </summary>
        Task UpdateOnlineStatusAsync();

        /// <summary>
        ///     Retrieves the online-status of the provided device-id
        /// </summary>
        DeviceOnlineStatus GetDeviceOnlineStatus(string deviceId);

        /// <summary>
        /// Listeners are notified only when notifyListener is true.
        /// </summary>
        void SetDeviceOnlineStatus(string deviceId, DeviceOnlineStatus onlineStatus, bool notifyListener = false);

        /// <summary>
        /// Starts the background service that periodically updates the device status. Should be called when entering foreground.
        /// </summary>
        void StartIotDeviceStatusService();
        
        /// <summary>
        /// Stops the background service that periodically updates the device status.
        /// </summary>
        void StopIotDeviceStatusService();
    }
}
