using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.IoT;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// A Wi-Fi network a device found while scanning.
    /// </summary>
    [TypewriterEnabled]
    public class AvailableWifiResultDTO
    {
        public string Ssid { get; set; }
        public NetworkSecurity Security { get; set; }
        public int Rssi { get; set; }
        public ConnectionStrength ConnectionStrength { get; set; }
    }

    /// <summary>
    /// The Wi-Fi network a device is connected to.
    /// </summary>
    [TypewriterEnabled]
    public class WifiConnectionInfoDTO
    {
        public string Ssid { get; set; }
        public NetworkSecurity Security { get; set; }
        public int Rssi { get; set; }
        public ConnectionStrength ConnectionStrength { get; set; }
        public WifiState State { get; set; }
        public DeviceOnlineStatus OnlineStatus { get; set; }
    }

    /// <summary>
    /// Wi-Fi credentials for a device.
    /// </summary>
    [TypewriterEnabled]
    public class WifiSettingsDTO
    {
        public string DeviceId { get; set; }
        public string Ssid { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// How a device is connected and how well.
    /// </summary>
    [TypewriterEnabled]
    public class ConnectionOverviewDTO
    {
        public ConnectionTypeEnum Type { get; set; }
        public ConnectionStrength ConnectionStrength { get; set; }
    }

    /// <summary>
    /// A temporary access grant of the Alexa API on a device: its id and until when it lasts (UTC).
    /// </summary>
    [TypewriterEnabled]
    public class ApiAccessDTO
    {
        public uint Id { get; set; }
        public DateTime UnlockUntil { get; set; }
    }

    /// <summary>
    /// What is still to be applied on a device that replaced another one.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceReplacementInfoDTO
    {
        public bool RuleSetApplied { get; set; }
        public bool SignalInfoApplied { get; set; }
        public bool FlipRoationApplied { get; set; }
        public ImageFlipRotation ImageFlipRotation { get; set; }
        public uint StandbyBrightness { get; set; }
    }

    /// <summary>
    /// Updates the replacement state of a device.
    /// </summary>
    [TypewriterEnabled]
    public class UpdateReplacementInfoDTO : DeviceReplacementInfoDTO
    {
        public string DeviceId { get; set; }

        /// <summary>
        /// The replacement flags of a device to write back after a post-replacement step.
        /// </summary>
        public static UpdateReplacementInfoDTO Create(string deviceId, bool ruleSetApplied, bool flipRotationApplied, bool signalInfoApplied)
        {
            return new UpdateReplacementInfoDTO { DeviceId = deviceId, RuleSetApplied = ruleSetApplied, FlipRoationApplied = flipRotationApplied, SignalInfoApplied = signalInfoApplied };
        }
    }

    /// <summary>
    /// All the details of a device.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceDetailsDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public DeviceVariant DeviceVariant { get; set; }
        public DeviceSystemStatus SystemStatus { get; set; }
        public DeviceOnlineStatusDTO OnlineStatus { get; set; }
        public ConnectionOverviewDTO ConnectionStatus { get; set; }
        public int FirmwareAppApiVersion { get; set; }
        public int FirmwareCloudApiVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public bool IsAlexaEnabled { get; set; }
        public ApiAccessDTO AlexaApiAccess { get; set; }

        /// <summary>
        /// The signaling (LED) settings the device reported last; null when it never reported them.
        /// </summary>
        public DeviceSignalingDTO Signaling { get; set; }
        public string Timezone { get; set; }
        public DeviceReplacementInfoDTO ReplacementInfo { get; set; }
        public IList<string> ConnectedDevicesIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// One device to create in the cloud.
    /// </summary>
    [TypewriterEnabled]
    public class CreateDeviceDTO
    {
        public string SerialNumber { get; set; }
        public string Name { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public DeviceVariant DeviceVariant { get; set; }
        public int? FirmwareAppApiVersion { get; set; }
        public int NumOfRelays { get; set; }
        public int LocationId { get; set; }
    }

    /// <summary>
    /// Creates the devices of a product (one or a combination) after onboarding.
    /// </summary>
    [TypewriterEnabled]
    public class CreateCombinationDeviceDTO
    {
        public string PrimaryDeviceId { get; set; }
        public List<CreateDeviceDTO> CreateDeviceDTOs { get; set; } = new List<CreateDeviceDTO>();
        public OnboardingDeviceType OnboardingDeviceType { get; set; }
        public string DefaultFunctionName { get; set; }

        /// <summary>
        /// The device's answer to the owning challenge, proving the app is next to it.
        /// </summary>
        public string OwningChallenge { get; set; }
    }

    /// <summary>
    /// Replaces the devices of a product by new ones.
    /// </summary>
    [TypewriterEnabled]
    public class ReplaceCombinationDeviceDTO : CreateCombinationDeviceDTO
    {
        public string OldPrimaryDeviceId { get; set; }
        public List<CreateDeviceDTO> OldCreateDeviceDTOs { get; set; } = new List<CreateDeviceDTO>();
    }

    /// <summary>
    /// Sets the synchronization state of the device rules of several devices.
    /// </summary>
    [TypewriterEnabled]
    public class CreateOrUpdateDeviceSynchronizationStateDTO
    {
        public List<string> DeviceIds { get; set; } = new List<string>();
        public SynchronizationStateEnum? DeviceRuleSynchronizationState { get; set; }
        public SynchronizationStateEnum? FingerTemplateSynchronizationState { get; set; }
    }

    /// <summary>
    /// Changes of a device.
    /// </summary>
    [TypewriterEnabled]
    public class UpdateDeviceDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public bool IsAlexaEnabled { get; set; }
        public string Timezone { get; set; }
        public bool IsTimezoneSentToDevice { get; set; }
    }

    /// <summary>
    /// Result of a device update.
    /// </summary>
    [TypewriterEnabled]
    public class UpdateDeviceResultDTO
    {
        public bool Success { get; set; } = true;
        public string Message { get; set; }

        /// <summary>
        /// The device's time zone as POSIX TZ text, when the update set a time zone.
        /// </summary>
        public string Posix { get; set; }
    }

    /// <summary>
    /// Whether a device is locked (bound to another system).
    /// </summary>
    [TypewriterEnabled]
    public class LockedDeviceDTO
    {
        public string DeviceId { get; set; }
        public bool IsLocked { get; set; }
        public ConnectionChangeStateEnum ConnectionChangeState { get; set; }
    }

    /// <summary>
    /// Reports whether the provisioning of a device in the cloud succeeded.
    /// </summary>
    [TypewriterEnabled]
    public class ProvisioningStateDTO
    {
        public ProvisioningStateDTO()
        {
        }

        public ProvisioningStateDTO(bool isProvisioned, string deviceId, string errorMessage = null)
        {
            IsProvisioned = isProvisioned;
            DeviceId = deviceId;
            ErrorMessage = errorMessage;
        }

        public bool IsProvisioned { get; set; }
        public string DeviceId { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// State of a firmware update started in the cloud.
    /// </summary>
    [TypewriterEnabled]
    public class FirmwareUpdateOperationStatusDTO
    {
        public bool IsStarted { get; set; }
        public string OperationId { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The release group the update was started for; null when it was started for single devices.
        /// </summary>
        public string ReleaseGroup { get; set; }

        /// <summary>
        /// The devices the update was started for.
        /// </summary>
        public List<string> UpdateInitiatedFor { get; set; } = new List<string>();
    }

    /// <summary>
    /// Asks the cloud to clear the firmware update properties of a device (or of both devices of a
    /// combination) before it is updated over BLE.
    /// </summary>
    [TypewriterEnabled]
    public class UnsetFwUpdatePropertiesDto
    {
        public string PrimaryDeviceId { get; set; }
        public string SecondaryDeviceId { get; set; }

        public static UnsetFwUpdatePropertiesDto CreateStandalone(string primaryDeviceId)
        {
            return new UnsetFwUpdatePropertiesDto { PrimaryDeviceId = primaryDeviceId };
        }

        public static UnsetFwUpdatePropertiesDto CreateCombi(string primaryDeviceId, string secondaryDeviceId)
        {
            return new UnsetFwUpdatePropertiesDto { PrimaryDeviceId = primaryDeviceId, SecondaryDeviceId = secondaryDeviceId };
        }
    }

    /// <summary>
    /// Answer to unsetting the firmware update properties of a device.
    /// </summary>
    [TypewriterEnabled]
    public class UnsetFwUpdatePropertiesAnswerDto
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// CA certificate chains (PEM) that device certificates are checked against, per device type.
    /// </summary>
    public class DeviceCertVerificationChainsDto
    {
        public Dictionary<DeviceTypeEnum, string> Chains { get; set; } = new Dictionary<DeviceTypeEnum, string>();

        /// <summary>
        /// The chain of the device type; false when there is none.
        /// </summary>
        public bool GetSpecificChain(DeviceTypeEnum deviceType, out string chain)
        {
            if (Chains != null && Chains.TryGetValue(deviceType, out chain) && !string.IsNullOrEmpty(chain))
            {
                return true;
            }

            chain = null;
            return false;
        }
    }

    /// <summary>
    /// Updates a device and moves it to an access point, creating the access point if asked.
    /// </summary>
    [TypewriterEnabled]
    public class UpdateDeviceAndAccessPointRequest
    {
        public UpdateDeviceDTO UpdateDevice { get; set; }
        public MoveDeviceToAccessPointDTO MoveDeviceToAccessPoint { get; set; }
        public AccessPoint.AccessPointCreationAndConfigurationDTO CreateAccessPoint { get; set; }
    }

    [TypewriterEnabled]
    public class UpdateDeviceAndAccessPointResponse
    {
        public UpdateDeviceAndAccessPointResultEnum Result { get; set; }
    }
}
