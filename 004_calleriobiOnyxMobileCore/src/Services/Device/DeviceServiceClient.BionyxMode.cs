/*
 * Wraps the backend's device REST endpoints for whichever system the app state currently reports,
 * and builds every URL from that system id plus a "Device" segment. Reads go through the data
 * access layer, and several are wrapped in the caching service under their exact request URL.
 * Writes remove the matching URL entries afterwards, so the next read goes back to the backend.
 * Factory reset, temporary access and timezone changes are sent through the encrypted commands
 * client, using a firmware API version read first from device information or the cached version
 * endpoint. Because the system id is part of every URL and cache key, each system gets its own
 * cache entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.IoT;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Alexa;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.Management;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.Services.Device
{
    /// <summary>
    /// Implements <see cref="IDeviceServiceClient"/> to communicate with an callerio bionyx online system backend via REST
    /// </summary>
    public class DeviceServiceClientBionyxMode : IDeviceServiceClient
    {
        /// <summary>
        /// Carries out every REST call in this class; the URLs passed to it are relative paths
        /// starting with "System/{id}".
        /// </summary>
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        /// <summary>
        /// Entries are keyed by the request URL string, so each invalidation must rebuild exactly
        /// the same URL that the read used, including the current system id.
        /// </summary>
        private readonly CachingService cachingService;
        /// <summary>
        /// Only used in DoFactoryResetAsync, to check that a system key exists for the device
        /// before an encrypted reset command is attempted.
        /// </summary>
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        /// <summary>
        /// Supplies the IDeviceServiceClient that the timezone helpers call for their update
        /// requests, instead of calling this instance's methods directly.
        /// </summary>
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        /// <summary>
        /// Supplies the system client whose limits are read in
        /// GetIgnoreChargeablePlusMode4CurrentSystemAsync.
        /// </summary>
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        /// <summary>
        /// Sends device commands that take the firmware API version and device id, such as factory
        /// reset, temporary access unlock/remove and timezone.
        /// </summary>
        private readonly IEncryptedCommandsServiceClient encryptedCommandsServiceClient;

        /// <summary>
        /// Path segment placed after the system id. A few URLs write the literal "Device" instead,
        /// which gives the same path.
        /// </summary>
        private const string RestController = "Device";

        private readonly ILogger<DeviceServiceClientBionyxMode> logger;

        /// <summary>
        /// Strongly typed devcie client
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// Sostrongly typed xystem client
        /// </summary>
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;


        /// <summary>
        /// Throws ArgumentNullException for each null dependency that is checked, so the other
        /// methods can use the fields without null checks. loggerFactory is used at once to create
        /// the typed logger.
        /// </summary>
        public DeviceServiceClientBionyxMode(IDataAccess dataAccess,
                              IAppStateService appStateService,
                              CachingService cachingService,
                              ILoggerFactory loggerFactory,
                              IEncryptionKeyProvider encryptionKeyFactory,
                              IEncryptedCommandsServiceClient encryptedCommandsServiceClient,
                              IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                              IServiceClientProvider<ISystemServiceClient> systemClientProvider)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
            this.encryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
            this.encryptedCommandsServiceClient = encryptedCommandsServiceClient ?? throw new ArgumentNullException(nameof(encryptedCommandsServiceClient));
            this.deviceClientProvider = deviceClientProvider;
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.logger = loggerFactory.CreateLogger<DeviceServiceClientBionyxMode>();

        }

        /// <summary>
        /// The URL is built first because it is also the cache key. Passing refresh removes the
        /// entry, so GetAndUpdateAsync has to load the overview from the backend instead of
        /// returning a stored list.
        /// </summary>
        public async Task<IEnumerable<DeviceOverviewDTO>> GetDeviceOverviewForCurrentSystemAsync(bool refresh = false)
        {
            string url = GetOverviewUrl();

            if (refresh)
            {
                this.InvalidateOverviewCache();
            }

            // No maximum age is passed here, unlike the version lookups, so the caching service's
            // own default rule decides when a stored overview is reused.
            IEnumerable<DeviceOverviewDTO> devices = await this.cachingService.GetAndUpdateAsync(url, () => this.dataAccess.GetAsync<IEnumerable<DeviceOverviewDTO>>(url))
                                                                              .ConfigureAwait(true);

            return devices;
        }

        /// <summary>
        /// Not cached: every call requests the list of device id strings from the backend again.
        /// </summary>
        public async Task<IEnumerable<string>> GetUnadministrableDevicesAsync()
        {
            string url = GetUnadministrableUrl();

            IEnumerable<string> devices = await this.dataAccess.GetAsync<IEnumerable<string>>(url)
                                                                .ConfigureAwait(true);

            return devices;
        }

        /// <summary>
        /// Sends a PATCH to the device details URL. Afterwards it drops both the overview entry and
        /// the details entry of this device, so later reads show the change.
        /// </summary>
        public async Task<UpdateDeviceResultDTO> UpdateDeviceAsync(string deviceId, UpdateDeviceDTO updateDeviceDTO)
        {
            string url = this.GetDetailsUrl(deviceId);
            var result = await this.dataAccess.PatchWithResultAsync<UpdateDeviceResultDTO, UpdateDeviceDTO>(url, updateDeviceDTO)
                                              .ConfigureAwait(true);

            // IMPORTANT: After an update, the cache must be purged as otherwise this method must return Task, where
            // all connectors would need to be refactored to await the next GET request in order the get the updated value
            //
            this.cachingService.Remove(GetOverviewUrl(), url);

            // If the PATCH throws, the exception propagates before the cache purge, and the stored
            // overview and details stay as they were.
            return result;
        }

        /// <summary>
        /// Uses the device's "/accessPoint" URL and purges no cache entries. Callers that show
        /// cached details or the overview need to refresh those themselves.
        /// </summary>
        public async Task<UpdateDeviceAndAccessPointResponse> UpdateDeviceAndAccessPointAsync(string deviceId, UpdateDeviceAndAccessPointRequest updateDeviceAndAccessPointRequest)
        {
            string url = GetUpdateDeviceAndAccessPointUrl(deviceId);

            return await this.dataAccess.PatchWithResultAsync<UpdateDeviceAndAccessPointResponse, UpdateDeviceAndAccessPointRequest>(url, updateDeviceAndAccessPointRequest)
                                              .ConfigureAwait(true);

        }

        /// <summary>
        /// Not cached; the relays of one device are fetched on each call.
        /// </summary>
        public Task<IEnumerable<RelayOverviewDTO>> GetRelaysAsync(string deviceId)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/relays";

            return this.dataAccess.GetAsync<IEnumerable<RelayOverviewDTO>>(url);
        }

        /// <summary>
        /// Cached with MaximumDeviceFirmwareVersionCacheEntryAge as the maximum age. The temporary
        /// access methods below read the firmware API version from this result, so they may use a
        /// value up to that age.
        /// </summary>
        public Task<DeviceVersionDTO> GetDeviceVersionAsync(string deviceId)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/version";

            return this.cachingService.GetAndUpdateAsync(url,
                                                         () => this.dataAccess.GetAsync<DeviceVersionDTO>(url),
                                                         CachingConstants.MaximumDeviceFirmwareVersionCacheEntryAge);
        }

        /// <summary>
        /// Needs a current device connection and throws InvalidOperationException without one. The
        /// connection's Name is set before the POST, so the new name stays on it even if the
        /// request fails.
        /// </summary>
        public async Task SetNameAndLocationAsync(int locationId, string name)
        {
            IDeviceConnection deviceConnection = this.appStateService.CurrentDeviceConnection
                                                 ?? throw new InvalidOperationException("No current device connection");

            deviceConnection.Name = name;

            // The serial number of the connection is used both as the DTO's serial number and as
            // the device id in the URL. The device type is derived from the connection's
            // onboarding type.
            var createDeviceDTO = new CreateDeviceDTO
            {
                Name = name,
                SerialNumber = deviceConnection.SerialNumber,
                LocationId = locationId,
                DeviceType = deviceConnection.OnboardingType.ToDeviceType(),
            };

            // The POST goes to the details URL of the serial number, and that URL is also the
            // details cache key that gets removed afterwards.
            string url = GetDetailsUrl(deviceConnection.SerialNumber);

            await this.dataAccess.PostAsync(url, createDeviceDTO).ConfigureAwait(true);

            // IMPORTANT: After an update, the cache must be purged as otherwise this method must return Task, where
            // all connectors would need to be refactored to await the next GET request in order the get the updated value
            this.cachingService.Remove(GetOverviewUrl(), url);
        }

        /// <summary>
        /// Not cached; lists identification devices that are not yet assigned, fetched fresh on
        /// each call.
        /// </summary>
        public Task<IEnumerable<DeviceOverviewShortDTO>> GetUnassignedIdentificationDevicesForCurrentSystemAsync()
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/unassigned-identification";

            return this.dataAccess.GetAsync<IEnumerable<DeviceOverviewShortDTO>>(url);
        }

        /// <summary>
        /// Cached under the details URL. Update, rename, bulk update, delete and
        /// InvalidateDetailsCacheForDevices remove this entry, which makes the next call reload it.
        /// </summary>
        public async Task<DeviceDetailsDTO> GetDeviceDetailsAsync(string deviceId)
        {
            string url = this.GetDetailsUrl(deviceId);

            DeviceDetailsDTO device = await this.cachingService.GetAndUpdateAsync(url, () => this.dataAccess.GetAsync<DeviceDetailsDTO>(url))
                                                               .ConfigureAwait(true);

            return device;
        }

        /// <summary>
        /// Posts to the device collection URL of the current system and gets back an untyped
        /// result. The overview is invalidated right after the POST, whatever the result turns out
        /// to be.
        /// </summary>
        public async Task<bool> CreateCombinationDeviceAsync(CreateCombinationDeviceDTO createDeviceDTO)
        {
            string urlPart = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}";
            dynamic result = await this.dataAccess.PostWithResultAsync(urlPart, createDeviceDTO).ConfigureAwait(true);
            this.InvalidateOverviewCache();
            // The result's string form decides the return value. For example "True" or "false"
            // parse to that value, while null, an empty string or "ok" all give false.
            string resultText = result?.ToString();
            if (!string.IsNullOrEmpty(resultText)
                && bool.TryParse(resultText, out bool parsedResult))
            {
                return parsedResult;
            }
            return false;
        }

        /// <summary>
        /// Posts to the secure create endpoint and returns the typed result. No cache entry is
        /// removed, so a cached overview does not yet contain the new device.
        /// </summary>
        public async Task<CreateDeviceResult> CreateCombinationDeviceSecureAsync(CreateCombinationDeviceDTO createDeviceDTO)
        {
            string url = this.GetCreateDeviceSecureUrl();

            var result = await this.dataAccess.PostWithResultAsync<CreateDeviceResult, CreateCombinationDeviceDTO>(url, createDeviceDTO)
                                              .ConfigureAwait(true);

            return result;
        }

        /// <summary>
        /// The URL appends "s" to the controller segment. For example, system 7 gives
        /// "System/7/Devices".
        /// </summary>
        public async Task UpdateDevicesAsync(IEnumerable<UpdateDeviceDTO> devices)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}s";

            await this.dataAccess.PatchAsync(url, devices).ConfigureAwait(true);

            // IMPORTANT: After an update, the cache must be purged as otherwise this method must return Task, where
            // all connectors would need to be refactored to await the next GET request in order the get the updated value
            this.InvalidateOverviewCache();

            // Each DTO's Id is mapped to its details URL and all of them are removed in one call.
            // The sequence is enumerated again here after the PATCH, so a lazily built sequence
            // runs twice.
            this.cachingService.Remove(devices.Select(d => this.GetDetailsUrl(d.Id)).ToArray());
        }

        /// <summary>
        /// resetCache defaults to true, so by default every call drops the entry and fetches fresh
        /// device information. Passing false allows a stored value to be returned.
        /// </summary>
        public async Task<DeviceInformationDTO> GetDeviceInformationAsync(string deviceId, bool resetCache = true)
        {
            string url = this.GetDeviceInformationUrl(deviceId);
            if (resetCache)
            {
                this.cachingService.Remove(url);
            }

            DeviceInformationDTO deviceInformation = await this.cachingService.GetAndUpdateAsync(url, () => this.dataAccess.GetAsync<DeviceInformationDTO>(url))
                                                                              .ConfigureAwait(true);

            return deviceInformation;
        }

        /// <summary>
        /// Public so that other components can force the next overview read to reload. It is also
        /// called by every method here that creates or deletes a device.
        /// </summary>
        public void InvalidateOverviewCache()
        {
            this.cachingService.Remove(GetOverviewUrl());
        }

        /// <summary>
        /// Removes both the details entry and the information entry for each id, but not the
        /// overview. An empty sequence removes nothing.
        /// </summary>
        public void InvalidateDetailsCacheForDevices(IEnumerable<string> deviceIds)
        {
            foreach (var deviceId in deviceIds)
            {
                string url = this.GetDetailsUrl(deviceId);
                this.cachingService.Remove(url);

                url = this.GetDeviceInformationUrl(deviceId);
                this.cachingService.Remove(url); // remove deviceinformation from cache

            }
        }

        /// <summary>
        /// Not cached; returns the logs of one device.
        /// </summary>
        public Task<IEnumerable<LogOverviewDTO>> GetLogsForDeviceAsync(string deviceId)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/logs";

            return this.dataAccess.GetAsync<IEnumerable<LogOverviewDTO>>(url);
        }

        /// <summary>
        /// The cutoff is sent as a Windows file time: 100-nanosecond ticks since 1601-01-01 UTC,
        /// with local times converted to UTC first. For example, 1601-01-01 00:00:01 UTC becomes
        /// 10000000. A DateTime before 1601 makes ToFileTimeUtc throw.
        /// </summary>
        public Task<IEnumerable<LogOverviewDTO>> GetLogsForDeviceAsync(string deviceId, DateTime olderThan)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/logs/{olderThan.ToFileTimeUtc()}";

            return this.dataAccess.GetAsync<IEnumerable<LogOverviewDTO>>(url);
        }

        /// <summary>
        /// Perform a factory reset
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public async Task<bool> DoFactoryResetAsync(DeviceOverviewDTO device)
        {
            // FP SPECIAL: ignore Fingerprints, they do not have the firmware version, and one cannot read the firmware as their are (online) asleep.
            if (DeviceTypeHelper.IsFingerprint(device.DeviceType))
            {
                // Fingerprint devices count as reset successfully without any backend or device
                // call.
                return true;
            }

            // Device information is loaded with the default resetCache, so it is fresh from the
            // backend. Any exception in the lookup, the key check or the command is logged and
            // turned into false.
            try
            {
                // do factory-reset, if necessary with a correcj signature request.
                DeviceInformationDTO deviceInfo = await this.GetDeviceInformationAsync(device.Id).ConfigureAwait(true);
                // The integer firmware API version is cast to the enum. Firmware that does not
                // need an encrypted reset skips the block and reaches the final return true
                // without sending anything.
                if (DeviceVersionHelper.RequiresEncryptedResetCommand((FirmwareAppApiVersion)deviceInfo.FirmwareAppApiVersion))
                {
                    // on an encrypted reset, a valid system key MUST be present. If not, we fall through to the delete of the device in the backend
                    bool hasSystemKey = await this.encryptionKeyFactory.HasSystemKeyForDeviceAsync(deviceInfo).ConfigureAwait(true);
                    // Short-circuits, so without a system key it returns false and no reset
                    // command is sent. With a key, the command's success flag is the result.
                    return hasSystemKey && await this.DoFactoryResetCoreAsync(deviceInfo, device.Id).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Cannot factory reset device");
                return false;
            }

            // Reached only when the firmware does not require an encrypted reset command.
            return true;

        }

        /// <summary>
        /// executes the factory-reset with a correct encrypted factory-reset command.
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private async Task<bool> DoFactoryResetCoreAsync(DeviceInformationDTO deviceInfo, string deviceId)
        {
            // Sends the reset through the encrypted commands client using the device's own
            // firmware API version. Exceptions are not caught here; the callers catch them.
            EncryptedFactoryResetMessageAnswer answer = await this.encryptedCommandsServiceClient.FactoryResetAsync(deviceInfo.FirmwareAppApiVersion,
                                                                                                                    deviceId)
                                                                                         .ConfigureAwait(true);
            // Only the answer's IsSuccessful flag is passed on; any other content of the answer is
            // not used.
            return answer.IsSuccessful;
        }

        /// <summary>
        /// When the firmware needs an encrypted reset, the device is reset first and then removed
        /// through the "backendOnly" URL. Otherwise the plain details URL receives the DELETE.
        /// </summary>
        public async Task<DeleteDeviceResult> DeleteDeviceAsync(DeviceInformationDTO deviceInfo, bool hasSystemKey, string deviceId, string combinationDeviceSecondaryId = null)
        {
            string url = GetDetailsUrl(deviceId);

            // only applicable to KeySafes, cabinets and Smart Locks
            if (DeviceVersionHelper.RequiresEncryptedResetCommand((FirmwareAppApiVersion)deviceInfo.FirmwareAppApiVersion))
            {
                try
                {
                    // Both a failed reset and an exception return Error before any DELETE is sent,
                    // so the device stays registered in the backend.
                    if (!await DoFactoryResetCoreAsync(deviceInfo, deviceId).ConfigureAwait(true))
                    {
                        this.logger.LogError($"Factory reset of device [{deviceId}] was not successful");
                        return DeleteDeviceResult.Error;
                    }
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, $"Error resetting device [{deviceId}]");
                    return DeleteDeviceResult.Error;
                }

                // overwrite url - as we already executed the factory reset
                url = GetDeleteBackendOnlyUrl(deviceId);
            }

            // At this point url is either the details URL or the backendOnly URL, depending on the
            // firmware branch above.
            var deleteDeviceResult = await this.dataAccess.DeleteWithResultAsync<DeleteDeviceResult>(url)
                                                          .ConfigureAwait(true);

            // Caches are cleared only for Success; any other result is returned with the cache
            // unchanged.
            if (deleteDeviceResult == DeleteDeviceResult.Success)
            {
                this.cachingService.Remove(url);

                // also clear the cache of combination devices
                if (!string.IsNullOrWhiteSpace(combinationDeviceSecondaryId))
                {
                    // The secondary part of a combination device has its own details entry, which
                    // is removed as well when an id is given.
                    url = this.GetDetailsUrl(combinationDeviceSecondaryId);
                    this.cachingService.Remove(url);
                }

                // clear overview cache
                this.InvalidateOverviewCache();
            }

            return deleteDeviceResult;
        }

        /// <inheritdoc/>
        public async Task<DeleteDeviceResult> DeleteSingleDeviceAsync(string deviceId)
        {
            // Uses the "/single" URL, sends no factory reset and has no secondary device to clear.
            string url = GetDeleteSingleDeviceUrl(deviceId);

            var deleteDeviceResult = await this.dataAccess.DeleteWithResultAsync<DeleteDeviceResult>(url)
                                                          .ConfigureAwait(true);

            if (deleteDeviceResult == DeleteDeviceResult.Success)
            {
                // The key removed is the "/single" request URL, and the overview is cleared next.
                this.cachingService.Remove(url);

                // clear overview cache
                this.InvalidateOverviewCache();
            }

            return deleteDeviceResult;
        }

        /// <summary>
        /// Appends "/force" to the details URL. The caches are cleared whenever DeleteAsync returns
        /// without throwing, because no result is checked.
        /// </summary>
        public async Task ForceDeleteDeviceAsync(string deviceId, string combinationDeviceSecondaryId = null)
        {
            string url = this.GetDetailsUrl(deviceId);

            await this.dataAccess.DeleteAsync(url + "/force").ConfigureAwait(true);

            this.cachingService.Remove(url);

            if (!string.IsNullOrWhiteSpace(combinationDeviceSecondaryId))
            {
                url = this.GetDetailsUrl(combinationDeviceSecondaryId);
                this.cachingService.Remove(url);
            }

            this.InvalidateOverviewCache();
        }

        public async Task<AccessPointOverviewDTO> GetAccesspointForIdentificationDeviceAsync(string deviceId)
        {
            // Not cached, and it uses this instance's own data access rather than a
            // caller-supplied one.
            string url = this.GetDetailsUrl(deviceId) + "/accesspoint";

            // accesspoints permission delegation work by checking if a device has this permission. So cannot be called from goodnature
            return await this.dataAccess.GetAsync<AccessPointOverviewDTO>(url).ConfigureAwait(true);
        }

        /// <summary>
        /// The caller supplies the data access used for the request. The result is cached under the
        /// same path as the uncached overload above, but only this overload reads or writes that
        /// entry.
        /// </summary>
        public async Task<AccessPointOverviewDTO> GetAccesspointForIdentificationDeviceAsync(IDataAccess dataAccessGoodNature, string deviceId)
        {
            string url = this.GetDetailsUrl(deviceId) + "/accesspoint";

            return await this.cachingService.GetAndUpdateAsync(url, () => dataAccessGoodNature.GetAsync<AccessPointOverviewDTO>(url))
                                            .ConfigureAwait(true);
        }

        public async Task<AccessPointOverviewDTO> GetAccesspointForDigitalInputDeviceAsync(IDataAccess dataAccessGoodNature, string deviceId)
        {
            // Same pattern as the previous method, with the "accesspoint-digitalinput" suffix, and
            // cached under that URL.
            string url = this.GetDetailsUrl(deviceId) + "/accesspoint-digitalinput";

            return await this.cachingService.GetAndUpdateAsync(url, () => dataAccessGoodNature.GetAsync<AccessPointOverviewDTO>(url))
                                            .ConfigureAwait(true);
        }

        public Task<IEnumerable<AccessPointOverviewDTO>> GetAccesspointsForControllerAsync(string deviceId)
        {
            // Not cached; returns all access points of a controller device.
            string url = this.GetDetailsUrl(deviceId) + "/accesspoints";

            // accesspoints permission delegation work by checking if a device has this permission. So cannot be called from goodnature
            return this.dataAccess.GetAsync<IEnumerable<AccessPointOverviewDTO>>(url);
        }

        /// <summary>
        /// Uses the device's "/connection" URL; not cached.
        /// </summary>
        public async Task<WifiConnectionInfoDTO> GetWifiConnectionInfoAsync(string deviceId)
        {
            string url = this.GetWifiConnectionInfoUrl(deviceId);

            return await this.dataAccess.GetAsync<WifiConnectionInfoDTO>(url).ConfigureAwait(true);
        }

        /// <summary>
        /// Fetches the scanned networks and drops entries with ConnectionStrength at or below zero.
        /// For example, strengths 0, -1 and 40 leave only 40. The filter is deferred and runs when
        /// the result is enumerated.
        /// </summary>
        public async Task<IEnumerable<AvailableWifiResultDTO>> GetAvailableWifisAsync(string deviceId)
        {
            string url = this.GetAvailableWifiUrl(deviceId);

            IEnumerable<AvailableWifiResultDTO> wifis = await this.dataAccess.GetAsync<IEnumerable<AvailableWifiResultDTO>>(url)
                                                                             .ConfigureAwait(true);

            return wifis.Where(w => w.ConnectionStrength > 0);
        }

        /// <summary>
        /// result is dynamic, so the TryParse overload is bound at run time. A string such as
        /// "true" or "False" parses; any unparseable value throws ArgumentException instead of
        /// returning false.
        /// </summary>
        public async Task<bool> SetWifiSettingsAsync(WifiSettingsDTO wifiSettings)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/wifiSettings";

            dynamic result = await this.dataAccess.PostWithResultAsync(url, wifiSettings).ConfigureAwait(true);

            if (bool.TryParse(result, out bool parsedResult))
            {
                return parsedResult;
            }

            throw new ArgumentException("The received result was not valid");
        }

        public async Task<int> GetNumberOfInputsForDeviceAsync(string deviceId)
        {
            // Not cached; the number of inputs is read as a plain integer.
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/Device/{deviceId}/inputNumber";

            var result = await this.dataAccess.GetAsync<int>(url)
                                              .ConfigureAwait(true);

            return result;
        }

        public async Task AssignAccessPointToDevicesAsync(AssignAccessPointToDevicesDTO assignAccessPointToDevices)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/accesspoints";

            // Sends a PATCH to the collection's "accesspoints" URL; no cache entry is removed.
            await this.dataAccess.PatchAsync(url, assignAccessPointToDevices).ConfigureAwait(true);
        }

        private string GetCreateDeviceSecureUrl()
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/createCombinationDeviceSecure";

        #region Device Firmware Updates

        public async Task UpdateDeviceReplacementInfoAsync(UpdateReplacementInfoDTO replacementInfo)
        {
            // The device id inside the DTO selects the URL, so it has to be set before the call.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{replacementInfo.DeviceId}/replacementInfo";
            await this.dataAccess.PostAsync(url, replacementInfo).ConfigureAwait(true);
        }

        public async Task<FirmwareUpdateOperationStatusDTO> StartFirmwareUpdateOperationAsync(string deviceId)
        {
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/DeviceUpdate/Start";

            // Posts with a null body. The returned status DTO describes the firmware update
            // operation that was started.
            var firmwareUpdateStatus = await this.dataAccess.PostWithResultAsync<FirmwareUpdateOperationStatusDTO, object>(url, null)
                                                            .ConfigureAwait(true);

            return firmwareUpdateStatus;

        }

        #endregion

        public Task<bool> DeviceNameExistsAsync(string name)
        {
            // The name is not part of the path; it is passed as the "name" query parameter through
            // the dictionary.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/exists";

            var pars = new Dictionary<string, string>();
            pars["name"] = name;

            return this.dataAccess.GetAsync<bool>(url, pars);
        }

        /// <summary>
        /// Same result handling as SetWifiSettingsAsync: a parseable boolean string is returned,
        /// anything else throws ArgumentException.
        /// </summary>
        public async Task<bool> SetProvisioningStateAsync(ProvisioningStateDTO state)
        {
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/provisioningState";

            dynamic result = await this.dataAccess.PostWithResultAsync(url, state).ConfigureAwait(true);

            if (bool.TryParse(result, out bool parsedResult))
            {
                return parsedResult;
            }

            throw new ArgumentException("The received result was not valid");
        }
        public async Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(string deviceId, UnlockProfile profile, TimeSpan unlockForTimeSpan)
        {

            // The version comes from the cached version lookup and supplies the firmware API
            // version that the encrypted command needs.
            DeviceVersionDTO deviceVersion = await this.GetDeviceVersionAsync(deviceId).ConfigureAwait(true);
            return await this.encryptedCommandsServiceClient.UnlockTemporaryAccessAsync(deviceVersion.FirmwareAppApiVersion,
                                                                                        deviceId,
                                                                                        profile,
                                                                                        unlockForTimeSpan)
                                                            .ConfigureAwait(true);
        }

        public async Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(string deviceId, uint accessId)
        {

            // Resolves the firmware API version in the same way as the unlock call before removing
            // the access entry with the given id.
            DeviceVersionDTO deviceVersion = await this.GetDeviceVersionAsync(deviceId).ConfigureAwait(true);
            return await this.encryptedCommandsServiceClient.RemoveTemporaryAccessAsync(deviceVersion.FirmwareAppApiVersion,
                                                                                        deviceId,
                                                                                        accessId)
                                                            .ConfigureAwait(true);
        }

        public async Task<LockedDeviceDTO> GetLockedDeviceAsync(string deviceId)
        {
            // Not cached; reads the device's "lockedState" endpoint.
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/lockedState";

            return await this.dataAccess.GetAsync<LockedDeviceDTO>(url).ConfigureAwait(true);
        }

        #region Device Synchronization Backend

        public async Task<SystemSynchronizationStateDTO> GetSystemSynchronizationStateAsync()
        {
            // GET and POST for synchronization share this URL and differ only in the HTTP method.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/synchronization";
            SystemSynchronizationStateDTO state = await this.dataAccess
                                                            .GetAsync<SystemSynchronizationStateDTO>(url)
                                                            .ConfigureAwait(true);
            return state;
        }

        public async Task CreateOrUpdateDeviceSynchronizationStateAsync(CreateOrUpdateDeviceSynchronizationStateDTO createOrUpdateDeviceSynchronizationState)
        {
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/synchronization";
            await this.dataAccess
                      .PostAsync(url, createOrUpdateDeviceSynchronizationState)
                      .ConfigureAwait(true);
        }


        #endregion

        #region Device Update Center

        public Task<DeviceUpdateSettingsDTO> GetDeviceUpdateSettingsAsync()
        {
            // The update settings are read and written through the same "updateSettings" URL;
            // nothing is cached.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/updateSettings";
            return this.dataAccess.GetAsync<DeviceUpdateSettingsDTO>(url);
        }

        public async Task CreateOrUpdateDeviceUpdateSettingsAsync(DeviceUpdateSettingsDTO deviceUpdateSettings)
        {
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/updateSettings";
            await this.dataAccess
                      .PostAsync(url, deviceUpdateSettings)
                      .ConfigureAwait(true);
        }

        public Task<IEnumerable<DeviceReadyForUpdateDTO>> GetDevicesReadyForUpdateAsync()
        {
            // Not cached, so every call reflects the backend's current list of devices ready for
            // update.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/readyForUpdate";
            return this.dataAccess.GetAsync<IEnumerable<DeviceReadyForUpdateDTO>>(url);
        }

        public async Task AuthorizeDevicesUpdateAsync(IEnumerable<DeviceUpdateAuthorizeDTO> deviceUpdates)
        {
            // Posts the whole collection in one request.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/authorizeUpdate";
            await this.dataAccess
                      .PostAsync(url, deviceUpdates)
                      .ConfigureAwait(true);
        }

        #endregion

        public async Task<CreateDeviceResult> ReplaceCombinationDeviceAsync(ReplaceCombinationDeviceDTO replaceDeviceDTO)
        {
            // Posts to the replace endpoint and returns the typed result; no cache entries are
            // removed.
            string url = this.ReplaceCreateDeviceSecureUrl();

            var result = await this.dataAccess.PostWithResultAsync<CreateDeviceResult, ReplaceCombinationDeviceDTO>(url, replaceDeviceDTO)
                                              .ConfigureAwait(true);

            return result;
        }

        private string ReplaceCreateDeviceSecureUrl()
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/replaceCombinationDevice";

        /// <inheritdoc/>
        public Task<Dictionary<string, string>> GetDeviceFirmwareVersionsAsync(string[] deviceIdFilter = null, bool refresh = false)
        {
            // Each filter id becomes a "deviceIdFilter" pair, so the key is repeated once per id;
            // a null filter gives an empty pair list. The query is part of the URL and therefore
            // of the cache key, so each filter set has its own entry.
            var query = Enumerable.Select(deviceIdFilter ?? Array.Empty<string>(), deviceId => new KeyValuePair<string, string>("deviceIdFilter", deviceId))
                                  .ToQueryString();
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/firmware-version?{query}";

            // refresh removes only the entry for this exact filter query; entries for other
            // filters stay.
            if (refresh)
            {
                this.cachingService.Remove(url);
            }

            return this.cachingService.GetAndUpdateAsync<Dictionary<string, string>>(url,
                                                                                     () => this.dataAccess.GetAsync<Dictionary<string, string>>(url),
                                                                                     CachingConstants.MaximumDeviceFirmwareVersionCacheEntryAge);
        }

        /// <summary>
        /// Same filter, cache and refresh handling as GetDeviceFirmwareVersionsAsync, but against
        /// "version-info" and returning full version DTOs per device id.
        /// </summary>
        public Task<Dictionary<string, DeviceVersionDTO>> GetDeviceVersionsAsync(string[] deviceIdFilter = null, bool refresh = false)
        {
            var query = Enumerable.Select(deviceIdFilter ?? Array.Empty<string>(), deviceId => new KeyValuePair<string, string>("deviceIdFilter", deviceId))
                                  .ToQueryString();
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/version-info?{query}";

            if (refresh)
            {
                this.cachingService.Remove(url);
            }

            return this.cachingService.GetAndUpdateAsync(url,
                                                         () => this.dataAccess.GetAsync<Dictionary<string, DeviceVersionDTO>>(url),
                                                         CachingConstants.MaximumDeviceFirmwareVersionCacheEntryAge);
        }

        public async Task<DeviceTypeInfoDto> GetDeviceProductionTypeInfoAsync(string deviceId)
        {
            // Not cached; returns the production type info of a single device.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/Device/{deviceId}/deviceProductionTypeInfo";
            DeviceTypeInfoDto pti = await this.dataAccess.GetAsync<DeviceTypeInfoDto>(url).ConfigureAwait(true);
            return pti;
        }

        public async Task<IEnumerable<DeviceTypeInfoDto>> GetDeviceProductionTypeInfoForCurrentSystemAsync()
        {
            // Cached under the system-wide URL from the helper below.
            // AddOnboardingDeviceProductionTypeInfoAsync removes it, and IsTorredexAsync reads
            // through it.
            string url = this.GetDeviceProductionTypeInfoForCurrentSystemUrl();
            IEnumerable<DeviceTypeInfoDto> pti = await this.cachingService.GetAndUpdateAsync(url, () => this.dataAccess.GetAsync<IEnumerable<DeviceTypeInfoDto>>(url))
                                                                      .ConfigureAwait(true);
            return pti;
        }

        private string GetDeviceProductionTypeInfoForCurrentSystemUrl()
            => $"System/{this.appStateService.GetCurrentSystemId()}/Device/deviceProductionTypeInfo";

        public async Task<bool> AddOnboardingDeviceProductionTypeInfoAsync(AddOnboardingDeviceTypeInfoDto dto)
        {
            // Validation runs first, so an invalid DTO throws before the cache is touched or any
            // request is sent.
            if (!dto.IsValid())
            {
                throw new ArgumentException($"{nameof(this.AddOnboardingDeviceProductionTypeInfoAsync)}: Invalid parameter.", nameof(dto));
            }

            // invalidate the controller-type info cache
            this.cachingService.Remove(GetDeviceProductionTypeInfoForCurrentSystemUrl());

            // The cache entry is already gone at this point, so even if this POST fails the next
            // read reloads the list.
            string url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/addOnboardingDeviceTypeInfo";
            bool results = await this.dataAccess.PostWithResultAsync<bool, AddOnboardingDeviceTypeInfoDto>(url, dto).ConfigureAwait(true);
            return results;
        }

        /// <inheritdoc/>
        public Task<UpdateAlexaSmartLockStateResponseDTO> UpdateAlexaSmartLockStateAsync(string deviceId, UpdateAlexaSmartLockStateRequestDTO requestDTO)
        {
            // Sends a PATCH to the device's "notifyAlexa" URL and returns the response DTO;
            // nothing is cached.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/notifyAlexa";

            return this.dataAccess.PatchWithResultAsync<UpdateAlexaSmartLockStateResponseDTO, UpdateAlexaSmartLockStateRequestDTO>(url, requestDTO);
        }

        #region URLs

        /// <summary>
        /// URL that gets an overview for the current system
        /// </summary>
        /// <returns></returns>
        private string GetOverviewUrl()
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/overview";

        /// <summary>
        /// Besides being the details cache key, this URL is the base that ForceDelete ("/force")
        /// and the access point lookups extend with suffixes.
        /// </summary>
        private string GetDetailsUrl(string deviceId)
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}";
        /// <summary>
        /// Cache key shared by GetDeviceInformationAsync and InvalidateDetailsCacheForDevices.
        /// </summary>
        private string GetDeviceInformationUrl(string deviceId)
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/information";

        private string GetUpdateDeviceAndAccessPointUrl(string deviceId)
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/accessPoint";

        private string GetUnadministrableUrl() =>
            $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/unadministrable";

        /// <summary>
        /// Target of the DELETE after a device has already been reset through an encrypted command.
        /// </summary>
        private string GetDeleteBackendOnlyUrl(string deviceId)
        {
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/backendOnly";
        }

        /// <summary>
        /// Target of DeleteSingleDeviceAsync.
        /// </summary>
        private string GetDeleteSingleDeviceUrl(string deviceId)
        {
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/single";
        }


        private string GetWifiConnectionInfoUrl(string deviceId)
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/connection";

        private string GetAvailableWifiUrl(string deviceId)
            => $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{deviceId}/wifis";

        #endregion

        /// <summary>
        /// Finishes the manual configuration mode over the configured Wi-Fi
        /// </summary>
        public Task<bool> FinishLocalModeOnboardingAsync()
        {
            // Completes at once with true and sends no request.
            return Task.FromResult(true);
        }

        public async Task<bool> IsTorredexAsync(string deviceId)
        {
            // Reads through the cached production type info of the whole system, so repeated
            // checks do not call the backend each time.
            var ptis =  await this.GetDeviceProductionTypeInfoForCurrentSystemAsync().ConfigureAwait(false);
            if (ptis != null && ptis.Any())
            {
                // With duplicate entries for one device id, the first match decides.
                var dev = ptis.FirstOrDefault(d => d.DeviceId == deviceId);
                if (dev != null)
                    return dev.DevVar == DeviceVariant.Torredex;
            }

            // A device missing from the info, or an empty or null list, is treated as not
            // Torredex.
            return false;
        }

        /// <summary>
        /// The steps run in order. The backend stores the timezone and returns a POSIX string, the
        /// string is sent to the device, and only a confirmed send sets the "sent" flag in the
        /// backend.
        /// </summary>
        public async Task<bool> SetTimezoneAsync(int firmwareAppApiVersion, string deviceId, string timeZoneId)
        {
            // 1. set tz in extended properties (cloud)
            // 2. get posix for tz
            // 3. send posix to device.

            var posix = await this.SetTimezoneInBackendAsync(deviceId, timeZoneId).ConfigureAwait(true);
            // A null or empty POSIX string stops before any device command. The timezone id has
            // already been stored in the backend at this point.
            if (string.IsNullOrEmpty(posix))
            {
                this.logger.LogError("No Valid timeZoneId Provided or no posix availible for timeZoneId");
                return false;
            }

            // note that we transmit the posix string - not the timeZoneId
            var encResult = await this.encryptedCommandsServiceClient.SetTimezoneAsync(firmwareAppApiVersion, deviceId, posix).ConfigureAwait(false);
            // When the device command returns false, the backend keeps the new timezone but the
            // sent flag is not updated.
            if (encResult)
            {
                await this.SetIsTimezoneSentToDeviceAsync(deviceId, true).ConfigureAwait(true);
                return true;
            }

            return false;
        }

        public async Task<UnsetFwUpdatePropertiesAnswerDto> UnsetFwUpdatePropsForBleFwUpdateAsync(string primDevId, string secDevId = null)
        {
            // parameter checks
            if (string.IsNullOrEmpty(primDevId))
            {
                // Only the primary id is required. An empty secondary id selects the standalone
                // DTO, and a non-empty one selects the combination DTO.
                throw new ArgumentException(@$"{nameof(UnsetFwUpdatePropsForBleFwUpdateAsync)}: Invalid parameter.", nameof(primDevId));
            }
            UnsetFwUpdatePropertiesDto msgDto;
            if (string.IsNullOrEmpty(secDevId))
            {
                msgDto = UnsetFwUpdatePropertiesDto.CreateStandalone(primDevId);
            }
            else
            {
                msgDto = UnsetFwUpdatePropertiesDto.CreateCombi(primDevId, secDevId);
            }
            // A null DTO from either factory method becomes InvalidOperationException, so no
            // request is sent.
            if (msgDto == null)
            {
                throw new InvalidOperationException(@$"{nameof(UnsetFwUpdatePropsForBleFwUpdateAsync)}: Invalid parameter(s).");
            }

            // transfer to backend into db
            string urlPart = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/unsetFwUpdatePropsForBleFwUpdate";
            // Posts the DTO and returns the backend's answer unchanged.
            var answerDto = await dataAccess.PostWithResultAsync<UnsetFwUpdatePropertiesAnswerDto, UnsetFwUpdatePropertiesDto>(urlPart, msgDto).ConfigureAwait(true);

            return answerDto;
        }

        /// <summary>
        /// The update is sent through the provider's client, with only the Id and Timezone set. The
        /// POSIX string from that update's result is returned.
        /// </summary>
        private async Task<string> SetTimezoneInBackendAsync(string deviceId, string timeZoneId)
        {
            var updateDevice = new UpdateDeviceDTO
            {
                Id = deviceId,
                Timezone = timeZoneId
            };
            var rst = await this.DeviceClient.UpdateDeviceAsync(deviceId, updateDevice).ConfigureAwait(true);
            return rst.Posix;
        }

        /// <summary>
        /// A separate update that sets only IsTimezoneSentToDevice.
        /// </summary>
        private async Task SetIsTimezoneSentToDeviceAsync(string deviceId, bool isSent)
        {
            var updateDevice = new UpdateDeviceDTO
            {
                Id = deviceId,
                IsTimezoneSentToDevice = isSent
            };
            await this.DeviceClient.UpdateDeviceAsync(deviceId, updateDevice).ConfigureAwait(true);
        }

        /// <inheritdoc />
        public async Task<bool> GetIgnoreChargeablePlusMode4CurrentSystemAsync()
        {
            // Any exception from either lookup is logged and gives false.
            try
            {
                // if we have at least one identification device the mode is also possible without chargeable mode
                var devicesOverview = await this.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true);
                // Any device in the overview, which may come from cache, gives true without
                // reading the system limits.
                if (devicesOverview.Any())
                    return true;

                // Reached only with an empty overview; the system limits then decide.
                var limits = await this.SystemClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);
                return limits.IgnoreChargeablePlusMode;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Cannot get IgnoreChargeablePlusMode for this system.");
                return false;
            }
        }

    }
}
