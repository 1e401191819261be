/*
 * Extension method that finds which firmware app API version applies to a device. Fingerprint-type
 * devices with at least one connected device report the version of the first connected controller;
 * all other devices report their own. It awaits two client calls: device information first, then
 * the version.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Core.Services.Device;

namespace callerio.biOnyx.Mobile.Core.ApiVersioning
{
    public static class DeviceApiVersioningHelper
    {
        public static async Task<int> GetFirmwareAppApiVersionOfConnectedControllerAsync(this IDeviceServiceClient deviceClient, string deviceId)
        {
            var deviceInformation = await deviceClient.GetDeviceInformationAsync(deviceId).ConfigureAwait(true);

            Shared.Models.DTO.Device.DeviceVersionDTO relatedDeviceVersion;
            
            // A null or empty ConnectedDevices list falls back to the device's own version, even
            // for fingerprint types.
            if (DeviceTypeHelper.IsFingerprint(deviceInformation.Type) && deviceInformation.ConnectedDevices is { Count: > 0 })
            {
                var deviceIdOfConnectedController = deviceInformation.ConnectedDevices[0].DeviceId;
                relatedDeviceVersion = await deviceClient.GetDeviceVersionAsync(deviceIdOfConnectedController).ConfigureAwait(true);
            }
            else
            {
                relatedDeviceVersion = await deviceClient.GetDeviceVersionAsync(deviceId).ConfigureAwait(true); 
            }

            return relatedDeviceVersion.FirmwareAppApiVersion;
        }
    }
}
