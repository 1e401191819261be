/*
 * Posts messages to a device over REST, on a path built from the current system id and the device
 * id; the direct variant returns a result DTO and the other returns nothing.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice
{
    public class DirectMessagingToDeviceServiceClientBionyxMode 
        : IDirectMessagingToDeviceServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        private const string RestController = "Device";

        public DirectMessagingToDeviceServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService)
        {
            // Both dependencies are checked once here, so the send methods use them without null
            // checks.
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        public async Task<SendDirectMessageToDeviceResultDTO> SendDirectMessageToDeviceAsync(string deviceId, SendDirectMessageToDeviceDTO sendMessage)
        {
            // The system id is read on each call; for system 7 and device "abc" this gives
            // "System/7/Device/abc/directMessageToDevice".
            var relativePath = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/directMessageToDevice";

            // ConfigureAwait(true) resumes on the captured context.
            return await dataAccess.PostWithResultAsync<SendDirectMessageToDeviceResultDTO, SendDirectMessageToDeviceDTO>(relativePath, sendMessage).ConfigureAwait(true);
        }

        public async Task SendMessageToDeviceAsync(string deviceId, SendMessageToDeviceDTO sendMessage)
        {
            // Same path shape, ending in "messageToDevice"; the post yields no result.
            var relativePath = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/messageToDevice";

            await dataAccess.PostAsync(relativePath, sendMessage).ConfigureAwait(true);
        }
    }
}
