/*
 * Sends single onboarding commands to a connected device: Wi-Fi scan and settings, provisioning,
 * connection info, relay count, onboarding mode, and the key steps of public key, owning challenge
 * and system key. Every call takes the IDeviceConnection to talk to, so one service instance can
 * serve any number of devices.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding
{
    public interface IDeviceOnboardingCommandService
    {
        Task<IEnumerable<WifiInfo>> GetAvailableWifisAsync(IDeviceConnection device);
        /// <summary>
        /// secureChannel defaults to false and encStandard to 1, so a call that leaves them out
        /// asks for the plain channel with standard 1.
        /// </summary>
        Task<bool> SetWifiSettingsAsync(IDeviceConnection device, WifiSettings settings, bool force, bool secureChannel = false, int encStandard = 1);
        Task<DeviceProvisioningResult> ProvisionDeviceAsync(IDeviceConnection device, ProvisioningDeviceType provisioningType, string authToken = null);
        Task<WifiInfo> GetWifiConnectionInfoAsync(IDeviceConnection device, bool secureChannel = false);
        Task<GetConnectionInfoDTO> GetConnectionInfoAsync(IDeviceConnection device, bool secureChannel = false);
        Task<bool> FinishOnboardingAsync(IDeviceConnection device);
        Task<int> GetRelayCountAsync(IDeviceConnection device);
        Task<bool> SetOnboardingModeAsync(IDeviceConnection device, OnboardingMode mode);
        Task<string> GetPublicKeyAsync(IDeviceConnection device);
        Task<string> GetOwningChallengeAsync(IDeviceConnection device);
        Task<bool> SetSystemKeyAsync(IDeviceConnection device, string systemKeysBlob, string encryptedAesKey);
    }
}
