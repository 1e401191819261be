/*
 * Runs the Wi-Fi and provisioning steps of device onboarding. It sends Wi-Fi credentials to a
 * device and reads back the device's link, internet and cloud connection state. It also fetches
 * IoT hub device ids and finishes onboarding. Wi-Fi work only happens when the connection is
 * wireless or the call is a Wi-Fi settings request; in every other case the Wi-Fi methods report
 * Connected at once. Credentials and state go through one of two routes: the onboarding command
 * service over the device connection, or the device service client addressed by device id.
 * StartConnectDeviceAsync only sends the settings, and each GetConnectionstateAsync call takes a
 * single reading; ConnectDeviceAsync does both and polls up to 15 times. Raw connection info is
 * turned into a WifiState by GetWifiState, which reads the link, internet and cloud layers in that
 * order.
 */
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding
{
    /// <summary>
    /// Holds only the injected collaborators in readonly fields. Its methods change state on the
    /// IDeviceConnection passed in, such as SerialNumber and the secondary device's id and type.
    /// </summary>
    public class DeviceOnboardingService : IOnBoardingService
    {
        /// <summary>
        /// Prefix for some of the log messages written while parsing cloud entries.
        /// </summary>
        private const string Tag = "DeviceOnboardingService";
        /// <summary>
        /// Milliseconds waited before every Wi-Fi state read. With the 15-round limit in
        /// IsWifiConnectedToAzureIoTHubAsync, ConnectDeviceAsync waits about 60 seconds in delays
        /// alone before it gives up.
        /// </summary>
        public const int cWaitForWifiConnectionDelay = 4000;
        public const int cWaitForDeviceConnectionBuildUp = 300000; /* 5 min */

        private readonly IWifiRepository wifiRepo;
        private readonly IDeviceOnboardingCommandService deviceCommands;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly ILogger<DeviceOnboardingService> logger;

        /// <summary>
        /// Reads the provider's ServiceClient on each access instead of keeping one from
        /// construction, so every call uses whatever client the provider holds at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// Each dependency is required; passing null for any of them throws ArgumentNullException
        /// naming that parameter.
        /// </summary>
        public DeviceOnboardingService(IWifiRepository wifiRepo, IDeviceOnboardingCommandService deviceCommands, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, ILogger<DeviceOnboardingService> logger)
        {
            this.wifiRepo = wifiRepo ?? throw new ArgumentNullException(nameof(wifiRepo));
            this.deviceCommands = deviceCommands ?? throw new ArgumentNullException(nameof(deviceCommands));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Connect with Wifi.
        /// </summary>
        /// <param name="deviceConnection">The <see cref="IDeviceConnection" /> to use.</param>
        /// <param name="wifiSettings">The <see cref="WifiSettings" /> to use for connecting.</param>
        /// <returns>A <see cref="Task" /> that will return the <see cref="WifiState" /> result of the operation. </returns>
        public async Task<WifiState> StartConnectDeviceAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string? deviceId = null)
        {
            // The non-short-circuit | evaluates both sides. A null deviceConnection gives a null
            // ConnectionType, which is not Wireless, so in that case only isWifiSettingsRequest
            // can enter this branch.
            if (deviceConnection?.ConnectionType == ConnectionType.Wireless | isWifiSettingsRequest)
            {
                try
                {
                    // Two failures end as CommandError: a false return from sending the settings,
                    // or any exception, including the ArgumentNullException thrown for a settings
                    // request without a deviceId.
                    if (!await SetWifiSettingsAsync(deviceConnection, wifiSettings, isWifiSettingsRequest, isChangeWifiViaBleMode, deviceId).ConfigureAwait(true))
                    {
                        logger.LogWarning("Error: Failed connecting to set wifi password");
                        return WifiState.CommandError;
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Error: Failed connecting to set wifi password");
                    return WifiState.CommandError;
                }

                // InProgress only means the device took the settings, not that it joined the
                // network; whether it joined is learned from later GetConnectionstateAsync calls.
                return WifiState.InProgress;
            }
            else
            {
                return WifiState.Connected;
            }
        }

        public async Task<WifiState> GetConnectionstateAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string? deviceId = null)
        {
            if (deviceConnection?.ConnectionType == ConnectionType.Wireless | isWifiSettingsRequest)
            {
                // A simulated connection with no device id skips both the delay and the device
                // read.
                if (deviceId == null && deviceConnection != null && deviceConnection.IsSimulated)
                {
                    return WifiState.Connected;
                }

                // Waits 4000 ms before the single read so the device has time to change its
                // connection state after the last call.
                await Task.Delay(cWaitForWifiConnectionDelay).ConfigureAwait(true);

                // This read does not throw. For example, a settings request with a null deviceId
                // throws inside GetWifiInfoAsync, and that exception is caught and turned into
                // None.
                var state = await CheckDeviceWifiConnectedToCloudAsync(deviceConnection, isWifiSettingsRequest, isChangeWifiViaBleMode, deviceId ).ConfigureAwait(true);
                
                // This single poll stores the password when the link is up and internet is
                // available (Authenticate), or when the device reached the cloud (Connected).
                if (state == WifiState.Authenticate || state == WifiState.Connected)
                {
                    await wifiRepo.StorePasswordForKnownWifiAsync(wifiSettings.Ssid, wifiSettings.Password).ConfigureAwait(true);
                }

                logger.LogInformation("OnboardingStep", new Dictionary<string, string> { { "Step", "ConnectWithWifi" }, { "WifiState", $"{state}" } });
                return state;
            }
            else
            {
                return WifiState.Connected;
            }
        }

        /// <summary>
        /// Connect with Wifi.
        /// </summary>
        /// <param name="deviceConnection">The <see cref="IDeviceConnection" /> to use.</param>
        /// <param name="wifiSettings">The <see cref="WifiSettings" /> to use for connecting.</param>
        /// <returns>A <see cref="Task" /> that will return the <see cref="WifiState" /> result of the operation. </returns>
        public async Task<WifiState> ConnectDeviceAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, string? deviceId = null)
        {
            if (deviceConnection?.ConnectionType == ConnectionType.Wireless | isWifiSettingsRequest)
            {
                try
                {
                    // The boolean returned by sending the settings is not checked here; only an
                    // exception stops the method early with CommandError.
                    await SetWifiSettingsAsync(deviceConnection, wifiSettings, isWifiSettingsRequest, false, deviceId).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Failed connecting to Wifi");
                    return WifiState.CommandError;
                }

                // Polls up to 15 times. Only a final Connected stores the password, which is
                // stricter than GetConnectionstateAsync, where Authenticate also stores it.
                var state = await IsWifiConnectedToAzureIoTHubAsync(deviceConnection, isWifiSettingsRequest, deviceId).ConfigureAwait(true);
                
                if (state == WifiState.Connected)
                {
                    await wifiRepo.StorePasswordForKnownWifiAsync(wifiSettings.Ssid, wifiSettings.Password).ConfigureAwait(true);
                }

                logger.LogInformation("OnboardingStep", new Dictionary<string, string> { { "Step", "ConnectWithWifi" }, { "WifiState", $"{state}" } });
                return state;
            }
            else
            {
                return WifiState.Connected;
            }
        }

        /// <summary>
        /// Sends the <see cref="WifiSettings" /> to the device
        /// </summary>
        /// <param name="deviceConnection">The <see cref="IDeviceConnection" /> to use.</param>
        /// <param name="wifiSettings">The <see cref="WifiSettings" /> to use for connecting.</param>
        /// <param name="deviceId">The device to get the wifi connection info of.</param>
        /// <returns>A <see cref="Task" /> that will return whether the <see cref="WifiSettings" /> was received by the device. </returns>
        private async Task<bool> SetWifiSettingsAsync(IDeviceConnection deviceConnection, WifiSettings wifiSettings, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string? deviceId = null)
        {
            // Picks one of three routes. A settings request in BLE mode uses the device command
            // with the change flag. A settings request without BLE mode sends the DTO through the
            // device service client. Any other call uses the device command with both flags false.
            if (isWifiSettingsRequest)
            {
                // In request mode deviceId is required even on the BLE route, where the DTO that
                // carries it is built but not sent.
                if(deviceId == null)
                {
                    throw new ArgumentNullException(nameof(deviceId));
                }

                var wifiDTO = new WifiSettingsDTO
                {
                    Ssid = wifiSettings.Ssid,
                    Password = wifiSettings.Password,
                    DeviceId = deviceId
                };

                if (isChangeWifiViaBleMode)
                {
                    return await deviceCommands.SetWifiSettingsAsync(deviceConnection, wifiSettings, false, isChangeWifiViaBleMode, 1).ConfigureAwait(true);
                }
                else
                {
                    return await DeviceClient.SetWifiSettingsAsync(wifiDTO).ConfigureAwait(true);
                }
            }
            else
            {
                return await deviceCommands.SetWifiSettingsAsync(deviceConnection, wifiSettings, false, false, 1).ConfigureAwait(true);
            }

        }

        /// <summary>
        /// Returns Success or Failure for id checks, but exceptions from the command service or
        /// from type mapping are logged and rethrown rather than turned into a Failure.
        /// </summary>
        public async Task<Result<ProvisionDeviceResult>> ProvisionDeviceAsync(IDeviceConnection deviceConnection)
        {
            string primaryIotDeviceId;
            string secondaryIotDeviceId;
            try
            {
                if (deviceConnection.IsSimulated)
                {
                    // A simulated connection skips the device and reuses SerialNumber as the
                    // primary id. The secondary device's id is used only for combi connections,
                    // otherwise null.
                    return Result.Success(new ProvisionDeviceResult(deviceConnection.SerialNumber, deviceConnection.IsCombi ? deviceConnection.SecondaryDevice.DeviceId : null));
                }

                // The primary type comes from OnboardingType and the secondary type from
                // DeviceType, through the two overloads below. An unlisted value throws
                // InvalidEnumArgumentException, which reaches the catch block.
                var provisionDeviceType = GetProvisioningDeviceType(deviceConnection.OnboardingType);
                var primaryDevice = await deviceCommands.ProvisionDeviceAsync(deviceConnection, provisionDeviceType).ConfigureAwait(true);
                primaryIotDeviceId = primaryDevice.IoTHubDeviceId;

                if (deviceConnection.SecondaryDevice != null)
                {
                    var secondaryProvisionDeviceType = GetProvisioningDeviceType(deviceConnection.SecondaryDevice.DeviceType);
                    var secondaryDevice = await deviceCommands.ProvisionDeviceAsync(deviceConnection, secondaryProvisionDeviceType).ConfigureAwait(true);
                    secondaryIotDeviceId = secondaryDevice.IoTHubDeviceId;
                }
                else
                {
                    secondaryIotDeviceId = string.Empty;
                }
            }
            catch(Exception e)
            {
                logger.LogError(e, "Failed to connect with iot-hub");
                throw;
            }

            // Success needs a non-blank primary id and, for combi connections, a non-blank
            // secondary id too. For example, a combi with primary "A" and secondary "" returns
            // Failure. A non-combi connection that still has a SecondaryDevice is judged by its
            // primary id alone.
            var provisionDeviceResult = false;
            var hasPrimiaryDeviceId = !string.IsNullOrWhiteSpace(primaryIotDeviceId);
            var hasSecondaryDeviceId = !string.IsNullOrWhiteSpace(secondaryIotDeviceId);
            if (hasPrimiaryDeviceId)
            {
                provisionDeviceResult = deviceConnection.IsCombi ? hasPrimiaryDeviceId && hasSecondaryDeviceId : hasPrimiaryDeviceId;
            }

            // The ?? keeps the logged value non-null.
            logger.LogInformation("OnboardingStep", new Dictionary<string, string> { { "Step", "ProvisionDevice" }, { "ProvisionedIotDeviceId", primaryIotDeviceId ?? "" }, { "Success", $"{provisionDeviceResult}" } });
            if (provisionDeviceResult)
            {
                return Result.Success(new ProvisionDeviceResult(
                    primaryIotDeviceId,
                    secondaryIotDeviceId));
            }
            else
            {
                return Result.Failure<ProvisionDeviceResult>("Device provisioning failed!");
            }
        }

        public async Task<bool> FinishOnboardingAsync(IDeviceConnection deviceConnection)
        {
            try
            {
                // Any exception from the command becomes false after logging, so callers only see
                // a boolean.
                return await deviceCommands.FinishOnboardingAsync(deviceConnection).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "failed to finish onboarding");
                return false;
            }
        }

        public async Task<int> GetRelayCountAsync(IDeviceConnection deviceConnection)
        {
            var result = 0;

            try
            {
                // Only controller types are asked; every other type returns 0 without a device
                // call. Exceptions, including those from type conversion, are logged and rethrown.
                if (DeviceTypeHelper.IsController(deviceConnection.OnboardingType.ToDeviceType()))
                {
                    result = await deviceCommands.GetRelayCountAsync(deviceConnection).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "failed to get releay count");
                throw;
            }

            return result;
        }

        /// <summary>
        /// Gets the device id's.
        /// </summary>
        /// <param name="deviceConnection">The <see cref="IDeviceConnection" /> to use.</param>
        /// <returns>A <see cref="Task" /> that will return whether the device id's could be acquired. </returns>
        public async Task<bool> GetDeviceIdsAsync(IDeviceConnection deviceConnection, string? authToken = null)
        {
            // A simulated connection reports success and leaves SerialNumber and the secondary id
            // unchanged.
            if (deviceConnection.IsSimulated)
            {
                return true;
            }

            // A failure for the primary id is only logged, leaves SerialNumber unchanged and makes
            // the result false. An exception for the secondary propagates.
            var hasPrimaryId = false;
            try
            {
                // Uses DeviceType here, not OnboardingType as ProvisionDeviceAsync does.
                var provisionDeviceType = GetProvisioningDeviceType(deviceConnection.DeviceType);
                var device = await deviceCommands.ProvisionDeviceAsync(deviceConnection, provisionDeviceType, authToken).ConfigureAwait(true);
                // SerialNumber becomes the IoT hub id. GetWifiStateOfCloudInfo later compares this
                // value with cloud entry ids to tell which entry is the primary device.
                deviceConnection.SerialNumber = device.IoTHubDeviceId;
                hasPrimaryId = true;
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "Cannot get primary device id");
            }

            if (deviceConnection.SecondaryDevice != null)
            {
                // An exception in this block is not caught, even when the primary id was fetched.
                // On success the secondary id is written, but the return value still reflects only
                // the primary id.
                var provisionDeviceType = GetProvisioningDeviceType(deviceConnection.SecondaryDevice.DeviceType);
                var device = await deviceCommands.ProvisionDeviceAsync(deviceConnection, provisionDeviceType, authToken).ConfigureAwait(true);
                deviceConnection.SecondaryDevice.DeviceId = device.IoTHubDeviceId;
                return hasPrimaryId;
            }

            return hasPrimaryId;
        }

        /// <summary>
        /// Switch Fingerprint device to Controller
        /// </summary>
        /// <param name="deviceConnection">The <see cref="IDeviceConnection" /> to replace the devices of.</param>
        public void SwapDevices(IDeviceConnection deviceConnection)
        {
            // Acts only when a secondary exists and the primary type is a fingerprint type. The
            // tuple assignments swap the device types and the production type info between primary
            // and secondary. For example, a primary Fingerprint with a secondary controller ends
            // as a primary controller with a secondary Fingerprint.
            if (deviceConnection.SecondaryDevice != null && DeviceTypeHelper.IsFingerprint(deviceConnection.DeviceType))
            {
                (deviceConnection.SecondaryDevice.DeviceType, deviceConnection.DeviceType) = (deviceConnection.DeviceType, deviceConnection.SecondaryDevice.DeviceType);
                (deviceConnection.ProductionDeviceTypeInfo.SecondaryDevice, deviceConnection.ProductionDeviceTypeInfo.PrimaryDevice) = (deviceConnection.ProductionDeviceTypeInfo.PrimaryDevice, deviceConnection.ProductionDeviceTypeInfo.SecondaryDevice);
                deviceConnection.IsInverseCombiOnboarding = false;
            }
        }

        /// <summary>
        /// Runs up to 15 rounds, each after a 4000 ms delay. CommandError, NetworkNotFound and
        /// Connected end the loop at once. Any other state, such as TimedOut, Authenticate or None,
        /// leads to another round, and after the last round the final state read is returned.
        /// </summary>
        private async Task<WifiState> IsWifiConnectedToAzureIoTHubAsync(IDeviceConnection selectedDevice, bool isWifiSettingsRequest, string? deviceId = null)
        {
            // A simulated device without a device id is treated as connected and is not polled.
            if (deviceId == null && selectedDevice.IsSimulated)
            {
                return WifiState.Connected;
            }

            int tryCounter = 0;
            WifiState wifiState = WifiState.None;
            while (tryCounter < 15)
            {
                await Task.Delay(cWaitForWifiConnectionDelay).ConfigureAwait(true);

                wifiState = await CheckDeviceWifiConnectedToCloudAsync(selectedDevice, isWifiSettingsRequest, false, deviceId).ConfigureAwait(true);

                switch (wifiState)
                {
                    case WifiState.CommandError:
                    case WifiState.NetworkNotFound:
                    case WifiState.Connected:
                        return wifiState;
                }

                tryCounter++;
            }

            return wifiState;
        }

        /// <summary>
        /// Maps every exception from the read to None, which the polling loop treats as a reason to
        /// keep waiting.
        /// </summary>
        private async Task<WifiState> CheckDeviceWifiConnectedToCloudAsync(IDeviceConnection selectedDevice, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string? deviceId = null )
        {
            try
            {
                return await GetWifiInfoAsync(selectedDevice, isWifiSettingsRequest, isChangeWifiViaBleMode, deviceId).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to check wifi connection info");
                return WifiState.None;
            }
        }

        private async Task<WifiState> GetWifiInfoAsync(IDeviceConnection selectedDevice, bool isWifiSettingsRequest, bool isChangeWifiViaBleMode = false, string? deviceId = null)
        {
            WifiState state;

            // A settings request reads the state from the device command in BLE mode and from the
            // device service client otherwise. Both routes need a non-null deviceId.
            if (isWifiSettingsRequest)
            {
                if(deviceId == null)
                {
                    throw new ArgumentNullException(nameof(deviceId));
                }

                if (isChangeWifiViaBleMode)
                {
                    var response = await deviceCommands.GetWifiConnectionInfoAsync(selectedDevice, isChangeWifiViaBleMode).ConfigureAwait(true);
                    state = response.State;
                }
                else
                {
                    var response = await DeviceClient.GetWifiConnectionInfoAsync(deviceId).ConfigureAwait(true);
                    state = response.State;
                }
            }
            else
            {
                // An ApiVersion of 0 reads the state directly from Wi-Fi connection info. Any
                // other version gets the full connection info and maps it through GetWifiState as
                // a wireless link.
                if (selectedDevice.ApiVersion == 0)
                {
                    var response = await deviceCommands.GetWifiConnectionInfoAsync(selectedDevice).ConfigureAwait(true);
                    state = response.State;
                }
                else
                {
                    var infos = await deviceCommands.GetConnectionInfoAsync(selectedDevice).ConfigureAwait(true);
                    state = GetWifiState(selectedDevice, infos);
                }
            }

            return state;
        }

        /// <summary>
        /// Maps onboarding types to a provisioning category. Any value not listed throws
        /// InvalidEnumArgumentException.
        /// </summary>
        private ProvisioningDeviceType GetProvisioningDeviceType(OnboardingDeviceType onboardingDeviceType)
        {
            return onboardingDeviceType switch
            {
                OnboardingDeviceType.Bavariny_03 => ProvisioningDeviceType.Fingerprint,
                OnboardingDeviceType.SpotzaiV1 => ProvisioningDeviceType.Fingerprint,

                OnboardingDeviceType.Koala_03 => ProvisioningDeviceType.Controller,
                OnboardingDeviceType.Ogo_03 => ProvisioningDeviceType.Controller,
                OnboardingDeviceType.Panda_06 => ProvisioningDeviceType.Controller,
                OnboardingDeviceType.KoalaXp => ProvisioningDeviceType.Controller,
                OnboardingDeviceType.Panda_11 => ProvisioningDeviceType.Controller,
                _ => throw new InvalidEnumArgumentException($"The type {onboardingDeviceType} is not supported!"),
            };
        }

        /// <summary>
        /// Same mapping keyed by DeviceTypeEnum; unlisted values throw as well.
        /// </summary>
        private static ProvisioningDeviceType GetProvisioningDeviceType(DeviceTypeEnum deviceType)
        {
            return deviceType switch
            {
                DeviceTypeEnum.Fingerprint => ProvisioningDeviceType.Fingerprint,
                DeviceTypeEnum.SpotzaiV1 => ProvisioningDeviceType.Fingerprint,
                DeviceTypeEnum.Bavariny => ProvisioningDeviceType.Fingerprint,
                DeviceTypeEnum.DLineFs => ProvisioningDeviceType.Fingerprint,

                DeviceTypeEnum.Bonyx => ProvisioningDeviceType.Controller,
                DeviceTypeEnum.Kapalini => ProvisioningDeviceType.Controller,
                DeviceTypeEnum.Koniki => ProvisioningDeviceType.Controller,
                DeviceTypeEnum.WallController => ProvisioningDeviceType.Controller,
                _ => throw new InvalidEnumArgumentException($"The type {deviceType} is not supported!"),
            };
        }
        public Task<string> GetOnboardingChallengeAsync(IDeviceConnection deviceConnection)
        {
            // Returns an empty challenge without contacting the device.
            return Task.FromResult(string.Empty);
        }

        public Task<bool> SetSystemKeyAsync(IDeviceConnection selectedDevice)
        {
            // Reports success without sending anything to the device.
            return Task.FromResult(true);
        }

        public async Task<CreateDeviceResult> CreateCombinationDeviceAsync(CreateCombinationDeviceDTO dto)
        {
            // Turns the client's boolean into Success or Failed.
            return await DeviceClient.CreateCombinationDeviceAsync(dto).ConfigureAwait(true)
                ? CreateDeviceResult.Success
                : CreateDeviceResult.Failed;
        }

        public async Task<CreateDeviceResult> ReplaceCombinationDeviceAsync(ReplaceCombinationDeviceDTO dto)
        {
            return await DeviceClient.ReplaceCombinationDeviceAsync(dto).ConfigureAwait(true);
        }

        /// <summary>
        /// Only a link that is up, which maps to Authenticate, goes on to the internet and cloud
        /// checks; any other link state is returned as mapped. For example, a wlan failure with
        /// ssid_not_found returns NetworkNotFound and the cloud entries are not read. For wired
        /// links no reason is passed, so an Ethernet failure always maps to CommandError.
        /// </summary>
        public WifiState GetWifiState(IDeviceConnection selectedDevice, GetConnectionInfoDTO connectionInfo, bool isWiredConnection = false)
        {
            WifiState state;
            if (isWiredConnection)
            {
                state = ConnectionStateInfoToOnboardingState(connectionInfo.Eth.ConnectionState);
            }
            else
            {
                state = ConnectionStateInfoToOnboardingState(connectionInfo.Wlan.ConnectionState, connectionInfo.Wlan.ConnectionReas);
            }

            if (state == WifiState.Authenticate)
            {
                // With the link up, AddressFailed is the default, and it stays unless the internet
                // state is up.
                state = WifiState.AddressFailed;
                if (connectionInfo.inet.ConnectionState == ConnectionStateInfo.state_up)
                {
                    state = WifiState.Authenticate;
                }

                // Any cloud result other than None replaces the internet result, even when the
                // internet state was not up. For example: wlan up, inet up, one cloud entry that
                // is up gives Connected.
                var infoState = GetWifiStateOfCloudInfo(selectedDevice, connectionInfo.Cloud);
                if (infoState != WifiState.None)
                {
                    state = infoState;
                }
            }

            return state;
        }

        /// <summary>
        /// Values not listed in the switch stay None. Pending maps to TimedOut, just as a failure
        /// with the timeout reason does.
        /// </summary>
        internal WifiState ConnectionStateInfoToOnboardingState(ConnectionStateInfo connectionState, WifiConnectionReas wifiConnectionReas = WifiConnectionReas.unknown)
        {
            WifiState state = WifiState.None;

            switch (connectionState)
            {
                case ConnectionStateInfo.state_up:
                    state = WifiState.Authenticate;
                    break;
                case ConnectionStateInfo.state_down:
                    state = WifiState.None;
                    break;
                case ConnectionStateInfo.state_pending:
                    state = WifiState.TimedOut;
                    break;
                case ConnectionStateInfo.state_failure:
                    switch (wifiConnectionReas)
                    {
                        case WifiConnectionReas.ssid_not_found:
                            state = WifiState.NetworkNotFound;
                            break;
                        case WifiConnectionReas.timeout:
                            state = WifiState.TimedOut;
                            break;
                        case WifiConnectionReas.unknown:
                        default:
                            state = WifiState.CommandError;
                            break;
                    }
                    break;
            }

            return state;
        }

        //find direct connection to cloud state (cloud0 -> cloud1)
        //if no cloud1 found, use cloud0 status
        private WifiState GetWifiStateOfCloudInfo(IDeviceConnection selectedDevice, CloudInfo[] info)
        {
            // One entry is read as a standalone device and two as a combi device. Any other count,
            // including zero, returns ConnectFailed.
            WifiState state = WifiState.None;
            switch (info.Length)
            {
                case 1: //STANDALONE Device
                    {
                        logger.LogInformation("DeviceOnboardingService.GetWifiStateOfCloudInfo: StandaloneDevice: Index:0[" + info[0].Id + "]");
                        var r0 = info[0].ConnectionReas;
                        var c0 = info[0].ConnectionState;
                        // The reason sets a provisional state, and reasons not listed leave None.
                        // A connection state of up then overrides the reason and gives Connected.
                        if (r0 == CloudConnectionReas.device_certificate_address_and_key_mismatch)
                        {
                            state = WifiState.RetryCountExceeded;
                        }
                        else if (r0 == CloudConnectionReas.iothub_not_found || r0 == CloudConnectionReas.sslHandshakeError)
                        {
                            state = WifiState.ConnectFailed;
                        }
                        else if (r0 == CloudConnectionReas.unknown || r0 == CloudConnectionReas.dns_resolution_failed || r0 == CloudConnectionReas.connection_timeout)
                        {
                            state = WifiState.NoFunctionalInternet;
                        }

                        if (c0 == ConnectionStateInfo.state_up)
                        {
                            state = WifiState.Connected;
                        }

                        break;
                    }

                case 2: //COMBI Device
                    {
                        logger.LogInformation("DeviceOnboardingService.GetWifiStateOfCloudInfo: CombiDevice ID    : Index:0[" + info[0].Id + "] Index:1[" + info[1].Id + "]");
                        logger.LogInformation($"{Tag}.GetWifiStateOfCloudInfo: CombiDevice Reason: Index:0[{info[0].ConnectionReas}] Index:1[{info[1].ConnectionReas}]");
                        logger.LogInformation($"{Tag}.GetWifiStateOfCloudInfo: CombiDevice State : Index:0[{info[0].ConnectionState}] Index:1[{info[1].ConnectionState}]");
                        var r0 = info[0].ConnectionReas;
                        var r1 = info[1].ConnectionReas;
                        var c0 = info[0].ConnectionState;
                        var c1 = info[1].ConnectionState;

                        // When SerialNumber is set and differs from the first entry's id, the two
                        // entries are swapped so index 0 stands for the primary. The second
                        // entry's id is not checked, and with a null SerialNumber the order stays
                        // as received.
                        if ((selectedDevice != null) &&
                            (selectedDevice.SerialNumber != null) &&
                            (!selectedDevice.SerialNumber.Equals(info[0].Id, StringComparison.Ordinal)))
                        {
                            //swap info
                            r0 = info[1].ConnectionReas;
                            r1 = info[0].ConnectionReas;
                            c0 = info[1].ConnectionState;
                            c1 = info[0].ConnectionState;
                        }

                        state = GetWifiStateFromCloudInfoCombi(r0, c0, r1, c1);

                        break;
                    }
                default:
                    logger.LogInformation($"{Tag}.GetWifiStateOfCloudInfo: too much entries[{info.Length}]");
                    return WifiState.ConnectFailed;
            }

            return state;
        }

        /// <summary>
        /// Most outcomes come from the secondary entry's reason, r1; the primary's reason, r0, only
        /// counts for sslHandshakeError. Connected needs both entries up and then overrides any
        /// reason. For example, c0 up, c1 down and r1 connection_timeout give NoFunctionalInternet.
        /// </summary>
        private WifiState GetWifiStateFromCloudInfoCombi(CloudConnectionReas r0, ConnectionStateInfo c0, CloudConnectionReas r1, ConnectionStateInfo c1)
        {
            WifiState state = WifiState.None;

            if (r1 == CloudConnectionReas.device_certificate_address_and_key_mismatch)
            {
                state = WifiState.RetryCountExceeded;
            }
            else if ((r1 == CloudConnectionReas.iothub_not_found) || (r1 == CloudConnectionReas.sslHandshakeError) || (r0 == CloudConnectionReas.sslHandshakeError))
            {
                state = WifiState.ConnectFailed;
            }
            else
            {
                switch (r1)
                {
                    case CloudConnectionReas.unknown:
                    case CloudConnectionReas.dns_resolution_failed:
                    case CloudConnectionReas.connection_timeout:
                        state = WifiState.NoFunctionalInternet;
                        break;
                }
            }

            if ((c0 == ConnectionStateInfo.state_up) && (c1 == ConnectionStateInfo.state_up))
            {
                state = WifiState.Connected;
            }

            return state;
        }
    }
}
