/*
 * When a device command times out, marks the device as needing local configuration and can also
 * show the user a connection error. The status changes only when the phone has internet. It is set
 * on the device itself and, if that device is a combination controller, on each device connected
 * to it. The connected devices are found through the device overview of the current system, read
 * by whichever device client the provider returns for the current onboarding mode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.FormsServices.UserInteraction
{
    /// <inheritdoc />
    public class DeviceCommunicationFailureService : IDeviceCommunicationFailureService
    {
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IUserInteractionService userInteractionService;
        private readonly IIotDeviceStatusService iotDeviceStatusService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        /// <summary>
        /// This is read through the provider on every access, so it follows the onboarding mode at
        /// the time of the call.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCommunicationFailureService" /> class.
        /// </summary>
        public DeviceCommunicationFailureService(
            IIotDeviceStatusService iotDeviceStatusService,
            IUserInteractionService userInteractionService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IRuntimePlatform runtimePlatform)
        {
            this.iotDeviceStatusService = iotDeviceStatusService ?? throw new ArgumentNullException(nameof(iotDeviceStatusService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
        }

        /// <inheritdoc />
        public async Task HandleDeviceCommunicationTimedOutAsync(string deviceId, bool showInfoPopup, Exception ex)
        {
            // Without internet the status is left unchanged, but the popup below is still shown if
            // requested.
            if (runtimePlatform.IsConnectedToInternet())
            {
                await SetDeviceOnlineStatusAsync(deviceId, DeviceOnlineStatus.LocalConfigRequired).ConfigureAwait(true);
            }

            if (showInfoPopup)
            {
                await userInteractionService.ShowConnectionErrorDialogAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task SetDeviceOnlineStatusAsync(string deviceId, DeviceOnlineStatus onlineStatus)
        {
            // The device's own status is set before the overview is fetched, so it is already
            // updated if that fetch throws.
            iotDeviceStatusService.SetDeviceOnlineStatus(deviceId, onlineStatus, true);
            await SetDeviceOnlineStatusFromCombinationControllerDeviceAsync(deviceId, onlineStatus).ConfigureAwait(true);
        }

        private async Task SetDeviceOnlineStatusFromCombinationControllerDeviceAsync(string deviceId, DeviceOnlineStatus onlineStatus)
        {
            var allDevices = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
            // A null overview, or an id that isn't in it, leaves device null, and the
            // null-conditional test below then skips the connected devices.
            var device = allDevices?.FirstOrDefault(d => d.Id == deviceId);
            // All three conditions must hold: a combination device, of a controller type, with at
            // least one connected id. For example, a controller combination device with ids [a, b]
            // gets both a and b set to the same status as itself.
            if (device?.IsCombinationDevice == true && DeviceTypeHelper.IsController(device.DeviceType) && device.ConnectedDevicesIds.Any())
            {
                device.ConnectedDevicesIds.ForEach(connectedDeviceId =>
                {
                    iotDeviceStatusService.SetDeviceOnlineStatus(connectedDeviceId, onlineStatus, true);
                });
            }
        }
    }
}
