using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Security.EndToEnd;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Tests.Device;
using FingerprintDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;
using Shiny.BluetoothLE.Radio;
using Xunit;

namespace callerio.biOnyx.Tests.Core
{
    /// <summary>
    /// The local-mode jobs on the D-line combination as the app finds it in range: onboarding
    /// records its fingerprint unit, and the device is let go again without a system key.
    /// </summary>
    public sealed class LocalModeJobTests
    {
        [Fact]
        public async Task OnboardingRecordsTheCombinationsFingerprintUnit()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            DeviceConnection connection = await ConnectAsync(radio);
            var onboarding = new DeviceOnboardingService(new WifiRepository(), new DeviceOnboardingCommandService(NullLogger<DeviceOnboardingCommandService>.Instance),
                new NoDeviceClient(), NullLogger<DeviceOnboardingService>.Instance);

            onboarding.SwapDevices(connection);
            await onboarding.GetDeviceIdsAsync(connection);

            Assert.Equal(device.SerialNumber, connection.SerialNumber);
            Assert.Equal(device.State.Options.FingerprintUnitSerialNumber, connection.SecondaryDevice.DeviceId);
            Assert.True(connection.SecondaryDevice.DeviceType.IsFingerprint());
        }

        [Fact]
        public async Task DisconnectWithoutSystemKeyLetsTheDeviceGo()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            DeviceConnection connection = await ConnectAsync(radio);
            await connection.JsonRpcClient.GetSwVersionAsync();

            await connection.DisconnectAsync();

            Assert.False(connection.IsConnected);
        }

        /// <summary>
        /// Scans for the device waiting for onboarding, reads its advertisement as the app does
        /// (with the key provider of a phone that holds no system key) and connects.
        /// </summary>
        private static async Task<DeviceConnection> ConnectAsync(BleRadio radio)
        {
            ManagedScanResult found = FingerprintDeviceLinkTests.FindDevice(radio, new ScanConfig { ServiceUuids = { "3ed1b400-c0c9-4674-91f9-c2f0afce273c" } });
            string chain = FingerprintDeviceLinkTests.AppCaChain();

            var keys = new SystemKeyProvider(new GetSystemKeyOnDeviceService(null), null, NullLogger<SystemKeyProvider>.Instance);
            var parser = new BleAdvertisementV2Parser(NullLoggerFactory.Instance, keys, new FingerprintDeviceLinkTests.AndroidPhone(), new TestConfiguration());
            var chains = new DeviceCertVerificationChainsDto();
            chains.Chains[DeviceTypeEnum.WallController] = chain;
            var connection = (DeviceConnection)parser.ParseScanResult(found, chains, BleServiceType.LocalMode, null);
            await connection.ConnectForOnboardingAsync();
            return connection;
        }

        private sealed class NoDeviceClient : IServiceClientProvider<IDeviceServiceClient>
        {
            public IDeviceServiceClient ServiceClient => null;
        }
    }
}
