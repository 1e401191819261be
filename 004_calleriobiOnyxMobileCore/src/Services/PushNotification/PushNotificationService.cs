/*
 * Registers and unregisters this device for push notifications through the server's Notification
 * installations endpoint. The calls return no result, and each await resumes on the captured
 * context.
 */
using System;
using System.Threading.Tasks;

using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.PushNotification;

namespace callerio.biOnyx.Mobile.Core.Services.PushNotification
{
    public class PushNotificationService : IPushNotificationService
    {
        readonly IDataAccess dataAccess;

        public string RestController => "Notification";

        public PushNotificationService(IDataAccess dataAccess)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
        }

        public async Task UnregisterDeviceAsync(string deviceId)
        {
            // The deviceId becomes the last path segment, as in
            // Notification/installations/{deviceId}, sent as a DELETE.
            await dataAccess.DeleteAsync($"{RestController}/installations/{deviceId}").ConfigureAwait(true);
        }

        public async Task RegisterDeviceAsync(DeviceInstallationDTO deviceInstallation)
        {
            // Sends the whole installation as a PUT body to Notification/installations. The id is
            // not placed in the path.
            await dataAccess.PutAsync($"{RestController}/installations", deviceInstallation).ConfigureAwait(true);
        }
    }
}
