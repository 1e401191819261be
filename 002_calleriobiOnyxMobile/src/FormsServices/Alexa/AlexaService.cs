/*
 * Wraps the device and user service clients for Alexa features: it toggles a device's Alexa flag,
 * grants and revokes the time-limited Alexa API access on a device, and checks whether the user
 * and device are eligible. Extending access revokes the old grant and requests a new one. It then
 * caches the result in session storage under a per-device key and resynchronizes the device.
 * Service clients are read from their providers on each use rather than held.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Alexa;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.SessionStorage;
using callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Mobile.FormsServices.Alexa
{
    public class AlexaService : IAlexaService
    {
        #region Fields

        /// <summary>
        /// This suffix is joined with the device id, so each device has its own cached entry. For
        /// example, device abc123 is stored under abc123_AlexaApiAccessDto.
        /// </summary>
        private const string AlexaApiAccessDtoSessionStorageKey = "AlexaApiAccessDto";
        private readonly AlexaConfiguration alexaConfiguration;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly ISessionStorageService sessionStorageService;
        private readonly IDeviceSynchronizationService deviceSynchronizationService;

        #endregion

        #region Properties

        /// <summary>
        /// Evaluated on every access, so each call uses whatever client the provider returns at
        /// that moment.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        #endregion

        #region Constructors

        public AlexaService(AlexaConfiguration alexaConfiguration,
                            IServiceClientProvider<IUserServiceClient> userClientProvider,
                            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                            ISessionStorageService sessionStorageService,
                            IDeviceSynchronizationService deviceSynchronizationService)
        {
            this.alexaConfiguration = alexaConfiguration;
            this.userClientProvider = userClientProvider;
            this.deviceClientProvider = deviceClientProvider;
            this.sessionStorageService = sessionStorageService;
            this.deviceSynchronizationService = deviceSynchronizationService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends only the id and the Alexa flag, then synchronizes the device. The synchronization
        /// runs only after the update call completes, because an exception from the update ends the
        /// method first.
        /// </summary>
        public async Task UpdateIsAlexaEnabledAsync(string deviceId, bool enable)
        {
            var requestDto = new UpdateDeviceDTO
            {
                Id = deviceId,
                IsAlexaEnabled = enable
            };

            // ConfigureAwait(true) resumes on the captured context, so a caller on the UI thread
            // continues there after each await.
            await DeviceClient.UpdateDeviceAsync(deviceId, requestDto).ConfigureAwait(true);
            await deviceSynchronizationService.SynchronizeAsync(deviceId).ConfigureAwait(true);
        }

        /// <summary>
        /// Requests a temporary unlock under the AlexaApi profile for the configured duration.
        /// Unlike the extend path, it neither caches the result nor synchronizes the device.
        /// </summary>
        public async Task<UnlockTemporaryAccessResponse> EnableOpeningViaAlexaAsync(string deviceId)
        {
            return await DeviceClient.UnlockTemporaryAccessAsync(deviceId,
                                                                 UnlockProfile.AlexaApi,
                                                                 alexaConfiguration.ApiAccessTimeSpan).ConfigureAwait(true);
        }

        public async Task<RemoveTemporaryAccessResponse> DisableOpeningViaAlexaAsync(string deviceId, uint accessId)
        {
            return await DeviceClient.RemoveTemporaryAccessAsync(deviceId, accessId).ConfigureAwait(true);
        }

        /// <summary>
        /// The old access is removed before a new one is requested, so both grants are never
        /// requested to coexist. If the new grant fails after the removal succeeds, the device is
        /// left without an Alexa grant.
        /// </summary>
        public async Task<ApiAccessDTO> ExtendOpeningViaAlexaAsync(string deviceId, uint apiAccessId)
        {
            await DisableOpeningViaAlexaAsync(deviceId, apiAccessId).ConfigureAwait(true);
            var response = await EnableOpeningViaAlexaAsync(deviceId).ConfigureAwait(true);

            // The expiry is computed from the client clock after the response arrives, not read
            // from the response. For example, with a one-hour span at 10:00 UTC, UnlockUntil
            // becomes 11:00 UTC.
            var currentApiAccessDto = new ApiAccessDTO
            {
                Id = response.Result.AccessId,
                UnlockUntil = DateTime.UtcNow.Add(alexaConfiguration.ApiAccessTimeSpan)
            };

            // Cached before synchronizing, so GetAlexaApiAccessDtoFromSessionStorage returns the
            // new id and expiry even if the synchronization throws.
            StoreAlexaApiAccessDtoInSessionStorage(deviceId, currentApiAccessDto);
            await deviceSynchronizationService.SynchronizeAsync(deviceId).ConfigureAwait(true);
            return currentApiAccessDto;
        }

        public async Task<bool> IsAlexaSkillEnabledAsync()
        {
            // Passes true to GetCurrentUserAsync, whereas IsActivatingAlexaAllowedAsync passes
            // false.
            var userDto = await UserClient.GetCurrentUserAsync(true).ConfigureAwait(true);
            return userDto.IsAlexaSkillEnabled;
        }

        public async Task<bool> IsActivatingAlexaAllowedAsync()
        {
            var userDto = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
            // The two calls run in sequence, because the current user's id is needed to fetch the
            // details that hold the role.
            var userDetailsDto = await UserClient.GetDetailsForUserAsync(userDto.UserId).ConfigureAwait(true);
            // Only the SystemAdministrator role may activate Alexa, and every other role gets
            // false.
            return userDetailsDto.UserRole == UserRole.SystemAdministrator;
        }

        public async Task<bool> IsDeviceSupportingAlexaAsync(DeviceDetailsDTO deviceDetailsDTO)
        {
            // Devices that are not controllers are rejected before any network call.
            if (deviceDetailsDTO.DeviceType.IsController() == false)
            {
                return false;
            }

            var deviceVersion = await DeviceClient.GetDeviceVersionAsync(deviceDetailsDTO.Id).ConfigureAwait(true);
            // Example: firmware app API version 2 gives false, while version 3 or higher gives
            // true.
            return deviceVersion.FirmwareAppApiVersion >= 3;
        }

        public void StoreAlexaApiAccessDtoInSessionStorage(string deviceId, ApiAccessDTO apiAccessDTO)
        {
            sessionStorageService.Set(GenerateAlexaApiAccessDtoSessionStorageKey(deviceId, AlexaApiAccessDtoSessionStorageKey), apiAccessDTO);
        }

        public ApiAccessDTO GetAlexaApiAccessDtoFromSessionStorage(string deviceId, ApiAccessDTO fallbackValue)
        {
            // The result is cast to ApiAccessDTO, so a stored object of another type under this
            // key throws InvalidCastException.
            return (ApiAccessDTO)sessionStorageService.Get(GenerateAlexaApiAccessDtoSessionStorageKey(deviceId, AlexaApiAccessDtoSessionStorageKey), fallbackValue);
        }

        private static string GenerateAlexaApiAccessDtoSessionStorageKey(string deviceId, string suffix)
        {
            // Joins the id and suffix with an underscore. A null deviceId produces an empty id
            // part, so the key starts with the underscore.
            return $"{deviceId}_{suffix}";
        }

        #endregion
    }
}
