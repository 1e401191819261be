/*
 * Scans for nearby Bluetooth LE devices that advertise known service UUIDs and turns each
 * advertisement into a device connection. Both public scan methods prepare in the same order: they
 * check location permission, load the per-region CA certificate chains from embedded resources,
 * bring up or check the adapter, and, for ChangeWifi only, initialize the key provider. Then
 * either a fixed-length scan runs, or a polling scan that stops early once a given serial appears.
 * Each result goes to the V1 or V2 advertisement parser according to its service UUIDs. Results at
 * or below the RSSI floor are dropped, and duplicates of one serial are settled by the scan
 * preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.BleCentral;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.Logging;
using Shiny;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;
using Xamarin.Essentials;
using IBleCentralService = callerio.biOnyx.Mobile.Core.Services.BleCentral.IBleCentralService;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// Keeps state between calls. The permission flag, the adapter flag and the certificate chains
    /// are rewritten during each public scan call, and the private scan steps read those fields
    /// rather than parameters, so the preparation must run before them.
    /// </summary>
    public class DeviceScanService : IDeviceScanService
    {
        private const string Tag = nameof(DeviceScanService);
        /// <summary>
        /// Results must be strictly stronger than this value to be kept: an Rssi of -90 is dropped
        /// and -89 is kept.
        /// </summary>
        private const int MinRssi = -90;

        private readonly IBleCentralService bleCentralService;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        private readonly ILoggerFactory loggerFactory;
        private readonly Plugin.Geolocator.Abstractions.IGeolocator geolocator;
        private readonly ILogger<DeviceScanService> logger;
        private readonly DataAccessConfiguration dataAccessConfiguration;
        private readonly TestConfiguration testConfiguration;
        /// <summary>
        /// Written at the start of each public scan call and read by ValidateBleSearchRequirements,
        /// which throws while it is false.
        /// </summary>
        private bool isLocationPermissionPermitted;
        /// <summary>
        /// Null until GetCaCertificateChain runs, and passed into every parser call, so both scan
        /// methods load it before scanning.
        /// </summary>
        private DeviceCertVerificationChainsDto caCertifcates;

        /// <summary>
        /// InitializeBleAdapterAsync writes this only when access is Available, when it switches
        /// the adapter, or when it fails. If the adapter state can't be controlled, the value from
        /// an earlier call or from an outside setter stays.
        /// </summary>
        public bool IsBleAdapterOn { get; set; }

        public DeviceScanService(IBleCentralService bleCentralService,
            IRuntimePlatform runtimePlatform,
            IEncryptionKeyProvider encryptionKeyFactory,
            ILoggerFactory loggerFactory,
            Plugin.Geolocator.Abstractions.IGeolocator geolocator,
            DataAccessConfiguration dataAccessConfiguration,
            TestConfiguration testConfiguration,
            ILogger<DeviceScanService> logger)
        {
            this.bleCentralService = bleCentralService ?? throw new ArgumentNullException(nameof(bleCentralService));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.encryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.geolocator = geolocator ?? throw new ArgumentNullException(nameof(geolocator));
            this.dataAccessConfiguration = dataAccessConfiguration ?? throw new ArgumentNullException(nameof(dataAccessConfiguration));
            this.testConfiguration = testConfiguration ?? throw new ArgumentNullException(nameof(testConfiguration));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            caCertifcates = null;
        }

        /// <summary>
        /// The preparation steps must come before GetDevicesAsync, because validation there reads
        /// the fields they set. Null entries are filtered and the result is materialized as a list.
        /// </summary>
        public async Task<IEnumerable<IDeviceConnection>> ScanDevicesAsync(Dictionary<string, IEnumerable<string>> associatedDevices = null,
            BleServiceType bleServiceType = BleServiceType.Onboarding, ScanPreference scanPreference = ScanPreference.Rssi, CancellationToken cancellationToken = default)
        {
            // On iOS this is true without any check. On Android it needs both the permission and
            // enabled location services.
            isLocationPermissionPermitted = await AskLocationPermissionForAndroidAsync();

            // Only the side effect is used: the call replaces the chains field that every parser
            // receives.
            GetCaCertificateChain();

            await InitializeBleAdapterAsync();

            if (bleServiceType == BleServiceType.ChangeWifi)
            {
                // Only ChangeWifi scans initialize the key provider here, before any advertisement
                // is parsed. Other service types use the provider in whatever state it already
                // has.
                await encryptionKeyFactory.InitKeyProviderAsync();
            }

            return (await GetDevicesAsync(associatedDevices, bleServiceType, scanPreference, cancellationToken)).Where(d => d != null).ToList();
        }

        /// <summary>
        /// Has the same preparation as ScanDevicesAsync but defaults to LocalMode. Because the
        /// final selection filters by serial and keeps one entry per serial, the returned list
        /// holds zero or one connection.
        /// </summary>
        public async Task<IEnumerable<IDeviceConnection>> ScanForOneDeviceAsync(string serialNumber, Dictionary<string, IEnumerable<string>> associatedDevices = null,
            BleServiceType bleServiceType = BleServiceType.LocalMode, ScanPreference scanPreference = ScanPreference.Rssi, CancellationToken cancellationToken = default)
        {
            isLocationPermissionPermitted = await AskLocationPermissionForAndroidAsync();
            GetCaCertificateChain();

            await InitializeBleAdapterAsync();

            if (bleServiceType == BleServiceType.ChangeWifi)
            {
                await encryptionKeyFactory.InitKeyProviderAsync();
            }

            return (await GetOneDeviceAsync(serialNumber, associatedDevices, bleServiceType, scanPreference, cancellationToken)).Where(d => d != null).ToList();
        }

        /// <summary>
        /// Has three outcomes. Available access sets the flag to true. Otherwise, if the adapter
        /// can be controlled, the flag is set from the attempt to switch it on. Any exception sets
        /// it to false.
        /// </summary>
        private async Task InitializeBleAdapterAsync()
        {
            try
            {
                AccessState result = await bleCentralService.RequestAccess();

                if (result.Equals(AccessState.Available))
                {
                    IsBleAdapterOn = true;
                    return;
                }

                if (bleCentralService.CanControlAdapterState != false)
                {
                    IsBleAdapterOn = await bleCentralService.TrySetAdapterState(true);
                    // Waits 500 ms after the state change before control returns to the scan,
                    // resuming on the captured context.
                    await Task.Delay(500).ConfigureAwait(true);
                }
            }
            catch (Exception)
            {
                // Any failure while requesting access or switching counts as adapter off, so the
                // later validation throws unless the device is virtual.
                IsBleAdapterOn = false;
            }
        }

        /// <summary>
        /// Runs a single fixed-length scan, then parses everything collected. If cancellation fires
        /// during the wait, a TaskCanceledException leaves the method, and the finally block still
        /// disposes the scanner.
        /// </summary>
        private async Task<IEnumerable<IDeviceConnection>> GetDevicesAsync(Dictionary<string, IEnumerable<string>> associatedDevices,
            BleServiceType bleServiceType = BleServiceType.Onboarding, ScanPreference scanPreference = ScanPreference.Rssi, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ValidateBleSearchRequirements();

            // The scanner is created outside the try, so the finally block only sees a scanner
            // that was actually returned.
            IManagedScan scanner = bleCentralService.Scan();
            try
            {
                ScanConfig scanConfig = new ScanConfig
                {
                    ServiceUuids = GetBleServiceUuids(bleServiceType)
                };

                Task task = scanner.Start(scanConfig);
                await Task.Delay(CommunicationConstants.BleScanTimeoutInMs, cancellationToken).ConfigureAwait(false);
                scanner.Stop();
                // The start task is awaited only after Stop, so any exception it carries surfaces
                // after the scan window rather than before it.
                await task.ConfigureAwait(false);
                // Peripherals holds every result gathered during the window, and they are all
                // parsed here in one pass.
                List<IDeviceConnection> connectionList = GetDeviceConnections(associatedDevices, scanner.Peripherals, bleServiceType, scanPreference);
                return connectionList;
            }
            finally
            {
                scanner?.Dispose();
            }
        }

        /// <summary>
        /// Polls instead of waiting a fixed time. After a 1 s settle wait, it checks the collected
        /// peripherals every 100 ms and stops as soon as one parses to the wanted serial. The final
        /// list is then rebuilt from all peripherals with the RSSI floor and the preference, so a
        /// device matched while polling can still be dropped if its Rssi is -90 or weaker.
        /// </summary>
        private async Task<IEnumerable<IDeviceConnection>> GetOneDeviceAsync(string serialNumber, Dictionary<string, IEnumerable<string>> associatedDevices,
            BleServiceType bleServiceType = BleServiceType.LocalMode, ScanPreference scanPreference = ScanPreference.Rssi, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ValidateBleSearchRequirements();

            ScanConfig scanConfig = new ScanConfig
            {
                ServiceUuids = GetBleServiceUuids(bleServiceType)
            };

            IManagedScan scanner = bleCentralService.Scan();

            try
            {
                scanner.Start(scanConfig);

                await Task.Delay(1000, cancellationToken).ConfigureAwait(false);

                bool continueScanning = true;
                int duration = 0;

                // The counter grows by 100 on each pass, so without a match the loop ends after
                // 100 passes at 10000 ms. The worst case is therefore about 11 s of waiting plus
                // parsing time.
                while (continueScanning && duration < 10000)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(100, cancellationToken).ConfigureAwait(false);

                    duration += 100;

                    try
                    {
                        // Peripherals may be null before any result has arrived; that pass is
                        // skipped and polling goes on.
                        if (scanner.Peripherals != null)
                        {
                            for (int index = 0; index < scanner.Peripherals.Count; index++)
                            {
                                ManagedScanResult peripheral = scanner.Peripherals[index];
                                try
                                {
                                    // The match test here ignores Rssi; only the final selection
                                    // applies MinRssi.
                                    IDeviceConnection newConnection = GetDeviceConnection(peripheral, bleServiceType, associatedDevices);
                                    if (newConnection != null && serialNumber == newConnection.SerialNumber)
                                    {
                                        logger.LogInformation("DeviceScanService.GetDevicesAsync: Serialnumber found: " + serialNumber);
                                        continueScanning = false;
                                        // The break leaves only the inner for loop. Clearing
                                        // continueScanning is what ends the while loop.
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A result that fails to parse is logged and skipped, and the
                                    // remaining peripherals in this pass are still checked.
                                    logger.LogError(e, "DeviceScanService.GetDeviceConnection: invalid scan result.");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors from reading the collection itself are logged, and the next
                        // polling pass still runs.
                        logger.LogError(e, "DeviceScanService.GetDeviceConnection: iteration error");
                    }

                }

                // Peripherals stays readable after Stop; the scanner is disposed only in the
                // finally block.
                scanner.Stop();

                return GetOneDeviceConnection(serialNumber, associatedDevices, scanner.Peripherals, bleServiceType, scanPreference);
            }
            finally
            {
                scanner?.Dispose();
            }
        }

        /// <summary>
        /// Builds a list with at most one entry per serial. Example with Rssi preference: results
        /// with the same serial at -70 and then -60 are seen. The first is added, and the second
        /// replaces it because -60 is stronger. A third at -95 is dropped by the floor.
        /// </summary>
        private List<IDeviceConnection> GetDeviceConnections(Dictionary<string, IEnumerable<string>> associatedDevices,
            IEnumerable<ManagedScanResult> peripherals, BleServiceType bleServiceType, ScanPreference scanPreference)
        {
            List<IDeviceConnection> connectionList = new List<IDeviceConnection>();

            foreach (ManagedScanResult peripheral in peripherals)
            {
                try
                {
                    IDeviceConnection newConnection = GetDeviceConnection(peripheral, bleServiceType, associatedDevices);
                    if (newConnection != null && newConnection.Rssi > MinRssi)
                    {
                        // A new entry is added only when this finds no match, which keeps serials
                        // unique in the list.
                        IDeviceConnection oldConnection = connectionList.Find(c => c.SerialNumber == newConnection.SerialNumber);
                        if (oldConnection != null)
                        {
                            SelectCorrectDeviceConnection(scanPreference, connectionList, newConnection, oldConnection);
                        }
                        else
                        {
                            connectionList.Add(newConnection);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A parse exception skips only this result; the other peripherals are still
                    // converted.
                    logger.LogError(e, "DeviceScanService.GetDeviceConnection: invalid scan result.");
                }
            }

            return connectionList;
        }

        /// <summary>
        /// A replacement removes the old entry and appends the new one at the end, so list order
        /// follows the latest replacement, not the first sighting. When no preference clause
        /// matches, the old entry stays.
        /// </summary>
        private static void SelectCorrectDeviceConnection(ScanPreference scanPreference, List<IDeviceConnection> connectionList,
            IDeviceConnection newConnection, IDeviceConnection oldConnection)
        {
            // This runs only for a serial that is already in the list. Under Rssi the new entry
            // must be strictly stronger, so on a tie the first one seen stays. Under Fingerprint
            // any new entry replaces an old DoorController. Under Controller any new entry
            // replaces an old Fingerscanner or ReaderController. The new entry's type is never
            // checked. Under ConnectedFirst a connected new entry replaces an unconnected old one.
            bool isCorrectConnection = ((scanPreference == ScanPreference.Rssi && oldConnection.Rssi < newConnection.Rssi)
                        || (scanPreference == ScanPreference.Fingerprint && oldConnection.DeviceType == DeviceTypeEnum.DoorController)
                        || (scanPreference == ScanPreference.Controller && (oldConnection.DeviceType == DeviceTypeEnum.Fingerscanner || oldConnection.DeviceType == DeviceTypeEnum.ReaderController))
                        || (scanPreference == ScanPreference.ConnectedFirst && newConnection.IsConnected && !oldConnection.IsConnected));

            if (isCorrectConnection)
            {
                // Remove and Add together keep exactly one entry for this serial.
                connectionList.Remove(oldConnection);
                connectionList.Add(newConnection);
            }
        }

        /// <summary>
        /// Does the same as GetDeviceConnections but only admits the requested serial. The result
        /// is empty when the serial was not seen, or when every sighting had Rssi -90 or weaker.
        /// </summary>
        private List<IDeviceConnection> GetOneDeviceConnection(string serialNumber, Dictionary<string, IEnumerable<string>> associatedDevices,
            IEnumerable<ManagedScanResult> peripherals, BleServiceType bleServiceType, ScanPreference scanPreference = ScanPreference.Rssi)
        {
            List<IDeviceConnection> connectionList = new List<IDeviceConnection>();

            foreach (ManagedScanResult peripheral in peripherals)
            {
                try
                {
                    IDeviceConnection newConnection = GetDeviceConnection(peripheral, bleServiceType, associatedDevices);
                    if (newConnection != null && newConnection.SerialNumber == serialNumber && newConnection.Rssi > MinRssi)
                    {
                        IDeviceConnection oldConnection = connectionList.Find(c => c.SerialNumber == newConnection.SerialNumber);
                        if (oldConnection != null)
                        {
                            SelectCorrectDeviceConnection(scanPreference, connectionList, newConnection, oldConnection);
                        }
                        else
                        {
                            connectionList.Add(newConnection);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "DeviceScanService.GetDeviceConnection: invalid scan result.");
                }
            }

            return connectionList;
        }


        /// <summary>
        /// Picks a parser from the advertised service UUIDs. If a result lists UUIDs from both
        /// groups, the first group wins because it is tested first. Unknown UUIDs are logged and
        /// give null, which all callers skip. A new parser instance is created for each scan
        /// result.
        /// </summary>
        private IDeviceConnection GetDeviceConnection(ManagedScanResult scanResult, BleServiceType bleServiceType,
            Dictionary<string, IEnumerable<string>> associatedDevices = null)
        {
            BaseBleAdvertisementParser bleAdvertisementParser;
            // Guid.ToString() gives the lowercase, hyphenated form, and Contains on these strings
            // is an exact, case-sensitive match, so routing depends on ServiceUuids holding that
            // same text form.
            if (scanResult.ServiceUuids.Contains(new Guid("3ed1b000-c0c9-4674-91f9-c2f0afce273c").ToString())
                || scanResult.ServiceUuids.Contains(new Guid("3ed1b100-c0c9-4674-91f9-c2f0afce273c").ToString())) // old data
            {
                logger.LogInformation("DeviceScanService.GetDeviceConnection: Use:BleAdvertisementV1Parser [old data]");
                bleAdvertisementParser = new BleAdvertisementV1Parser(loggerFactory, encryptionKeyFactory, runtimePlatform);
            }
            else if (scanResult.ServiceUuids.Contains(new Guid("3ed1b400-c0c9-4674-91f9-c2f0afce273c").ToString())
                || scanResult.ServiceUuids.Contains(new Guid("3ed1b500-c0c9-4674-91f9-c2f0afce273c").ToString())
                || scanResult.ServiceUuids.Contains(new Guid("3ed1b900-c0c9-4674-91f9-c2f0afce273c").ToString())
                || scanResult.ServiceUuids.Contains(new Guid("3ed1bb00-c0c9-4674-91f9-c2f0afce273c").ToString())) // new data
            {
                logger.LogInformation("DeviceScanService.GetDeviceConnection: Use:BleAdvertisementV2Parser");
                // Only the V2 parser receives the test configuration.
                bleAdvertisementParser = new BleAdvertisementV2Parser(loggerFactory, encryptionKeyFactory, runtimePlatform, testConfiguration);
            }
            else
            {
                logger.LogCritical("DeviceScanService.GetDeviceConnection: invalid data [unknown ServiceUuids].");
                // Logs the full advertisement dump so that an unrouted result can still be
                // inspected.
                logger.LogCritical("DeviceScanService.GetDeviceConnection: ManagedScanResult: " + scanResult.GetAsString());
                return null;
            }

            return bleAdvertisementParser.ParseScanResult(scanResult, caCertifcates, bleServiceType, associatedDevices);
        }

        /// <summary>
        /// Runs before any scanner is created, so a failing check throws InvalidOperationException
        /// without starting a scan. The adapter check is skipped on virtual devices; the location
        /// check is not.
        /// </summary>
        private void ValidateBleSearchRequirements()
        {
            if (IsBleAdapterOn == false && DeviceInfo.DeviceType != DeviceType.Virtual)
            {
                throw new InvalidOperationException("Bluetooth must be enabled in order to search devices!");
            }

            if (isLocationPermissionPermitted != true)
            {
                throw new InvalidOperationException("Location permission must be permitted in order to search devices!");
            }
        }

        /// <summary>
        /// Despite its name, this also returns the combined result for non-Android platforms. iOS
        /// returns true at once. Other platforms check the status, request it only when it is not
        /// granted, and treat an exception as denied. Example: permission granted but Android
        /// location services off gives true AND false, which is false, so validation later throws.
        /// </summary>
        private async Task<bool> AskLocationPermissionForAndroidAsync()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
                return true;

            bool isGranted;
            try
            {
                PermissionStatus status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>().ConfigureAwait(true);

                if (!status.Equals(PermissionStatus.Granted))
                {
                    status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>().ConfigureAwait(true);
                }

                isGranted = status == PermissionStatus.Granted;
            }
            catch (Exception e)
            {
                isGranted = false;
                logger.LogWarning("Location permission not granted!", e);
            }

            return isGranted && IsLocationEnabled();
        }

        /// <summary>
        /// Only Android consults the geolocator; every other platform counts as enabled.
        /// </summary>
        private bool IsLocationEnabled()
        {
            if (DeviceInfo.Platform != DevicePlatform.Android)
                return true;

            return geolocator.IsGeolocationEnabled;
        }

        /// <summary>
        /// Reads a whole PEM text from an embedded resource whose name ends with
        /// "{region}.{deviceType}-chain-cert.pem". The enum value formats as its member name, so
        /// DoorController yields "...DoorController-chain-cert.pem".
        /// </summary>
        private string GetCertificate(DeviceTypeEnum deviceType, string region)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string path = $"callerio.biOnyx.Mobile.Core.Resources.Certificates.{region}.{deviceType}-chain-cert.pem";

            using (System.IO.Stream stream = assembly.GetManifestResourceStream(path))
            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Builds a fresh set of chains on each call, replacing the stored field, and returns that
        /// same object. The five device types listed here are loaded for the current region, one
        /// resource read each.
        /// </summary>
        public DeviceCertVerificationChainsDto GetCaCertificateChain()
        {
            caCertifcates = new DeviceCertVerificationChainsDto();

            string region = dataAccessConfiguration.GetRegion();

            caCertifcates.Chains.Add(DeviceTypeEnum.LockController, GetCertificate(DeviceTypeEnum.LockController, region));
            caCertifcates.Chains.Add(DeviceTypeEnum.DoorController, GetCertificate(DeviceTypeEnum.DoorController, region));
            caCertifcates.Chains.Add(DeviceTypeEnum.ReaderController, GetCertificate(DeviceTypeEnum.ReaderController, region));
            caCertifcates.Chains.Add(DeviceTypeEnum.Fingerscanner, GetCertificate(DeviceTypeEnum.Fingerscanner, region));
            caCertifcates.Chains.Add(DeviceTypeEnum.WallController, GetCertificate(DeviceTypeEnum.WallController, region));

            return caCertifcates;
        }

        /// <summary>
        /// Supplies the scan filter for each service type. ChangeLmDevice combines the Onboarding
        /// UUIDs with the LocalMode UUID. Every UUID returned here also appears in
        /// GetDeviceConnection's routing. If one is added here without also adding it to that
        /// routing, its results are logged as unknown and dropped. Unlisted types get an empty
        /// list.
        /// </summary>
        private List<string> GetBleServiceUuids(BleServiceType bleServiceType)
        {
            switch (bleServiceType)
            {
                case BleServiceType.Onboarding:
                    // old CALLERIO ONBOARDING UUIDs (deprecated, for backwards compatibility)
                    // new CALLERIO ONBOARDING UUIDs
                    return new List<string>
                    {
                        new Guid("3ed1b000-c0c9-4674-91f9-c2f0afce273c").ToString(),
                        new Guid("3ed1b100-c0c9-4674-91f9-c2f0afce273c").ToString(),
                        new Guid("3ed1b400-c0c9-4674-91f9-c2f0afce273c").ToString(),
                        new Guid("3ed1b500-c0c9-4674-91f9-c2f0afce273c").ToString()
                    };
                case BleServiceType.ChangeWifi:
                    //LAN mode Connections can only be changed if there is an order from Zutrittsmanager
                    return new List<string>
                    {
                        new Guid("3ed1b900-c0c9-4674-91f9-c2f0afce273c").ToString()
                    };
                case BleServiceType.LocalMode:
                    return new List<string>
                    {
                        new Guid("3ed1bb00-c0c9-4674-91f9-c2f0afce273c").ToString()
                    };
                case BleServiceType.ChangeLmDevice:
                    return new List<string>
                    {
                        new Guid("3ed1b000-c0c9-4674-91f9-c2f0afce273c").ToString(),
                        new Guid("3ed1b100-c0c9-4674-91f9-c2f0afce273c").ToString(),
                        new Guid("3ed1b400-c0c9-4674-91f9-c2f0afce273c").ToString(),
                        new Guid("3ed1b500-c0c9-4674-91f9-c2f0afce273c").ToString(),
                        new Guid("3ed1bb00-c0c9-4674-91f9-c2f0afce273c").ToString()
                    };
                default:
                    return new List<string>();
            }
        }
    }

    /// <summary>
    /// Formats scan results as multi-line text for diagnostic logging.
    /// </summary>
    internal static class ManagedScanResultExtensions
    {
        /// <summary>
        /// A null result gives an empty string. An exception while formatting gives a fixed
        /// fallback text instead of propagating into the logging call.
        /// </summary>
        public static string GetAsString(this ManagedScanResult r)
        {
            if (r == null)
            {
                return string.Empty;
            }

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("ManagedScanResult:");
                stringBuilder.AppendLine($" IsConnectable: {r.IsConnectable}");
                stringBuilder.AppendLine($" IsConnected: {r.IsConnected}");
                stringBuilder.AppendLine($" LastSeen: {r.LastSeen}");
                stringBuilder.AppendLine($" LocalName: {r.LocalName}");
                stringBuilder.AppendLine($" Name: {r.Name}");
                stringBuilder.AppendLine($" Rssi: {r.Rssi}");
                stringBuilder.AppendLine($" TxPower: {r.TxPower}");
                stringBuilder.AppendLine($" Uuid: {r.Uuid}");
                // Prints an empty value when there is no manufacturer data.
                stringBuilder.AppendLine($" CompanyId: {r.ManufacturerData?.CompanyId}");
                if (r.ManufacturerData is not null)
                    stringBuilder.AppendLine($" ManufacturerData: Length:{r.ManufacturerData?.Data.Length} Data:{BitConverter.ToString(r.ManufacturerData?.Data)}");

                stringBuilder.AppendLine($" ServiceUuids: {CommonHelpers.ToString(r.ServiceUuids)}");

                // Null and empty service data produce the same line.
                if (r.ServiceData is null || r.ServiceData.Length == 0)
                {
                    stringBuilder.AppendLine($" ServiceData: null or empty");
                }
                else
                {
                    stringBuilder.AppendLine($" ServiceData: Count:{r.ServiceData.Length}");
                    int i = 0;
                    foreach (AdvertisementServiceData serviceData in r.ServiceData)
                    {
                        // Each entry is labelled with its zero-based position in ServiceData.
                        stringBuilder.AppendLine($"  [{i} Uuid:{serviceData.Uuid} DataLen:{serviceData.Data.Length} Data:{BitConverter.ToString(serviceData.Data)}]");
                        i++;
                    }
                }

                return stringBuilder.ToString();
            }
            catch
            {
                return "Result cannot be parsed";
            }
        }
    }

    /// <summary>
    /// Holds a device type, serial, API version and ethernet flag; the readonly fields are set once
    /// in the constructor and cannot change afterwards.
    /// </summary>
    public class OnboardingDeviceInfo
    {
        public readonly OnboardingDeviceType Type;
        public readonly string Serial;
        public readonly int ApiVersion;
        public readonly bool EthernetOnboardingCapable;

        /// <summary>
        /// Leaving out the ethernet argument records the device as not ethernet-onboarding capable.
        /// </summary>
        public OnboardingDeviceInfo(OnboardingDeviceType type, string serial, int apiVersion, bool ethernetOnboardingCapable = false)
        {
            Type = type;
            Serial = serial;
            ApiVersion = apiVersion;
            EthernetOnboardingCapable = ethernetOnboardingCapable;
        }
    }
}
