/*
 * Connects the app's Bluetooth LE link to the device plugged into an in-memory radio, and provides
 * the helpers the firmware update tests build on. FindDevice runs a managed scan that must see
 * exactly one peripheral. AppCaChain reads the certificate chain embedded in the app assembly.
 * AndroidPhone answers the platform questions the link asks with fixed values and makes every
 * action a no-op. The test reads the API version and serial number from the advertisement, then
 * opens the serial link service and a JSON-RPC channel checked against that chain and serial.
 * Through that channel it sets Wi-Fi settings and reads them back.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetWifiSettings;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared.Models.Encryption;
using FingerprintDevice;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;
using Shiny.BluetoothLE.Radio;
using Xamarin.Essentials;
using Xunit;

namespace callerio.biOnyx.Tests.Device
{
    public class FingerprintDeviceLinkTests
    {
        /// <summary>
        /// The phone the app runs on, as the BLE link asks for it.
        /// </summary>
        internal sealed class AndroidPhone : IRuntimePlatform
        {
            public string Idiom => "Phone";

            public string Platform => "Android";

            public bool KeepScreenOn { get; set; }

            public string Manufacturer => "Test";

            /// <summary>
            /// A fixed version 13.0, so the link always sees the same platform release.
            /// </summary>
            public Version Version => new Version(13, 0);

            public Task OpenUriAsync(string uri) => Task.CompletedTask;

            public Task OpenUriAsync(Uri uri) => Task.CompletedTask;

            public void Vibrate(VibrationType vibrationType = VibrationType.normal)
            {
            }

            public void CancelVibration()
            {
            }

            /// <summary>
            /// Always reports no internet, so nothing on the link can depend on an online check.
            /// </summary>
            public bool IsConnectedToInternet() => false;

            public void HapticFeedbackOrVibrate(HapticFeedbackType hapticFeedbackType = HapticFeedbackType.Click, bool alwaysVibrateOnAndroid = true,
                VibrationType vibrationType = VibrationType.normal)
            {
            }
        }

        /// <summary>
        /// The one device the app finds on the radio.
        /// </summary>
        internal static ManagedScanResult FindDevice(BleRadio radio, ScanConfig config = null)
        {
            using IManagedScan scan = new BleManager(radio).CreateManagedScanner();
            // The scan's return value is discarded; only the peripherals it collects are used.
            _ = scan.Start(config ?? new ScanConfig());
            // Single throws unless exactly one peripheral has been found by this point, so a
            // second device on the radio fails every caller.
            ManagedScanResult found = scan.Peripherals.Single();
            // The scan is stopped before returning, and the using declaration then disposes it.
            scan.Stop();
            return found;
        }

        /// <summary>
        /// The chain the app embeds for fingerprint scanners, which the device's certificate is checked against.
        /// </summary>
        internal static string AppCaChain()
        {
            using Stream stream = typeof(BleConnection).Assembly.GetManifestResourceStream("callerio.biOnyx.Mobile.Core.Resources.Certificates.prod.Fingerscanner-chain-cert.pem");
            // GetManifestResourceStream returns null for an unknown resource name, and the
            // StreamReader constructor then throws ArgumentNullException.
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// The app's connection to the one device on the radio, checked against the app's chain, for API version 11.
        /// </summary>
        internal static DeviceConnection ConnectionTo(BleRadio radio, FingerprintDeviceStandIn device, IEncryptionKeyProvider keys = null)
            => new DeviceConnection(FindDevice(radio).Peripheral, new AndroidPhone(), keys, NullLoggerFactory.Instance, AppCaChain(), device.SerialNumber, null) { ApiVersion = 11 };

        [Fact]
        public async Task WifiSettingsSetOverBleAreReadBackFromTheDevice()
        {
            ILoggerFactory loggerFactory = NullLoggerFactory.Instance;
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);

            // The app finds the device waiting for onboarding.
            ManagedScanResult found = FindDevice(radio, new ScanConfig { ServiceUuids = { "3ed1b400-c0c9-4674-91f9-c2f0afce273c" } });
            // The API version is the big-endian 16-bit value at offset 2; bytes 0x00 0x0B there
            // would give 11.
            int apiVersion = BinaryPrimitives.ReadInt16BigEndian(found.ManufacturerData.Data.AsSpan(2));
            // The serial number is 8 ASCII bytes from offset 18 followed by the advertised local
            // name; GetString throws if the data is shorter than 26 bytes.
            string serialNumber = System.Text.Encoding.ASCII.GetString(found.ManufacturerData.Data, 18, 8) + found.LocalName;

            // The device's certificate is checked against the chain the app embeds for fingerprint scanners.
            string caChain = AppCaChain();

            // The link picks up the device's serial link characteristics once the connected
            // peripheral shows the service.
            var link = new BleConnection(found.Peripheral, new AndroidPhone(), apiVersion, loggerFactory);
            // The peripheral is connected before the link looks for the serial link service on it.
            await found.Peripheral.ConnectAsync();
            // True only once the service is found; the builder below depends on its
            // characteristics.
            Assert.True(await link.TryReconnectAfterServiceChangeAsync(FingerprintDeviceStandIn.SerialLinkServiceUuid));
            // Receives the embedded chain and an array holding only the serial number read from
            // the advertisement.
            IConnectionBuilder builder = CommunicationManager.CreateBleConnection(apiVersion, loggerFactory, link, caChain, new[] { serialNumber });
            using var client = builder.CreateJsonRpcChannel();

            var info = await client.GetDeviceInfoAsync();
            bool set = await client.SetWifiSettingsAsync(new SetWifiSettingsArgs { Ssid = "callerio-office", Password = "secret-1234", EncStandard = 3 });
            var connection = await client.GetConnectionInfoAsync();
            // Read separately from the connection info, so both views of the Wi-Fi state are
            // checked.
            var wifi = await client.GetWifiConnectionInfoAsync();

            // Checks that the serial pieced together from the advertisement matches the device's
            // own serial.
            Assert.Equal(device.SerialNumber, serialNumber);
            Assert.Equal(10, info.ProdDevLine);
            Assert.True(set);
            Assert.Equal("callerio-office", connection.Wlan.Ssid);
            // The WLAN reports state_up right after the settings are set.
            Assert.Equal(ConnectionStateInfo.state_up, connection.Wlan.ConnectionState);
            Assert.Equal("callerio-office", wifi.Ssid);
        }
    }
}
