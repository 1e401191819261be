/*
 * Wraps the device service client's delete calls. After each delete that succeeds, it stores null
 * as the device's Alexa API access entry in session storage. DeleteDeviceAsync and
 * DeleteSingleDeviceAsync do this only on an OK result, while ForceDeleteDeviceAsync does it
 * whenever the call does not throw.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Alexa;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.Extensions;
namespace callerio.biOnyx.Mobile.FormsServices.DeviceDelete
{
    public class DeviceDeleteService : IDeviceDeleteService
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IAlexaService alexaService;

        /// <summary>
        /// Reads the provider's ServiceClient on every access instead of caching it, so each call
        /// uses whatever client the provider returns at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        public DeviceDeleteService(IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, IAlexaService alexaService)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.alexaService = alexaService ?? throw new ArgumentNullException(nameof(alexaService));
        }

        /// <summary>
        /// Only an OK result replaces the device's session entry with null; any other result leaves
        /// it untouched and is returned as is. An exception from the client skips the session step
        /// and reaches the caller.
        /// </summary>
        public async Task<DeleteDeviceResult> DeleteDeviceAsync(DeviceInformationDTO deviceInfo, bool hasSystemKey, string deviceId, string combinationDeviceSecondaryId = null)
        {
            DeleteDeviceResult result = await DeviceClient.DeleteDeviceAsync(deviceInfo, hasSystemKey, deviceId, combinationDeviceSecondaryId).ConfigureAwait(true);
            if (result == DeleteDeviceResult.OK)
            {
                alexaService.StoreAlexaApiAccessDtoInSessionStorage(deviceId, null);
            }
  
            return result;
        }

        public async Task<DeleteDeviceResult> DeleteSingleDeviceAsync(string deviceId)
        {
            DeleteDeviceResult result = await DeviceClient.DeleteSingleDeviceAsync(deviceId).ConfigureAwait(true);
            if (result == DeleteDeviceResult.OK)
            {
                alexaService.StoreAlexaApiAccessDtoInSessionStorage(deviceId, null);
            }

            return result;
        }

        /// <summary>
        /// The client returns no result to check, so the session entry is set to null whenever the
        /// call completes. An exception skips that step, leaving the old entry in place.
        /// </summary>
        public async Task ForceDeleteDeviceAsync(string deviceId, string combinationDeviceSecondaryId = null)
        {
            await DeviceClient.ForceDeleteDeviceAsync(deviceId, combinationDeviceSecondaryId).ConfigureAwait(true);
            alexaService.StoreAlexaApiAccessDtoInSessionStorage(deviceId, null);
        }
    }
}
