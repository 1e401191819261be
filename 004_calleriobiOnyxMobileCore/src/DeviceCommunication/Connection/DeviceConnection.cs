/*
 * Manages one Bluetooth LE peripheral and the JSON-RPC command clients that run over it,
 * connecting for update info, onboarding, local mode, firmware update or Wi-Fi lost, with each
 * mode retrying up to 30 times. Connection builders and clients sit in Lazy wrappers, so nothing
 * is built until first read, and the update and Wi-Fi lost paths swap in new clients built on
 * their own builders. A shared tryToConnect flag lets DisconnectAsync stop a running retry loop.
 * Update and local mode flags are derived from ApiVersion, OnboardingType and other settable
 * properties. Two connections are equal when their serial numbers match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Microsoft.Extensions.Logging;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection
{
    public class DeviceConnection : IDeviceConnection
    {
        /// <summary>
        /// Not readonly: the update path and the Wi-Fi lost path each replace it with a client
        /// built on their own builder, and readers get the current one through JsonRpcClient.
        /// </summary>
        private Lazy<IJsonRpcChannelClient> jsonRpcClient;

        private Lazy<IJsonRpcChannelClient> jsonRpcClientSecure;

        private readonly ILogger logger;

        private readonly ILoggerFactory loggerFactory;

        private readonly IRuntimePlatform runtimePlatform;

        /// <summary>
        /// Volatile because DisconnectAsync clears it while a retry loop may be running on another
        /// thread; each loop sets it to true on entry and checks it before every attempt.
        /// </summary>
        private volatile bool tryToConnect;

        /// <summary>
        /// Handed to the secure and decrypting JSON-RPC clients together with encryption data built
        /// from SerialNumber.
        /// </summary>
        private IEncryptionKeyProvider EncryptionKeyFactory { get; }

        public IPeripheral Peripheral { get; set; }

        public IJsonRpcChannelClient JsonRpcClient => jsonRpcClient?.Value;

        public IJsonRpcChannelClient JsonRpcClientSecure => jsonRpcClientSecure?.Value;

        public IEnumerable<string> ServiceUuids { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public DeviceTypeEnum DeviceType { get; set; }

        /// <summary>
        /// The lazy builders read this only when their Value is first taken, so it has to be set
        /// before any client or channel is built; later changes don't reach a builder that already
        /// exists. CheckCharacteristicsAsync skips its check below version 8.
        /// </summary>
        public int ApiVersion { get; set; }

        public OnboardingDeviceType OnboardingType { get; set; }

        public DeviceOverviewShortDTO SecondaryDevice { get; set; }

        /// <summary>
        /// Builder for the regular BLE link, created lazily by the constructor; the first read of
        /// Value by any of its users builds the link.
        /// </summary>
        private Lazy<IConnectionBuilder> CommunicatorConnectionBuilder { get; set; }

        /// <summary>
        /// Null until ConnectForUpdateAsync succeeds, and set back to null by DisconnectAsync.
        /// </summary>
        private Lazy<IConnectionBuilder> UpdateConnectionBuilder { get; set; }

        /// <summary>
        /// Used only by ConnectForWifiLostAsync; both the plain and the secure client of that path
        /// are created from it.
        /// </summary>
        private Lazy<IConnectionBuilder> WifiLostBleConnectionBuilder { get; set; }

        public IDeviceConnection SecondaryDeviceDeviceConnection { get; private set; }

        public IEnumerable<string> AssociatedDevices { get; set; }

        public Client RawUpdateClient { get; private set; }

        /// <summary>
        /// Reflects the peripheral's own state, not whether any client or channel has been built.
        /// </summary>
        public bool IsConnected => Peripheral.IsConnected();

        public ConnectionType ConnectionType { get; set; }

        public bool IsConnectable { get; set; }

        public bool IsSimulated { get; set; }

        public bool IsBleUpdatePossible { get; set; }

        public bool IsBleUpdateRequired { get; set; }

        public bool IsInverseCombiOnboarding { get; set; }

        /// <summary>
        /// True when the device is a combi or has Regensense onboarding, and in addition either its
        /// type passes IsDline or its API version supports the notification API.
        /// </summary>
        public bool IsLocalmodeSupported
            => (IsCombi || OnboardingType == OnboardingDeviceType.Regensense) && (DeviceType.IsDline()
                                                                                  || DeviceVersionHelper.SupportsNotificationApi(
                                                                                          (FirmwareAppApiVersion)ApiVersion));

        /// <summary>
        /// True when the API version supports BLE update but not local mode and a BLE update is
        /// possible, or supports local mode and a BLE update is required; otherwise it falls back
        /// to IsComfortModeUpdateNeeded.
        /// </summary>
        public bool IsLocalModeUpdateNeeded
        {
            get
            {
                // Example: an API version with local mode and IsBleUpdateRequired false passes the
                // outer test (local mode supported) and the inner one (not required), so the
                // result is IsComfortModeUpdateNeeded; with IsBleUpdateRequired true the inner
                // test fails and the getter returns true.
                if (DeviceVersionHelper.SupportsBleUpdate((FirmwareAppApiVersion)ApiVersion) == false
                    || DeviceVersionHelper.SupportsLocalMode((FirmwareAppApiVersion)ApiVersion)
                    || !IsBleUpdatePossible)
                    if (DeviceVersionHelper.SupportsLocalMode((FirmwareAppApiVersion)ApiVersion) == false || !IsBleUpdateRequired)
                        return IsComfortModeUpdateNeeded;
                return true;
            }
        }

        public bool IsComfortModeUpdateNeeded
        {
            get
            {
                // Only an API version without XBase onboarding support can need the comfort
                // update, and then only for Chargeable or Comfort onboarding; every other case
                // yields false.
                var requiresComfortModeUpdate = DeviceVersionHelper.SupportsXBaseOnboarding((FirmwareAppApiVersion)ApiVersion) == false;

                if (requiresComfortModeUpdate)
                    requiresComfortModeUpdate = OnboardingType == OnboardingDeviceType.Chargeable
                                                            || OnboardingType == OnboardingDeviceType.Comfort;

                return requiresComfortModeUpdate;
            }
        }

        /// <summary>
        /// Local mode onboarding applies when the firmware supports local mode and no BLE update
        /// has to come first.
        /// </summary>
        public bool IsLocalModeOnboardingNeeded
            => DeviceVersionHelper.SupportsLocalMode((FirmwareAppApiVersion)ApiVersion) && !IsBleUpdateRequired;

        public AddOnboardingDeviceTypeInfoDto ProductionDeviceTypeInfo { get; set; }

        public bool IsCombi => DeviceTypeHelper.IsCombiDevice(OnboardingType);

        public bool IsTorredex => IsTorredexDevice();

        public bool IsChargeablePlusMode { get; set; }
        public int Rssi { get; set; }

        public DeviceConnection(IPeripheral peripheral,
                                IRuntimePlatform runtimePlatform,
                                IEncryptionKeyProvider encryptionKeyFactory,
                                ILoggerFactory loggerFactory,
                                string caChartChain,
                                string serialNumber,
                                IEnumerable<string> associatedDevices)
        {
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            Peripheral = peripheral ?? throw new ArgumentNullException(nameof(peripheral));
            EncryptionKeyFactory = encryptionKeyFactory;
            SerialNumber = serialNumber;
            AssociatedDevices = associatedDevices;

            // Serial numbers handed to both builders, primary first: serial "A" with associated
            // ["B","C"] gives ["A","B","C"]; null or empty associations leave just the primary.
            var serialNumbers = new List<string>() { serialNumber };
            if (associatedDevices != null && associatedDevices.Any())
                serialNumbers.AddRange(associatedDevices);

            // The lambdas read ApiVersion and create the BleConnection only when Value is first
            // taken, so each builder gets exactly one. They capture the constructor's peripheral,
            // so a later Peripheral assignment doesn't reach these builders.
            CommunicatorConnectionBuilder = new Lazy<IConnectionBuilder>(() => CommunicationManager.CreateBleConnection(ApiVersion, loggerFactory, new BleConnection(peripheral, runtimePlatform, this.ApiVersion, loggerFactory), caChartChain, serialNumbers));
            WifiLostBleConnectionBuilder = new Lazy<IConnectionBuilder>(() => CommunicationManager.CreateWifiLostBleConnection(ApiVersion, loggerFactory, new BleConnectionWifiLost(peripheral, runtimePlatform, this.ApiVersion, loggerFactory), caChartChain, serialNumbers));

            // The command client of the regular link, built on first use; the update path replaces
            // it with its own. The secure client stays null until the update or Wi-Fi lost path
            // opens its link, which the Wi-Fi change pages test for.
            jsonRpcClient = new Lazy<IJsonRpcChannelClient>(() => CommunicatorConnectionBuilder.Value.CreateJsonRpcChannel());
            // Its builder registers the VirtualBleFingerprint channel on the regular builder, so
            // first use of the secondary device's client also builds the regular link.
            SecondaryDeviceDeviceConnection = new VirtualDeviceConnection(this, new Lazy<IConnectionBuilder>(CreateVirtualFingerprintConnectionBuilder));

            logger = loggerFactory.CreateLogger("DeviceConnection");
            this.loggerFactory = loggerFactory;
        }

        /// <summary>
        /// Connects and checks for the update service. A missing service cancels the connection and
        /// counts as an attempt, and after success the method waits 500 ms before returning.
        /// </summary>
        public async Task ConnectForUpdateInfoAsync(CancellationToken cancelToken = default)
        {
            var tryCounter = 0;
            tryToConnect = true;

            // An exception is logged and counted at the end of the loop; a failed check is counted
            // before continue skips that increment, so each attempt counts once.
            while (tryCounter < 30 && tryToConnect) // retry connection
            {
                try
                {
                    await ConnectOnceInternalAsync(cancelToken).ConfigureAwait(false);

                    if (await CheckUpdateCharacteristicsAsync(cancelToken).ConfigureAwait(false) == false)
                    {
                        logger.LogInformation("Did not find update characteristics - retry.");
                        tryCounter++;
                        continue;
                    }

                    await Task.Delay(500, cancelToken).ConfigureAwait(false);

                    return;
                }
                catch (Exception e)
                {
                    logger.LogInformation(e, "Failed to connection to controller via BLE ");
                }

                tryCounter++;
            }

            // When DisconnectAsync cleared the flag, the method returns quietly instead of
            // throwing.
            if (tryToConnect)
                throw new NoBleConnectException("Cannot connect to controller via BLE");
        }

        /// <summary>
        /// Same loop as ConnectForUpdateInfoAsync but with the onboarding service, no delay on
        /// success, and a 1 s pause after an exception.
        /// </summary>
        public async Task ConnectForOnboardingAsync(CancellationToken cancelToken = default)
        {
            var tryCounter = 0;
            tryToConnect = true;

            while (tryCounter < 30 && tryToConnect)
            {
                try
                {
                    await ConnectOnceInternalAsync(cancelToken).ConfigureAwait(false);

                    if (await CheckOnboardingCharacteristicsAsync(cancelToken).ConfigureAwait(false) == false)
                    {
                        tryCounter++;
                        continue;
                    }

                    return;
                }
                catch (Exception e)
                {
                    logger.LogInformation(e, "Failed to connect to controller via BLE ");
                    // This delay uses the token too, so a cancelled token makes it throw out of
                    // the catch and ends the loop with an OperationCanceledException.
                    await Task.Delay(1000, cancelToken).ConfigureAwait(true);
                }

                tryCounter++;
            }

            if (tryToConnect)
                throw new NoBleConnectException("Cannot connect to controller via BLE");
        }

        /// <summary>
        /// Calls ConnectForOnboardingAsync, which runs its own up to 30 attempts, up to 30 times,
        /// pausing 1 s after each failure. A call stopped by DisconnectAsync returns normally and
        /// so ends this loop too.
        /// </summary>
        public async Task ConnectForLocalModeAsync(CancellationToken cancelToken = default)
        {
            var tryCounter = 0;
            tryToConnect = true;

            while (tryCounter < 30 && tryToConnect)
            {
                try
                {
                    await ConnectForOnboardingAsync(cancelToken).ConfigureAwait(false);
                    return;
                }
                catch (Exception e)
                {
                    logger.LogInformation(e, "Failed to connect to controller via BLE ");
                    await Task.Delay(1000, cancelToken).ConfigureAwait(true);
                }

                tryCounter++;
            }

            if (tryToConnect)
                throw new NoBleConnectException("Cannot connect to controller via BLE");
        }

        /// <summary>
        /// Checks the onboarding service with its write and notify characteristics.
        /// </summary>
        private async Task<bool> CheckOnboardingCharacteristicsAsync(CancellationToken cancelToken = default)
        {
            var check = await CheckCharacteristicsAsync("3ed1b200-c0c9-4674-91f9-c2f0afce273c",
                                                              "3ed1b210-c0c9-4674-91f9-c2f0afce273c",
                                                              "3ed1b220-c0c9-4674-91f9-c2f0afce273c",
                                                              cancelToken).ConfigureAwait(false);
            return check;
        }

        private async Task<bool> CheckUpdateCharacteristicsAsync(CancellationToken cancelToken = default)
        {
            var check = await CheckCharacteristicsAsync("3ed1bA00-c0c9-4674-91f9-c2f0afce273c",
                                                              "3ed1ba10-c0c9-4674-91f9-c2f0afce273c",
                                                              "3ed1ba20-c0c9-4674-91f9-c2f0afce273c",
                                                              cancelToken).ConfigureAwait(false);
            return check;
        }

        /// <summary>
        /// Returns true when both characteristics are found. Below API version 8 it returns true at
        /// once without touching the peripheral. A missing characteristic or any lookup error
        /// cancels the connection and waits 3 s before returning false, so the caller's next
        /// attempt starts from a fresh connect.
        /// </summary>
        private async Task<bool> CheckCharacteristicsAsync(string service,
                                                            string writeCharacteristics,
                                                            string notifyCharacteristic,
                                                            CancellationToken cancelToken = default)
        {
            if (ApiVersion < 8) return true;

            await Task.Delay(100, cancelToken).ConfigureAwait(true); // funny... but it takes a moment that the peripheral is available after a BLE connect

            try
            {
                var foundWrite = await Peripheral
                                                    .GetKnownCharacteristicAsync(service,
                                                                                 writeCharacteristics,
                                                                                 cancelToken)
                                                    .ConfigureAwait(false)
                                    != null;

                var foundNotify = await Peripheral
                                                  .GetKnownCharacteristicAsync(service,
                                                                               notifyCharacteristic,
                                                                               cancelToken)
                                                  .ConfigureAwait(false)
                                    != null;

                if (!foundWrite || !foundNotify)
                {
                    Peripheral.CancelConnection();
                    await Task.Delay(3000, cancelToken).ConfigureAwait(false);
                    return false;
                }
            }
            catch (Exception)
            {
                Peripheral.CancelConnection();
                await Task.Delay(3000, cancelToken).ConfigureAwait(false);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Connects only if the peripheral is disconnected, then replaces both clients with ones
        /// built on the Wi-Fi lost builder. After the loop it throws NoBleConnectException whether
        /// or not DisconnectAsync cleared the flag.
        /// </summary>
        public async Task ConnectForWifiLostAsync(CancellationToken cancelToken = default)
        {
            var tryCounter = 0;
            tryToConnect = true;

            while (tryCounter < 30 && tryToConnect)
            {
                try
                {
                    if (Peripheral.IsDisconnected())
                        await ConnectOnceInternalAsync(cancelToken).ConfigureAwait(true);

                    // Disposes the previous secure client only if its Value was created, so a Lazy
                    // that was never read is not forced to build a channel just to be disposed.
                    if (jsonRpcClientSecure?.IsValueCreated ?? false)
                        jsonRpcClientSecure?.Value?.Dispose();
                    // Both command clients go over this link: a second link on the same
                    // characteristics would break its TLS session.
                    jsonRpcClient = new Lazy<IJsonRpcChannelClient>(() => WifiLostBleConnectionBuilder.Value.CreateJsonRpcChannel());
                    jsonRpcClientSecure = new Lazy<IJsonRpcChannelClient>(
                                                                                         WifiLostBleConnectionBuilder.Value
                                                                                                                       .CreateJsonRpcChannelSecure(
                                                                                                                               EncryptionKeyFactory,
                                                                                                                               EncryptionDataProvider.CreateEncryptionData(SerialNumber),
                                                                                                                               false));

                    // Reading JsonRpcClientSecure builds the secure channel here, inside the try,
                    // so a failure to build it is logged and counted as a failed attempt. A
                    // PKI_OPEN command on its logic connection is only logged.
                    if (JsonRpcClientSecure.LogicConnection is LogicConnection logicConnection &&
                        logicConnection.Cmd == ProtocolCommands.PKI_OPEN)
                        logger.LogInformation("We have build up the secure BLE Connection");

                    await Task.Delay(1000, cancelToken).ConfigureAwait(true);

                    return;
                }
                catch (Exception e)
                {
                    logger.LogInformation(e, "Failed to connect to controller via BLE ");
                }

                tryCounter++;
            }

            throw new NoBleConnectException("Cannot connect to controller via BLE");
        }

        /// <summary>
        /// Built on the regular builder, so calling this builds the BLE link if it was not built
        /// yet.
        /// </summary>
        public NotificationChannel<BaseNotificationDto<NotifyEnrollmentParams>> CreateEnrollmentNotificationChannel()
            => CommunicatorConnectionBuilder
                            .Value
                            .CreateNotificationChannel<BaseNotificationDto<NotifyEnrollmentParams>>(LogicChannelType.FingerEnrollmentNotification);

        /// <summary>
        /// Returns the JSON-RPC client it builds for the update and the raw client for
        /// logicChannelForDevice. It returns (null, null) only when DisconnectAsync stopped the retries.
        /// </summary>
        public async Task<(IJsonRpcChannelClient, Client)> ConnectForUpdateAsync(LogicChannelType logicChannelForDevice, CancellationToken cancelToken = default)
        {
            int tryCounter = 0;
            tryToConnect = true;

            while (tryCounter < 30 && tryToConnect)
            {
                try
                {
                    await ConnectOnceInternalAsync(cancelToken).ConfigureAwait(true);

                    // this is necessary because the path needs more time
                    await Task.Delay(500, cancelToken).ConfigureAwait(true);

                    // The outer firmware channel and its decrypting client are set up only when no
                    // secure client has been created. The new Lazy is not read here, so after a
                    // retry IsValueCreated is still false and the next attempt registers the outer
                    // channel again.
                    if (jsonRpcClientSecure?.IsValueCreated != true)
                    {
                        var clientOuter = CommunicatorConnectionBuilder.Value.RegisterClientChannel(LogicChannelType.OuterBackUpFirmware);

                        CommunicatorConnectionBuilder.Value.ConnectToChannel(LogicChannelType.OuterBackUpFirmware);

                        // The decrypting client wraps the clientOuter of this attempt and is built
                        // only when JsonRpcClientSecure is first read.
                        jsonRpcClientSecure = new Lazy<IJsonRpcChannelClient>(() => CommunicationManager.CreateDecrypterJsonRpcChannelClient(loggerFactory, clientOuter, EncryptionKeyFactory, EncryptionDataProvider.CreateEncryptionData(SerialNumber)));

                        // Moving on to the next attempt counts as a failed attempt, so a
                        // client that never connects stops after 30 attempts.
                        if (clientOuter.IsClientConnected == false)
                        {
                            tryCounter++;
                            continue;
                        }
                    }

                    CommunicatorConnectionBuilder.Value.ConnectToChannel(logicChannelForDevice);

                    jsonRpcClient = new Lazy<IJsonRpcChannelClient>(() => CommunicatorConnectionBuilder.Value.CreateJsonRpcChannel(true));

                    // While the diagnostics channel still reports IDENT, the attempt is repeated,
                    // and counted as a failed attempt.
                    if (jsonRpcClient.Value.LogicConnection.LogicChannelType == LogicChannelType.Diagnostics)
                    {
                        var logicConnection = jsonRpcClient.Value.LogicConnection as LogicConnection;
                        if (logicConnection.Cmd == ProtocolCommands.IDENT)
                        {
                            tryCounter++;
                            continue;
                        }
                    }

                    // Registered after the checks, so the returned raw client belongs to the
                    // attempt that passed them.
                    var client = CommunicatorConnectionBuilder.Value.RegisterClientChannel(logicChannelForDevice);

                    // Prepared lazily for the update transfer; it is built only when read, for
                    // example by DisconnectAsync or CreateVirtualUpdateConnectionBuilder.
                    UpdateConnectionBuilder = new Lazy<IConnectionBuilder>(() => CommunicationManager.CreateFirmwareUpdateConnection(ApiVersion, this.loggerFactory, new BleConnectionUpdate(Peripheral, runtimePlatform, this.ApiVersion, loggerFactory)));

                    return (JsonRpcClient, client);
                }
                catch (Exception e)
                {
                    logger.LogInformation(e, "Failed to connect to controller via BLE");
                }

                tryCounter++;
            }

            if (tryToConnect)
                throw new NoBleConnectException("Cannot connect to controller via BLE");

            return (null, null);
        }

        /// <summary>
        /// Needs UpdateConnectionBuilder, which exists only after a successful
        /// ConnectForUpdateAsync and before DisconnectAsync. It wraps a client channel registered
        /// on the update builder in a virtual update builder.
        /// </summary>
        private IConnectionBuilder CreateVirtualUpdateConnectionBuilder(LogicChannelType logicChannelForDevice)
            => CommunicationManager.CreateVirtualBleUpdateConnection(loggerFactory,
                                                                     UpdateConnectionBuilder.Value.RegisterClientChannel(logicChannelForDevice));

        /// <summary>
        /// Registers the VirtualBleFingerprint client channel on the regular builder and wraps it
        /// in a virtual fingerprint builder for the secondary device.
        /// </summary>
        private IConnectionBuilder CreateVirtualFingerprintConnectionBuilder()
            => CommunicationManager.CreateVirtualBleFingerprintConnection(ApiVersion,
                                                                          loggerFactory,
                                                                          CommunicatorConnectionBuilder
                                                                                  .Value
                                                                                  .RegisterClientChannel(LogicChannelType.VirtualBleFingerprint));

        /// <summary>
        /// Returns false without trying when the regular link's stream is not a BleConnection;
        /// reading the builder's Value builds the link if needed.
        /// </summary>
        public async Task<bool> TryReconnectAfterServiceChangeAsync(string targetService, CancellationToken cancellationToken = default)
            => CommunicatorConnectionBuilder.Value.RemoteEndConnectionStream is BleConnection bleConnection
               && await bleConnection
                           .TryReconnectAfterServiceChangeAsync(targetService, cancellationToken)
                           .ConfigureAwait(true);

        /// <summary>
        /// Each attempt uses a direct connect (AutoConnect false) with low-power connection
        /// priority on Android.
        /// </summary>
        private async Task ConnectOnceInternalAsync(CancellationToken cancelToken = default)
            => await Peripheral.ConnectAsync(new ConnectionConfig { AutoConnect = false, AndroidConnectionPriority = ConnectionPriority.LowPower }, cancelToken).ConfigureAwait(true);

        /// <summary>
        /// Clearing tryToConnect first makes any running retry loop stop at its next check. Only the
        /// clients that were created are disposed.
        /// </summary>
        public Task DisconnectAsync()
        {
            tryToConnect = false;
            if (jsonRpcClient?.IsValueCreated == true)
                jsonRpcClient.Value?.Dispose();
            if (jsonRpcClientSecure?.IsValueCreated == true)
                jsonRpcClientSecure.Value?.Dispose();

            // The update builder's BLE stream is cleaned up before the peripheral connection is
            // cancelled.
            if (UpdateConnectionBuilder != null)
                if (UpdateConnectionBuilder.Value.RemoteEndConnectionStream is BleConnectionUpdate bleConnection)
                    bleConnection.CleanUp();

            Peripheral.CancelConnection();

            // Cleared so that a later DisconnectAsync or a fresh update connect does not reuse the
            // old builder.
            UpdateConnectionBuilder = null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Equality ignores peripheral and state, so sets and dictionaries hold one entry per
        /// serial number.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DeviceConnection connection && SerialNumber == connection.SerialNumber;
        }

        public override int GetHashCode()
        {
            return SerialNumber.GetHashCode();
        }

        /// <summary>
        /// When both the device and its production info have a secondary device, the secondary's
        /// variant decides; otherwise the primary's variant does.
        /// </summary>
        private bool IsTorredexDevice()
        {
            if (SecondaryDevice is not null && ProductionDeviceTypeInfo.SecondaryDevice is not null)
                return ProductionDeviceTypeInfo.SecondaryDevice.DevVar == DeviceVariant.torredexFingerprint;

            return ProductionDeviceTypeInfo.PrimaryDevice.DevVar == DeviceVariant.torredexFingerprint;
        }
    }
}
