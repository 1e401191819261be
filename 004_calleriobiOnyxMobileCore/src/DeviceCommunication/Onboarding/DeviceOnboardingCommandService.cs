/*
 * Sends onboarding commands to a connected device over the JSON-RPC clients exposed by an
 * IDeviceConnection, and turns the replies into app-side models such as WifiInfo and
 * DeviceProvisioningResult. Each public method first checks that the connection is not null. Where
 * a secureChannel flag exists, it picks the secure client instead of the plain one. Simulated
 * connections are answered locally in provisioning and relay counting, so no command is sent for
 * them. The class keeps no state beyond the logger and does not enforce any order between the
 * onboarding calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetProvisioningDevice;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetWifiConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSystemKey;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettings;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettingsForce;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT;
using Microsoft.Extensions.Logging;
using ConnectionStrengthHelper = callerio.biOnyx.Shared.Models.IoT.ConnectionStrengthHelper;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding
{
    /// <summary>
    /// Stateless wrapper around device JSON-RPC calls, so one instance can serve any number of
    /// connections.
    /// </summary>
    public class DeviceOnboardingCommandService : IDeviceOnboardingCommandService
    {
        /// <summary>
        /// Extra attempts after the first one in the retrying methods; with 3,
        /// SetOnboardingModeAsync makes up to 4 calls and GetPublicKeyAsync up to 5.
        /// </summary>
        private const int MaxRetries = 3;

        private readonly ILogger<DeviceOnboardingCommandService> logger;

        public DeviceOnboardingCommandService(ILogger<DeviceOnboardingCommandService> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Asks the device for its IoT Hub device id, using controller or fingerprint arguments
        /// depending on provisioningType; authToken is passed through unchanged and may be null.
        /// </summary>
        public async Task<DeviceProvisioningResult> ProvisionDeviceAsync(IDeviceConnection device,
            ProvisioningDeviceType provisioningType, string authToken = null)
        {
            CheckDeviceConnectionParameter(device);

            // Simulated devices get their serial number back as the hub id without any device
            // call.
            if (device.IsSimulated)
            {
                return new DeviceProvisioningResult { IoTHubDeviceId = device.SerialNumber };
            }

            GetProvisioningDeviceArgs args;

            // Every type other than Controller falls through to the fingerprint arguments.
            if (provisioningType == ProvisioningDeviceType.Controller)
            {
                args = GetProvisioningDeviceArgs.CreateForController();
            }
            else
            {
                args = GetProvisioningDeviceArgs.CreateForFingerprint();
            }

            var result = await device.JsonRpcClient.GetProvisioningDeviceAsync(args, authToken).ConfigureAwait(true);

            return new DeviceProvisioningResult { IoTHubDeviceId = result };
        }

        /// <summary>
        /// Lists the networks the device can see and maps RSSI and security strings to app enums;
        /// exceptions are logged and rethrown unchanged.
        /// </summary>
        public async Task<IEnumerable<WifiInfo>> GetAvailableWifisAsync(IDeviceConnection device)
        {
            try
            {
                CheckDeviceConnectionParameter(device);

                var wifis = new List<WifiInfo>();

                var result = await device.JsonRpcClient.GetAvailableWifisAsync().ConfigureAwait(true);

                // Each reported network becomes one WifiInfo, so duplicate SSIDs from the device
                // stay duplicated.
                foreach (var net in result.Networks)
                {
                    wifis.Add(new WifiInfo
                    {
                        Ssid = net.Ssid,
                        ConnectionStrength = ConnectionStrengthHelper.GetConnectionStrengthFromRssiValue(net.Rssi),
                        Security = NetworkSecurityHelper.GetSecurityFromString(net.Security)
                    });
                }

                // Filter None connection strength ( Not used/avaliable )
                return wifis.Where(w => (int)w.ConnectionStrength > 0);
            }
            catch (Exception e)
            {
                this.logger.LogError(e, $"Onboarding: {nameof(this.GetAvailableWifisAsync)} failed with an exception.");
                throw;
            }
        }

        /// <summary>
        /// Sends WiFi credentials; force selects the force command, which carries only SSID and
        /// password, while the normal command also sends encStandard (default 1).
        /// </summary>
        public async Task<bool> SetWifiSettingsAsync(IDeviceConnection device, WifiSettings settings, bool force,
            bool secureChannel = false, int encStandard = 1)
        {
            // Secure and plain clients take the same arguments, so only the transport differs.
            var client = secureChannel ? device.JsonRpcClientSecure : device.JsonRpcClient;

            CheckDeviceConnectionParameter(device);

            if (force)
            {
                return await client.SetWifiSettingsForceAsync(
                    new SetWifiSettingsForceArgs { Ssid = settings.Ssid, Password = settings.Password }).ConfigureAwait(true);
            }

            return await client.SetWifiSettingsAsync(new SetWifiSettingsArgs
            {
                Ssid = settings.Ssid,
                Password = settings.Password,
                EncStandard = encStandard
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Reads the WiFi link the device is currently on, including its state, over the chosen
        /// client.
        /// </summary>
        public async Task<WifiInfo> GetWifiConnectionInfoAsync(IDeviceConnection device, bool secureChannel = false)
        {
            var client = secureChannel ? device.JsonRpcClientSecure : device.JsonRpcClient;

            CheckDeviceConnectionParameter(device);

            var result = await client.GetWifiConnectionInfoAsync().ConfigureAwait(true);

            // Wifistate is cast straight to WifiState, so a device value with no matching enum
            // member still yields that numeric value.
            var wifi = new WifiInfo
            {
                ConnectionStrength = ConnectionStrengthHelper.GetConnectionStrengthFromRssiValue(result.Rssi),
                Ssid = result.Ssid,
                State = (WifiState)result.Wifistate
            };

            return wifi;
        }

        /// <summary>
        /// Passes the device's connection info DTO through without conversion.
        /// </summary>
        public async Task<GetConnectionInfoDTO> GetConnectionInfoAsync(IDeviceConnection device, bool secureChannel = false)
        {
            var client = secureChannel ? device.JsonRpcClientSecure : device.JsonRpcClient;

            CheckDeviceConnectionParameter(device);

            return await client.GetConnectionInfoAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Tells the device onboarding is complete and returns the device's boolean reply.
        /// </summary>
        public async Task<bool> FinishOnboardingAsync(IDeviceConnection device)
        {
            CheckDeviceConnectionParameter(device);

            return await device.JsonRpcClient.FinishOnboardingAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Returns how many relays the device has; simulated devices answer from their onboarding
        /// type.
        /// </summary>
        public async Task<int> GetRelayCountAsync(IDeviceConnection device)
        {
            CheckDeviceConnectionParameter(device);

            if (device.IsSimulated)
            {
                // For example, a simulated PinCodeKeypad reports 2 relays, either finger scanner
                // reports 1, and any other type reports 0.
                return device.OnboardingType.ToDeviceType() switch
                {
                    DeviceTypeEnum.FingerScanner_R502 => 1,
                    DeviceTypeEnum.FingerScanner_FPC => 1,
                    DeviceTypeEnum.PinCodeKeypad => 2,
                    _                                => 0
                };
            }

            return await device.JsonRpcClient.GetNumRelaisAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Switches the device's onboarding mode, retrying on any exception.
        /// </summary>
        public async Task<bool> SetOnboardingModeAsync(IDeviceConnection device, OnboardingMode mode)
        {
            // The loop runs i = 0..3; failures on i = 0, 1 and 2 are logged and retried, and a
            // failure on i = 3 is rethrown.
            for (var i = 0; i <= MaxRetries; i++)
            {
                try
                {
                    CheckDeviceConnectionParameter(device);

                    return await device.JsonRpcClient.SetOnboardingModeAsync(new SetOnboardingModeArgs { OnMode = mode }).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    logger.LogError("SetOnboardingModeAsync failed - retry", e);
                    if (i == MaxRetries)
                    {
                        throw;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches the device's public key, retrying on any exception.
        /// </summary>
        public async Task<string> GetPublicKeyAsync(IDeviceConnection device)
        {
            // Up to four attempts here only log at information level and never rethrow.
            for (var i = 0; i <= MaxRetries; i++)
            {
                try
                {
                    CheckDeviceConnectionParameter(device);

                    var result = await device.JsonRpcClient.GetPublicKeyAsync().ConfigureAwait(true);

                    return result.Key;
                }
                catch (Exception e)
                {
                    logger.LogInformation("GetPublicKeyAsync failed - retry", e);
                }
            }

            // A final attempt after the loop is the only one whose exception reaches the caller,
            // logged as an error.
            try
            {
                CheckDeviceConnectionParameter(device);

                var result = await device.JsonRpcClient.GetPublicKeyAsync().ConfigureAwait(true);

                return result.Key;
            }
            catch (Exception e)
            {
                logger.LogError("GetPublicKeyAsync failed", e);
                throw;
            }
        }

        /// <summary>
        /// Reads the owning challenge from the device; a null device throws before the try, so that
        /// case is not logged.
        /// </summary>
        public async Task<string> GetOwningChallengeAsync(IDeviceConnection device)
        {
            CheckDeviceConnectionParameter(device);

            try
            {
                var owningChallengeResult = await device.JsonRpcClient.GetOwningChallengeAsync().ConfigureAwait(true);

                return owningChallengeResult.Challenge;
            }
            catch (Exception e)
            {
                logger.LogError("GetOwningChallengeAsync failed", e);
                throw;
            }
        }

        /// <summary>
        /// Sends the system key blob together with its encrypted AES key and returns the device's
        /// boolean reply; failures are logged and rethrown.
        /// </summary>
        public async Task<bool> SetSystemKeyAsync(IDeviceConnection device, string systemKeysBlob, string encryptedAesKey)
        {
            CheckDeviceConnectionParameter(device);

            try
            {
                // EncKey carries encryptedAesKey and SysKey carries systemKeysBlob.
                var args = new SetSystemKeyArgs
                {
                    EncKey = encryptedAesKey,
                    SysKey = systemKeysBlob
                };

                return await device.JsonRpcClient.SetSystemKeyAsync(args).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError("SetSystemKeyAsync failed", e);
                throw;
            }
        }
        
        /// <summary>
        /// Shared guard that turns a null connection into ArgumentNullException named "device".
        /// </summary>
        private void CheckDeviceConnectionParameter(IDeviceConnection device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
        }
    }
}
