/*
 * Covers onboarding at the level of a whole device: connecting it to Wi-Fi and reading back its
 * WifiState, provisioning, finishing onboarding, relay count, device ids, system key and
 * challenge, and creating, replacing or swapping combination devices. Provisioning returns a
 * Result, so a failure comes back as a value rather than as a bare bool.
 */
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding
{
    public interface IOnBoardingService
    {
        /// <summary>
        /// isChangeWifiViaBleMode defaults to false and deviceId to null; GetConnectionstateAsync
        /// takes the same parameter list.
        /// </summary>
        Task<WifiState> StartConnectDeviceAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string deviceId = null);

        Task<WifiState> GetConnectionstateAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string deviceId = null);

        Task<WifiState> ConnectDeviceAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, string deviceId = null);

        Task<Result<ProvisionDeviceResult>> ProvisionDeviceAsync(IDeviceConnection deviceConnection);

        Task<bool> FinishOnboardingAsync(IDeviceConnection deviceConnection);

        Task<int> GetRelayCountAsync(IDeviceConnection deviceConnection);

        Task<bool> GetDeviceIdsAsync(IDeviceConnection deviceConnection, string authToken = null);

        Task<bool> SetSystemKeyAsync(IDeviceConnection selectedDevice);

        Task<string> GetOnboardingChallengeAsync(IDeviceConnection deviceConnection);

        Task<CreateDeviceResult> CreateCombinationDeviceAsync(CreateCombinationDeviceDTO dto);
        Task<CreateDeviceResult> ReplaceCombinationDeviceAsync(ReplaceCombinationDeviceDTO dto);
        void SwapDevices(IDeviceConnection deviceConnection);
    }

    /// <summary>
    /// The values 10 and 20 match ScanPreference.Controller and ScanPreference.Fingerprint in the
    /// scan service.
    /// </summary>
    public enum ProvisioningDeviceType
    {
        Controller = 10,
        Fingerprint = 20
    }
}
