/*
 * Registers a device installation for push notifications and unregisters it again by device id
 * string, both asynchronously.
 */
using callerio.biOnyx.Shared.Models.DTO.PushNotification;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.PushNotification
{
    public interface IPushNotificationService
    {
        Task RegisterDeviceAsync(DeviceInstallationDTO deviceInstallation);
        Task UnregisterDeviceAsync(string deviceId);
    }
}
