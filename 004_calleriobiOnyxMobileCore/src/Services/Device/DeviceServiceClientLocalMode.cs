/*
 * Serves the device-service interface in local mode from a locally stored system model and from
 * JSON-RPC calls to the currently connected device, without any remote service. Read queries load
 * the model from the state synchronizer's cache and map its devices into transfer objects. Write
 * operations reload the model, change it and save it back through the same synchronizer. The
 * access token kept by the synchronizer is passed to every device RPC call and is removed after a
 * successful factory reset. The known-connected-devices store is updated after a factory reset and
 * after onboarding finishes. Many interface members throw NotImplementedException, and a few
 * return fixed results.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using callerio.biOnyx.Shared.Models.DTO.Log;
using System.Net.Http;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.Management;
using callerio.biOnyx.Shared.Models.DTO.Alexa;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Shared.Device;
using System.Linq;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Core.Constants;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;

namespace callerio.biOnyx.Mobile.Core.Services.Device
{
    /// <summary>
    /// Notes:
    /// This class is inspired by <see cref="DeviceServiceClient"/>, but uses an instance of <see cref="ILocalModeDevicesStateClient"/> to fulfill the queries/commands.
    /// There are no services that have to be called (any more), so this class shows that <see cref="ILocalModeDevicesStateClient"/> provides all the functionality needed by this class.
    /// </summary>
    public class DeviceServiceClientLocalMode : IDeviceServiceClient
    {
        /// <summary>
        /// Providers are kept instead of resolved clients, so each call reaches whatever client
        /// instance the provider exposes at that moment.
        /// </summary>
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointProvider;
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IAppStateService appStateService;

        /// <summary>
        /// Reads the provider on every access, so a client swapped in the provider is picked up by
        /// the next call without rebuilding this object.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;
        private IEncryptedCommandsServiceClient EncryptedCommands => this.encryptedCommandsProvider.ServiceClient;
        private IAccessPointServiceClient AccessPointClient => this.accessPointProvider.ServiceClient;

        /// <summary>
        /// All six dependencies are required; a null argument throws ArgumentNullException at
        /// construction, so no later method has to check them.
        /// </summary>
        public DeviceServiceClientLocalMode(IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider, IAppStateService appStateService, IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider, IKnownConnectedDevicesService knownConnectedDevicesClient, IPreferenceStorageService preferenceStorageService, IServiceClientProvider<IAccessPointServiceClient> accessPointProvider)
        {
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.encryptedCommandsProvider = encryptedCommandsProvider ?? throw new ArgumentNullException(nameof(encryptedCommandsProvider));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.accessPointProvider = accessPointProvider ?? throw new ArgumentNullException(nameof(accessPointProvider));
        }

        public Task<bool> AddOnboardingDeviceProductionTypeInfoAsync(AddOnboardingDeviceTypeInfoDto dto)
        {
            // Not used in local mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Completes immediately without touching the model; the local-mode access point is
        /// assigned through the access point client in UpdateDeviceAndAccessPointAsync.
        /// </summary>
        public Task AssignAccessPointToDevicesAsync(AssignAccessPointToDevicesDTO assignAccessPointToDevices)
        {
            // Note:  Nothing to do here, redirect to other api
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces the whole device set of the stored system with the devices in the DTO, not
        /// merging them with existing ones; returns true once the save has completed.
        /// </summary>
        public async Task<bool> CreateCombinationDeviceAsync(CreateCombinationDeviceDTO createDeviceDTO)
        {
            // Reloads instead of using the cache, so the save writes over the freshest stored
            // state rather than over a possibly stale copy.
            var model = await this.StateSynchronizer.LoadAsync(reload: true).ConfigureAwait(true);

            // Convert Dtos to model data
            var devices = createDeviceDTO.CreateDeviceDTOs.Select(d =>
            {
                // The serial number is passed to the Device constructor, and the other methods
                // then look devices up by Id.
                var device = new callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Device(d.SerialNumber)
                {
                    Name = d.Name,
                    DeviceType = d.DeviceType,
                    NumOfRelays = d.NumOfRelays,
                    DeviceVariant = d.DeviceVariant,
                    FirmwareAppApiVersion = d.FirmwareAppApiVersion ?? throw LocalModeDataModelException.InvalidDto(createDeviceDTO, nameof(d.FirmwareAppApiVersion))
                };

                return device;
            });

            // Select is lazy, so the throw for a missing FirmwareAppApiVersion only happens here
            // during ToHashSet. Because that is before SaveAsync, one invalid entry aborts the
            // whole call and nothing is saved.
            model.Devices = devices.ToHashSet();
            await this.StateSynchronizer.SaveAsync(model).ConfigureAwait(true);

            return true;
        }

        public Task<CreateDeviceResult> CreateCombinationDeviceSecureAsync(CreateCombinationDeviceDTO createDeviceDTO)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task CreateOrUpdateDeviceSynchronizationStateAsync(CreateOrUpdateDeviceSynchronizationStateDTO createOrUpdateDeviceSynchronizationState)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps the outcome of the factory reset to a result: Ok when the device confirms, Failed
        /// when it reports no success, and ProblemWithEncryption for any exception raised along the
        /// way.
        /// </summary>
        public async Task<DeleteDeviceResult> DeleteDeviceAsync(DeviceInformationDTO deviceInfo, bool hasSystemKey, string deviceId, string combinationDeviceSecondaryId = null)
        {
            try
            {
                var response = await this.DoFactoryResetCoreAsync(deviceInfo, deviceId).ConfigureAwait(true);
                if (response)
                {
                    // Runs only after a confirmed reset; on Failed or on an exception the stored
                    // token is left in place.
                    this.StateSynchronizer.RemoveAccessToken();  // After device factory reset, the access token has to be deleted, otherwise your unlock commands will fail!
                    return DeleteDeviceResult.Ok;
                }
                else
                {
                    return DeleteDeviceResult.Failed;
                }
            }
            catch (Exception)
            {
                // Every exception type ends up here, including one thrown while updating the
                // known-devices store after a successful reset.
                return DeleteDeviceResult.ProblemWithEncryption;
            }
        }

        public Task<DeleteDeviceResult> DeleteSingleDeviceAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public async Task<bool> DeviceNameExistsAsync(string name)
        {
            // Uses the cached model, so a name saved by another path since the last load may not
            // be seen.
            var model = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            // Compares with ==, which is an exact, case-sensitive match; "Desk" and "desk" count
            // as different names.
            var deviceFoundWithName = model.Devices.FirstOrDefault(d => d.Name == name);
            return deviceFoundWithName != null;
        }

        public Task<bool> DoFactoryResetAsync(DeviceOverviewDTO device)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the encrypted factory-reset command for the given API version and device id. Only
        /// on success does it drop the device from the known devices and clear the default device,
        /// so a failed reset leaves both in place.
        /// </summary>
        private async Task<bool> DoFactoryResetCoreAsync(DeviceInformationDTO deviceInfo, string deviceId)
        {
            var response = await this.EncryptedCommands.FactoryResetAsync(deviceInfo.FirmwareAppApiVersion, deviceId).ConfigureAwait(true);

            if (response.IsSuccessful)
            {
                // remove the device from the "known devices"
                knownConnectedDevicesClient.RemoveKnownConnectedDevice(deviceId);
                // The default device is cleared unconditionally, even if it was a different device
                // from the one just reset.
                knownConnectedDevicesClient.RemoveDefaultDevice();
            }

            return response.IsSuccessful;
        }

        public Task ForceDeleteDeviceAsync(string deviceId, string combinationDeviceSecondaryId = null)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<AccessPointOverviewDTO> GetAccesspointForDigitalInputDeviceAsync(IDataAccess dataAccessGoodNature, string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<AccessPointOverviewDTO> GetAccesspointForIdentificationDeviceAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<AccessPointOverviewDTO> GetAccesspointForIdentificationDeviceAsync(IDataAccess dataAccessGoodNature, string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<IEnumerable<AccessPointOverviewDTO>> GetAccesspointsForControllerAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<IEnumerable<AvailableWifiResultDTO>> GetAvailableWifisAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the details only from the cached model. The statuses are fixed values and are not
        /// queried from the device.
        /// </summary>
        public async Task<DeviceDetailsDTO> GetDeviceDetailsAsync(string deviceId)
        {
            var model = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            var device = model.Devices.FirstOrDefault(d => d.Id == deviceId);
            // An unknown id throws here, while GetDeviceVersionAsync answers an unknown id with an
            // empty DTO.
            if (device == null)
            {
                throw LocalModeDataModelException.NotFound<callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Device>();
            }

            // SerialNumber is filled from the device's Id. OnlineStatus is always Online while
            // SystemStatus and ConnectionStatus always report no connection.
            return new DeviceDetailsDTO
            {
                Id = device.Id,
                Name = device.Name,
                SerialNumber = device.Id,
                DeviceType = device.DeviceType,
                SystemStatus = DeviceSystemStatus.NoConnection,
                FirmwareAppApiVersion = device.FirmwareAppApiVersion,
                OnlineStatus = new DeviceOnlineStatusDTO()
                {
                    Status = DeviceOnlineStatus.Online
                },
                ConnectionStatus = new ConnectionOverviewDTO()
                {
                    ConnectionStrength = callerio.biOnyx.Shared.Models.IoT.ConnectionStrength.None,
                    Type = ConnectionTypeEnum.NoConnection,
                }
            };
        }

        public Task<Dictionary<string, string>> GetDeviceFirmwareVersionsAsync(string[] deviceIdFilter = null, bool refresh = false)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Combines cached model data with a live firmware-version query to the device over
        /// JSON-RPC.
        /// </summary>
        public async Task<DeviceInformationDTO> GetDeviceInformationAsync(string deviceId, bool resetCache = true)
        {
            var model = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            var device = model.Devices.Find(deviceId);

            // Lists every other device of the system as connected. With controller A and reader B,
            // asking for A yields [B] and asking for B yields [A].
            var connectedDevices = model.Devices
                .Where(d => d.Id != deviceId)
                .Select(d => new DeviceOverviewShortDTO
                {
                    Name = d.Name,
                    DeviceId = d.Id,
                    DeviceType = d.DeviceType
                }).ToList();

            IJsonRpcChannelClient jsonRpcClient;

            // A controller is queried over the primary connection; any other device type goes
            // through the secondary device connection of that same current connection.
            if (DeviceTypeHelper.IsController(device.DeviceType))
            {
                jsonRpcClient = this.appStateService.CurrentDeviceConnection.JsonRpcClient;
            }
            else
            {
                jsonRpcClient = this.appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient;
            }

            // When no token is stored, accessToken is null and null is passed as the token value
            // to the RPC call.
            var accessToken = await this.StateSynchronizer.LoadAccessTokenAsync().ConfigureAwait(true);
            var firmwareVersion = await jsonRpcClient.GetSwVersionAsync(accessToken?.Value).ConfigureAwait(true);

            return new DeviceInformationDTO
            {
                Name = device.Name,
                Type = device.DeviceType,
                ConnectedDevices = connectedDevices,
                FirmwareAppApiVersion = device.FirmwareAppApiVersion,
                FirmwareVersion = firmwareVersion
            };
        }

        /// <summary>
        /// Returns an empty sequence when the cached model has no devices or a null device
        /// collection; otherwise one overview per device.
        /// </summary>
        public async Task<IEnumerable<DeviceOverviewDTO>> GetDeviceOverviewForCurrentSystemAsync(bool refresh = false)
        {
            var localModeModel = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            if (localModeModel.Devices != null && localModeModel.Devices.Count > 0)
            {
                // Note:  There are no connected ids in LocalMode, because:
                // for Desk mode and combi device - the controller always has to be connected,
                // for desk mode - the reader devices (PUR) always HAVE to be connected to controller (Control device)
                var devices = localModeModel.Devices.Select(d => new DeviceOverviewDTO()
                {
                    Name = d.Name,
                    Id = d.Id,
                    DeviceType = d.DeviceType,
                    OnlineStatus = DeviceOnlineStatus.Online,
                    IsAccessPointAssigned = localModeModel.AccessPoint != null,
                    IsCombinationDevice = localModeModel.Devices.Count > 1,
                    DeviceConfigurationState = DeviceConfigurationStateEnum.Configured
                }).ToList();

                FillConnectedDevices(devices, localModeModel);

                return devices;
            }

            return Enumerable.Empty<DeviceOverviewDTO>();
        }

        /// <summary>
        /// Gives each overview the ids of all other devices in the model. For devices A, B and C, A
        /// gets [B, C], B gets [A, C] and C gets [A, B]; a single device gets an empty list.
        /// </summary>
        private void FillConnectedDevices(IEnumerable<DeviceOverviewDTO> devices, LocalModeSystem localModeModel)
        {
            foreach (var device in devices)
            {
                device.ConnectedDevicesIds = localModeModel.Devices.Where(d => d.Id != device.Id).Select(d => d.Id).ToList();
            }
        }

        public Task<DeviceTypeInfoDto> GetDeviceProductionTypeInfoAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<IEnumerable<DeviceTypeInfoDto>> GetDeviceProductionTypeInfoForCurrentSystemAsync()
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// An unknown device id yields an empty DTO instead of an exception.
        /// </summary>
        public async Task<DeviceVersionDTO> GetDeviceVersionAsync(string deviceId)
        {
            var model = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            var device = model.Devices.TryFind(deviceId);
            if (device == null)
            {
                return new DeviceVersionDTO();
            }

            // FirmwareCloudApiVersion is the fixed value 1 here and in GetDeviceVersionsAsync, so
            // both methods agree.
            return new DeviceVersionDTO()
            {
                FirmwareAppApiVersion = device.FirmwareAppApiVersion,
                FirmwareCloudApiVersion = 1 // Constant for Local Mode
            };
        }

        public Task<LockedDeviceDTO> GetLockedDeviceAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<IEnumerable<LogOverviewDTO>> GetLogsForDeviceAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<IEnumerable<LogOverviewDTO>> GetLogsForDeviceAsync(string deviceId, DateTime olderThan)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<int> GetNumberOfInputsForDeviceAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Asks the device over the primary connection for its relay count, whatever deviceId
        /// names, and builds one overview per relay.
        /// </summary>
        public async Task<IEnumerable<RelayOverviewDTO>> GetRelaysAsync(string deviceId)
        {
            var relayOverview = new List<RelayOverviewDTO>();

            var jsonRpcClient = this.appStateService.CurrentDeviceConnection.JsonRpcClient;
            // Takes the token from the synchronizer's AccessToken property, not from
            // LoadAccessTokenAsync as GetDeviceInformationAsync does.
            var accessToken = this.StateSynchronizer.AccessToken;

            var numRelays = await jsonRpcClient.GetNumRelaisAsync(accessToken?.Value).ConfigureAwait(true);
            // Relays are numbered from zero, with Id equal to Number: a count of 3 yields relays
            // 0, 1 and 2. A count of zero or less yields an empty list.
            for (int i = 0; i < numRelays; i++)
            {
                relayOverview.Add(new RelayOverviewDTO()
                {
                    Id = i,
                    ActorDeviceId = deviceId,
                    Number = i
                });
            }

            return relayOverview;
        }

        /// <summary>
        /// Returns a state with no devices instead of throwing, so callers see nothing to
        /// synchronize.
        /// </summary>
        public Task<SystemSynchronizationStateDTO> GetSystemSynchronizationStateAsync()
        {
            // Not needed in Local Mode
            return Task.FromResult(new SystemSynchronizationStateDTO(Enumerable.Empty<DeviceSynchronizationStateDTO>()));
        }

        public Task<IEnumerable<string>> GetUnadministrableDevicesAsync()
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<IEnumerable<DeviceOverviewShortDTO>> GetUnassignedIdentificationDevicesForCurrentSystemAsync()
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<WifiConnectionInfoDTO> GetWifiConnectionInfoAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Empty: calling it has no effect and raises no exception.
        /// </summary>
        public void InvalidateDetailsCacheForDevices(IEnumerable<string> deviceIds)
        {
            // Not needed in Local Mode
        }

        /// <summary>
        /// Empty: calling it has no effect and raises no exception.
        /// </summary>
        public void InvalidateOverviewCache()
        {
            // Not needed in Local Mode
        }

        public Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(string deviceId, uint accessId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<CreateDeviceResult> ReplaceCombinationDeviceAsync(ReplaceCombinationDeviceDTO replaceDeviceDTO)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task SetNameAndLocationAsync(int locationId, string name)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<bool> SetProvisioningStateAsync(ProvisioningStateDTO state)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<bool> SetWifiSettingsAsync(WifiSettingsDTO wifiSettings)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<FirmwareUpdateOperationStatusDTO> StartFirmwareUpdateOperationAsync(string deviceId)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(string deviceId, UnlockProfile profile, TimeSpan unlockForTimeSpan)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<UpdateAlexaSmartLockStateResponseDTO> UpdateAlexaSmartLockStateAsync(string deviceId, UpdateAlexaSmartLockStateRequestDTO requestDTO)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Exceptions from either step are not caught and reach the caller.
        /// </summary>
        public async Task<UpdateDeviceAndAccessPointResponse> UpdateDeviceAndAccessPointAsync(string deviceId, UpdateDeviceAndAccessPointRequest updateDeviceAndAccessPointRequest)
        {
            // A null request and a request with neither UpdateDevice nor CreateAccessPoint are both
            // reported as InvalidParameter. A new access point becomes the single access point of
            // local mode (see AccessPointServiceClientLocalMode).
            if (updateDeviceAndAccessPointRequest?.UpdateDevice == null && updateDeviceAndAccessPointRequest?.CreateAccessPoint == null)
            {
                return new UpdateDeviceAndAccessPointResponse() { Result = UpdateDeviceAndAccessPointResultEnum.InvalidParameter };
            }

            // The device update runs before the access point is created; when both are requested,
            // both run. The result of UpdateDeviceAsync is not inspected, so Ok is returned even
            // when no device matched deviceId.
            if (updateDeviceAndAccessPointRequest.UpdateDevice != null)
            {
                await this.UpdateDeviceAsync(deviceId, updateDeviceAndAccessPointRequest.UpdateDevice).ConfigureAwait(true);
            }

            if (updateDeviceAndAccessPointRequest.CreateAccessPoint != null)
            {
                await this.AccessPointClient.CreateAndConfigureAccessPointAsync(updateDeviceAndAccessPointRequest.CreateAccessPoint).ConfigureAwait(true);
            }

            return new UpdateDeviceAndAccessPointResponse() { Result = UpdateDeviceAndAccessPointResultEnum.Ok };
        }

        /// <summary>
        /// Only the name is applied; other DTO fields are not read. updateDeviceDTO must not be
        /// null, because its Name is read before any check.
        /// </summary>
        public async Task<UpdateDeviceResultDTO> UpdateDeviceAsync(string deviceId, UpdateDeviceDTO updateDeviceDTO)
        {
            // A null or empty name returns at once, without loading or saving the model.
            if (string.IsNullOrEmpty(updateDeviceDTO.Name))
            {
                return new UpdateDeviceResultDTO();
            }

            // Reloads so the rename is applied to the freshest stored state before it is written
            // back.
            var model = await this.StateSynchronizer.LoadAsync(reload: true).ConfigureAwait(true);

            // A null device collection or an unknown id leads to no save; the same empty result is
            // returned either way.
            var device = model.Devices?.TryFind(deviceId);
            if (device != null)
            {
                device.Name = updateDeviceDTO.Name;

                await this.StateSynchronizer.SaveAsync(model).ConfigureAwait(true);
            }

            return new UpdateDeviceResultDTO();
        }

        public Task UpdateDeviceReplacementInfoAsync(UpdateReplacementInfoDTO replacementInfo)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task UpdateDevicesAsync(IEnumerable<UpdateDeviceDTO> devices)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tells the connected device to finish local-mode onboarding. The local bookkeeping below
        /// happens only when the device reports success; on false nothing else changes.
        /// </summary>
        public async Task<bool> FinishLocalModeOnboardingAsync()
        {
            var jsonRpcClient = this.appStateService.CurrentDeviceConnection.JsonRpcClient;
            // The model is read from the cache before the RPC call, so the controller lookup below
            // uses the state present when onboarding started.
            var sys = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            var result = await jsonRpcClient.FinishLocalModeOnboardingAsync(StateSynchronizer.AccessToken?.Value).ConfigureAwait(true);
            if (result)
            {
                // SingleOrDefault throws InvalidOperationException when the model holds more than
                // one controller, and yields null when it holds none.
                var controller = sys.Devices.SingleOrDefault(d => DeviceTypeHelper.IsController(d.DeviceType));

                if (controller != null)
                {
                    // Add controller to known connected devices and as default
                    knownConnectedDevicesClient.AddKnownConnectedDevice(controller);
                    knownConnectedDevicesClient.AddOrUpdateDefaultDevice(controller);
                }

                // Activate Automatic update
                preferenceStorageService.SetPreference("AutoUpdateDeviceRuleSet", true);
            }

            return result;
        }

        /// <summary>
        /// A null or empty filter returns every device. Filter ["A"] over devices A and B returns
        /// only A's entry, and an id in the filter with no matching device is left out.
        /// </summary>
        public async Task<Dictionary<string, DeviceVersionDTO>> GetDeviceVersionsAsync(string[] deviceIdFilter = null, bool refresh = false)
        {
            var localModeModel = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
            // ToDictionary throws ArgumentException if two devices share an Id.
            return localModeModel.Devices.Where(x => deviceIdFilter == null || deviceIdFilter.Length == 0 || deviceIdFilter.Contains(x.Id)).ToDictionary(x => x.Id, x => new DeviceVersionDTO { FirmwareAppApiVersion = x.FirmwareAppApiVersion, FirmwareCloudApiVersion = 1 });
        }

        /// <summary>
        /// Reads from the cache and compares the stored DeviceVariant with Torredex.
        /// </summary>
        public async Task<bool> IsTorredexAsync(string deviceId)
        {
            var model = await this.StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            var device = model.Devices.FirstOrDefault(d => d.Id == deviceId);
            // An unknown device id counts as not Torredex instead of raising an error.
            if (device == null)
                return false;

            return device.DeviceVariant == DeviceVariant.Torredex;
        }

        /// <summary>
        /// Throws NotImplementedException on every call, like the other members left out of local
        /// mode.
        /// </summary>
        public Task<bool> SetTimezoneAsync(int firmwareAppApiVersion, string deviceId, string timeZoneId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports success without contacting any device, so callers continue as though the
        /// properties were unset.
        /// </summary>
        public Task<UnsetFwUpdatePropertiesAnswerDto> UnsetFwUpdatePropsForBleFwUpdateAsync(string primDevId, string secDevId = null)
        {
            // dummy implementation (not for C011, so no need to implement)
            return Task.FromResult(new UnsetFwUpdatePropertiesAnswerDto { Success = true });
        }

        public Task<bool> GetIgnoreChargeablePlusMode4CurrentSystemAsync()
        {
            // dummy implementation (not for C011, so no need to implement)
            // Answer is true means always use PlusMode4 in this respective scenario in C011
            return Task.FromResult(true);
        }

        public Task<DeviceUpdateSettingsDTO> GetDeviceUpdateSettingsAsync()
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task CreateOrUpdateDeviceUpdateSettingsAsync(DeviceUpdateSettingsDTO deviceUpdateSettings)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task<IEnumerable<DeviceReadyForUpdateDTO>> GetDevicesReadyForUpdateAsync()
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }

        public Task AuthorizeDevicesUpdateAsync(IEnumerable<DeviceUpdateAuthorizeDTO> deviceUpdates)
        {
            // Not needed in Local Mode
            throw new NotImplementedException();
        }
    }
}
