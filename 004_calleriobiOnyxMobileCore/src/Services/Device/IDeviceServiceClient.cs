using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Alexa;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Remove.Responses;
using callerio.biOnyx.Shared.Models.IoT.Messages.TemporaryAccess.Unlock.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Device
{
    /// <summary>
    /// Server calls for devices; overview and details are cached until invalidated.
    /// </summary>
    public interface IDeviceServiceClient
    {
        Task SetNameAndLocationAsync(int locationId, string name);
        /// <summary>
        /// Refresh defaults to false, so a cached overview may be returned.
        /// </summary>
        Task<IEnumerable<DeviceOverviewDTO>> GetDeviceOverviewForCurrentSystemAsync(bool refresh = false);
        Task<IEnumerable<string>> GetUnadministrableDevicesAsync();
        Task<UpdateDeviceResultDTO> UpdateDeviceAsync(string deviceId, UpdateDeviceDTO updateDeviceDTO);
        Task<UpdateDeviceAndAccessPointResponse> UpdateDeviceAndAccessPointAsync(string deviceId, UpdateDeviceAndAccessPointRequest updateDeviceAndAccessPointRequest);
        Task<IEnumerable<RelayOverviewDTO>> GetRelaysAsync(string deviceId);
        Task<DeviceVersionDTO> GetDeviceVersionAsync(string deviceId);
        Task<IEnumerable<DeviceOverviewShortDTO>> GetUnassignedIdentificationDevicesForCurrentSystemAsync();
        Task<DeviceDetailsDTO> GetDeviceDetailsAsync(string deviceId);
        Task<bool> CreateCombinationDeviceAsync(CreateCombinationDeviceDTO createDeviceDTO);
        /// <summary>
        /// Returns a result object instead of a bool, unlike CreateCombinationDeviceAsync.
        /// </summary>
        Task<CreateDeviceResult> CreateCombinationDeviceSecureAsync(CreateCombinationDeviceDTO createDeviceDTO);
        Task<CreateDeviceResult> ReplaceCombinationDeviceAsync(ReplaceCombinationDeviceDTO replaceDeviceDTO);
        Task UpdateDevicesAsync(IEnumerable<UpdateDeviceDTO> devices);
        /// <summary>
        /// resetCache defaults to true, so by default fresh information is fetched.
        /// </summary>
        Task<DeviceInformationDTO> GetDeviceInformationAsync(string deviceId, bool resetCache = true);
        void InvalidateOverviewCache();
        /// <summary>
        /// Invalidates details only for the listed devices, leaving the overview cache intact.
        /// </summary>
        void InvalidateDetailsCacheForDevices(IEnumerable<string> deviceIds);
        Task<IEnumerable<LogOverviewDTO>> GetLogsForDeviceAsync(string deviceId);
        /// <summary>
        /// Pages back to logs older than the given time.
        /// </summary>
        Task<IEnumerable<LogOverviewDTO>> GetLogsForDeviceAsync(string deviceId, DateTime olderThan);
        /// <summary>
        /// The deletion path takes the system key state; combinationDeviceSecondaryId is only
        /// needed for a combination device.
        /// </summary>
        public Task<DeleteDeviceResult> DeleteDeviceAsync(DeviceInformationDTO deviceInfo, bool hasSystemKey, string deviceId, string combinationDeviceSecondaryId = null);
        /// <summary>
        /// Deletes without the checks of DeleteDeviceAsync, taking only the ids.
        /// </summary>
        public Task ForceDeleteDeviceAsync(string deviceId, string combinationDeviceSecondaryId = null);
        Task<AccessPointOverviewDTO> GetAccesspointForIdentificationDeviceAsync(string deviceId);
        /// <summary>
        /// Overload that runs the lookup through the given data access.
        /// </summary>
        Task<AccessPointOverviewDTO> GetAccesspointForIdentificationDeviceAsync(IDataAccess dataAccessGoodNature, string deviceId);
        Task<AccessPointOverviewDTO> GetAccesspointForDigitalInputDeviceAsync(IDataAccess dataAccessGoodNature, string deviceId);
        Task<IEnumerable<AccessPointOverviewDTO>> GetAccesspointsForControllerAsync(string deviceId);

        /// <summary>
        /// Assigns access point with id AssignAccessPointToDevicesDTO.AccessPointId to all device of the device list.
        /// </summary>
        Task AssignAccessPointToDevicesAsync(AssignAccessPointToDevicesDTO assignAccessPointToDevices);

        /// <summary>
        /// Get detailed WiFI configuration info. (Connected network, RSSI Delta etc.)
        /// </summary>
        Task<WifiConnectionInfoDTO> GetWifiConnectionInfoAsync(string deviceId);

        /// <summary>
        /// Get SSIDs of visible networks and the strongest RSSI for that network.
        /// </summary>
        Task<IEnumerable<AvailableWifiResultDTO>> GetAvailableWifisAsync(string deviceId);

        /// <summary>
        /// Sets the service WiFi settings.
        /// </summary>
        Task<bool> SetWifiSettingsAsync(WifiSettingsDTO wifiSettings);

        /// <summary>
        /// Records replacement info for a swapped device.
        /// </summary>
        Task UpdateDeviceReplacementInfoAsync(UpdateReplacementInfoDTO replacementInfo);

        /// <summary>
        /// This will start the firmware update process on the backend for the given device
        /// </summary>
        Task<FirmwareUpdateOperationStatusDTO> StartFirmwareUpdateOperationAsync(string deviceId);

        /// <summary>
        /// Checks if provisioned device exists already.
        /// </summary>
        Task<bool> DeviceNameExistsAsync(string name);

        /// <summary>
        /// Set device provisioning stage
        /// </summary>
        Task<bool> SetProvisioningStateAsync(ProvisioningStateDTO state);

        /// <summary>
        /// Send factory reset via MQTT
        /// </summary>
        Task<bool> DoFactoryResetAsync(DeviceOverviewDTO device);

        /// <summary>
        /// Triggers a temporary unlock on a lockable device.
        /// </summary>
        /// <param name="unlockForTimeSpan">The intended duration of the unlock state. 17 bits time so up to ~36 hours.</param>
        Task<UnlockTemporaryAccessResponse> UnlockTemporaryAccessAsync(string deviceId, UnlockProfile profile,
            TimeSpan unlockForTimeSpan);

        /// <summary>
        /// accessId identifies the temporary access to remove, as set up by an unlock.
        /// </summary>
        Task<RemoveTemporaryAccessResponse> RemoveTemporaryAccessAsync(string deviceId, uint accessId);
        Task<int> GetNumberOfInputsForDeviceAsync(string deviceId);
        Task<LockedDeviceDTO> GetLockedDeviceAsync(string deviceId);
        Task<SystemSynchronizationStateDTO> GetSystemSynchronizationStateAsync();
        /// <summary>
        /// Creates the state if missing, else updates it.
        /// </summary>
        Task CreateOrUpdateDeviceSynchronizationStateAsync(CreateOrUpdateDeviceSynchronizationStateDTO createOrUpdateDeviceSynchronizationState);

        /// <summary>
        /// Gets the current firmware version of the given device.
        /// May be null for a device without a firmware version.
        /// </summary>
        /// <param name="deviceIdFilter">A list of deviceIds to fetch data for</param>
        /// <param name="refresh">Disable cache</param>
        Task<Dictionary<string, string>> GetDeviceFirmwareVersionsAsync(string[] deviceIdFilter = null, bool refresh = false);

        /// <summary>
        /// Gets the current firmware version of the given device.
        /// May be null for a device without a firmware version.
        /// </summary>
        /// <param name="deviceIdFilter">A list of deviceIds to fetch data for</param>
        /// <param name="refresh">Disable cache</param>
        Task<Dictionary<string, DeviceVersionDTO>> GetDeviceVersionsAsync(string[] deviceIdFilter = null, bool refresh = false);

        /// <summary>
        /// Delete a single device (the device/main device ID)
        /// The server will delete associated devices too!
        /// </summary>
        Task<DeleteDeviceResult> DeleteSingleDeviceAsync(string deviceId);
        /// <summary>
        /// Production type info for one device.
        /// </summary>
        Task<DeviceTypeInfoDto> GetDeviceProductionTypeInfoAsync(string deviceId);
        Task<IEnumerable<DeviceTypeInfoDto>> GetDeviceProductionTypeInfoForCurrentSystemAsync();
        /// <summary>
        /// Returns whether the info was stored.
        /// </summary>
        Task<bool> AddOnboardingDeviceProductionTypeInfoAsync(AddOnboardingDeviceTypeInfoDto dto);
        Task<UpdateAlexaSmartLockStateResponseDTO> UpdateAlexaSmartLockStateAsync(string deviceId, UpdateAlexaSmartLockStateRequestDTO requestDTO);
        Task<bool> FinishLocalModeOnboardingAsync();
        Task<bool> IsTorredexAsync(string deviceId);

        /// <summary>
        /// Needs the firmware app API version so the command matches the device's firmware.
        /// </summary>
        Task<bool> SetTimezoneAsync(int firmwareAppApiVersion, string deviceId, string timeZoneId);

        /// <summary>
        /// Secondary device id is optional and applies to combination devices only.
        /// </summary>
        Task<UnsetFwUpdatePropertiesAnswerDto> UnsetFwUpdatePropsForBleFwUpdateAsync(string primDevId,
            string secDevId = null);

        Task<bool> GetIgnoreChargeablePlusMode4CurrentSystemAsync();

        /// <summary>
        /// When the devices of the current system update automatically.
        /// </summary>
        Task<DeviceUpdateSettingsDTO> GetDeviceUpdateSettingsAsync();
        Task CreateOrUpdateDeviceUpdateSettingsAsync(DeviceUpdateSettingsDTO deviceUpdateSettings);
        /// <summary>
        /// The devices of the current system with a newer firmware to install.
        /// </summary>
        Task<IEnumerable<DeviceReadyForUpdateDTO>> GetDevicesReadyForUpdateAsync();
        /// <summary>
        /// Lets the listed devices update to the given versions now.
        /// </summary>
        Task AuthorizeDevicesUpdateAsync(IEnumerable<DeviceUpdateAuthorizeDTO> deviceUpdates);
    }
}
