/*
 * Runs the secure onboarding steps for a device reached through an IDeviceConnection. It encrypts
 * the Wi-Fi password before sending the settings and reads the device's connection info to derive
 * a WifiState. It also hands over the current system key, wrapped with a fresh AES key that is
 * itself encrypted with the device's RSA public key. Provisioning, connecting, relay count, device
 * ids and swapping are passed to DeviceOnboardingService, and combination devices are created or
 * replaced through the device service client. StartConnectDeviceAsync sends the settings, and
 * GetConnectionstateAsync then checks the outcome, storing the plain password only once the device
 * reports Connected.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Encryption;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding
{
    /// <summary>
    /// Carries the two IoT device ids produced by provisioning, one for the primary device and one
    /// for its secondary, each stored exactly as given.
    /// </summary>
    public class ProvisionDeviceResult
    {
        public string PrimaryIotDeviceId { get; }
        public string SecondaryIotDeviceId { get; }

        public ProvisionDeviceResult(string primaryIotDeviceId, string secondaryIotDeviceId)
        {
            PrimaryIotDeviceId = primaryIotDeviceId;
            SecondaryIotDeviceId = secondaryIotDeviceId;
        }
    }

    public class SecureOnboardingService : IOnBoardingService
    {
        private readonly IWifiRepository wifiRepo;
        private readonly IDeviceOnboardingCommandService deviceCommands;
        private readonly ILogger<SecureOnboardingService> logger;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IAppStateService appState;
        private readonly DeviceOnboardingService deviceOnboardingService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        /// <summary>
        /// Reads ServiceClient from the provider on every access instead of caching it, so each
        /// call uses the client the provider holds at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// Its UTF-8 bytes are the second argument of AesGcmEncrypt for the Wi-Fi password, so the
        /// receiving side needs the same bytes to decrypt; changing this text breaks that.
        /// </summary>
        private readonly string secureOnboarding = "Callerio bionx app secure onboarding";

        public SecureOnboardingService(IWifiRepository wifiRepo,
            IDeviceOnboardingCommandService deviceCommands,
            ISystemKeyHandlingService systemKeyHandlingService, IAppStateService appState,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            DeviceOnboardingService deviceOnboardingService,
            ILogger<SecureOnboardingService> logger)

        {
            // Every dependency is required; a null argument fails construction at once instead of
            // at first use.
            this.wifiRepo = wifiRepo ?? throw new ArgumentNullException(nameof(wifiRepo));
            this.deviceCommands = deviceCommands ?? throw new ArgumentNullException(nameof(deviceCommands));
            this.systemKeyHandlingService = systemKeyHandlingService ??
                                            throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.appState = appState ?? throw new ArgumentNullException(nameof(appState));
            this.deviceOnboardingService = deviceOnboardingService ?? throw new ArgumentNullException(nameof(deviceOnboardingService));
            this.deviceClientProvider = deviceClientProvider ??
                                        throw new ArgumentNullException(nameof(deviceClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<WifiState> StartConnectDeviceAsync(IDeviceConnection deviceConnection,
            WifiSettings wifiSettings,
            bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string? deviceId = null)
        {
            // Settings are sent only for a wireless connection or an explicit settings request;
            // otherwise the method returns InAccess and sends nothing.
            if (deviceConnection?.ConnectionType == ConnectionType.Wireless ||
                isWifiSettingsRequest)
            {
                try
                {
                    // The password is UTF-8 encoded, AES-GCM encrypted and Base64 encoded so it
                    // travels as text in a copy of the settings; the caller's object keeps the
                    // plain password.
                    var originalPw = Encoding.UTF8.GetBytes(wifiSettings.Password);
                    var aad = Encoding.UTF8.GetBytes(secureOnboarding);
                    var encryptedPw = AesGcmEncrypter.AesGcmEncrypt(originalPw, aad);
                    var wifiSettingsEncrypted = new WifiSettings
                    {
                        Ssid = wifiSettings.Ssid,
                        Password = Convert.ToBase64String(encryptedPw)
                    };
                    // Any exception from encoding, encryption or this command is logged and turned
                    // into ConnectionError instead of being thrown.
                    await deviceCommands.SetWifiSettingsAsync(deviceConnection, wifiSettingsEncrypted, false,
                        isChangeWifiViaBleMode).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Failed connecting to Wifi");
                    return WifiState.ConnectionError;
                }

                // Success is reported as NotConnected, not Connected, because sending does not
                // confirm the link; GetConnectionstateAsync checks that afterwards.
                return WifiState.NotConnected;
            }

            return WifiState.InAccess;
        }

        public async Task<WifiState> GetConnectionstateAsync(IDeviceConnection deviceConnection,
            WifiSettings wifiSettings, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string? deviceId = null)
        {
            if (deviceConnection?.ConnectionType == ConnectionType.Wireless ||
                isWifiSettingsRequest)
            {
                // Simulated devices skip the device query and count as InAccess, so no password is
                // stored for them.
                if (deviceConnection?.IsSimulated == true)
                {
                    return WifiState.InAccess;
                }

                // The false argument marks the connection as not wired; for firmware with a
                // nonzero ApiVersion it reaches DeviceOnboardingService.GetWifiState.
                WifiState state =
                    await CheckDeviceWifiConnectedToCloudAsync(deviceConnection, false, isChangeWifiViaBleMode)
                        .ConfigureAwait(true);

                // The password is remembered for this SSID only when the device reports Connected;
                // any other state leaves the repository unchanged.
                if (state == WifiState.Connected)
                {
                    await wifiRepo.StorePasswordForKnownWifiAsync(wifiSettings.Ssid, wifiSettings.Password)
                        .ConfigureAwait(true);
                }

                // Logged for every resulting state, including failures, together with the step
                // name.
                logger.LogInformation("OnboardingStep", new Dictionary<string, string>()
                {
                    { "Step", "ConnectWithWifi" }, { "WifiState", $"{state}" }
                });

                return state;
            }
            else if (deviceConnection?.ConnectionType is ConnectionType.Wired)
            {
                // A wired connection without a settings request is checked with the wired flag
                // set, and no password is stored.
                return await CheckDeviceWifiConnectedToCloudAsync(deviceConnection, true, isChangeWifiViaBleMode)
                    .ConfigureAwait(true);
            }

            return WifiState.InAccess;
        }

        private async Task<WifiState> CheckDeviceWifiConnectedToCloudAsync(IDeviceConnection? selectedDevice,
            bool isWiredConnection = false, bool isChangeWifiViaBleMode = false)
        {
            WifiState res;
            // ApiVersion 0 selects the older connection info command, whose result already carries
            // the state. Any other version reads GetConnectionInfo and lets
            // DeviceOnboardingService derive the state, taking the wired flag into account.
            if (selectedDevice.ApiVersion == 0)
            {
                var old = await deviceCommands.GetWifiConnectionInfoAsync(selectedDevice, isChangeWifiViaBleMode)
                    .ConfigureAwait(true);
                res = old.State;
            }
            else
            {
                GetConnectionInfoDTO newInfo = await deviceCommands.GetConnectionInfoAsync(selectedDevice, isChangeWifiViaBleMode)
                    .ConfigureAwait(true);
                res = deviceOnboardingService.GetWifiState(selectedDevice, newInfo, isWiredConnection);

            }
            return res;
        }

        public async Task<bool> SetSystemKeyAsync(IDeviceConnection selectedDevice)
        {
            try
            {
                // The device's RSA public key is fetched first because it is needed to wrap the
                // one-time AES key below.
                string rsaPublicKey = await deviceCommands.GetPublicKeyAsync(selectedDevice).ConfigureAwait(true);

                var key = await systemKeyHandlingService.GetSystemKeyAsync(appState.CurrentSystemId.Value)
                    .ConfigureAwait(true);

                // The key for the current system is serialized to JSON and then to UTF-8 bytes;
                // those bytes are what gets encrypted for the device.
                string systemKey = JsonConvert.SerializeObject(key);
                var systemKeyBytes = Encoding.UTF8.GetBytes(systemKey);

                // Aes.Create yields a new random key on each call. Only that key is used, as the
                // AES-GCM key, and the instance is disposed when the method returns.
                using var randomAes = System.Security.Cryptography.Aes.Create();

                // The AES key is encrypted with the device's RSA public key using PKCS#1 padding,
                // so the device can recover it with its private key.
                var encryptedRandom = Shared.CryptUtils.RsaEncrypter.RsaEncryptDataPkcs1(randomAes.Key, rsaPublicKey);

                var encryptedSystemKey = AesGcmEncrypter.AesGcmEncrypt(systemKeyBytes, randomAes.Key);

                // Both ciphertexts are sent as Base64 strings, and the command's boolean result is
                // returned unchanged.
                return await deviceCommands.SetSystemKeyAsync(selectedDevice,
                    Convert.ToBase64String(encryptedSystemKey),
                    Convert.ToBase64String(encryptedRandom))
                    .ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // Any failure is logged and rethrown, unlike StartConnectDeviceAsync, which turns
                // errors into a WifiState.
                logger.LogError("cannot set system key to firmware", e);

                throw;
            }
        }

        public async Task<WifiState> ConnectDeviceAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, string? deviceId = null)
        {
            // This and the following members pass straight through to DeviceOnboardingService, and
            // its results are returned unchanged.
            return
                await deviceOnboardingService.ConnectDeviceAsync(deviceConnection, wifiSettings, isWifiSettingsRequest, deviceId).ConfigureAwait(true);
        }

        public async Task<Result<ProvisionDeviceResult>> ProvisionDeviceAsync(IDeviceConnection deviceConnection)
        {
            return await deviceOnboardingService.ProvisionDeviceAsync(deviceConnection).ConfigureAwait(true);
        }

        public Task<bool> FinishOnboardingAsync(IDeviceConnection deviceConnection)
        {
            // This flow needs no device step to finish, so it always reports success.
            return Task.FromResult(true);
        }

        public async Task<int> GetRelayCountAsync(IDeviceConnection deviceConnection)
        {
            return await deviceOnboardingService.GetRelayCountAsync(deviceConnection).ConfigureAwait(true);
        }

        public async Task<bool> GetDeviceIdsAsync(IDeviceConnection deviceConnection, string? authToken = null)
        {
            return await deviceOnboardingService.GetDeviceIdsAsync(deviceConnection, authToken).ConfigureAwait(true);
        }

        public async Task<string> GetOnboardingChallengeAsync(IDeviceConnection deviceConnection)
        {
            // Asks the device for its owning challenge and returns the string as received.
            return await deviceCommands.GetOwningChallengeAsync(deviceConnection).ConfigureAwait(true);
        }

        public async Task<CreateDeviceResult> CreateCombinationDeviceAsync(CreateCombinationDeviceDTO dto)
        {
            // Creation calls the secure creation method of the device service client, while
            // replacement below calls ReplaceCombinationDeviceAsync.
            return await DeviceClient.CreateCombinationDeviceSecureAsync(dto).ConfigureAwait(true);
        }

        public async Task<CreateDeviceResult> ReplaceCombinationDeviceAsync(ReplaceCombinationDeviceDTO dto)
        {
            return await DeviceClient.ReplaceCombinationDeviceAsync(dto).ConfigureAwait(true);
        }

        public void SwapDevices(IDeviceConnection deviceConnection)
        {
            // No work happens here; any swap takes place inside DeviceOnboardingService.
            deviceOnboardingService.SwapDevices(deviceConnection);
        }
    }
}
