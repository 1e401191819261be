using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using callerio.biOnyx.Tests.Core;
using callerio.biOnyx.Tests.Device;
using FingerprintDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Radio;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    public class WifiChangeJobTests
    {
        /// <summary>
        /// A Wi-Fi change over Bluetooth opens the Wi-Fi lost link for the device it found, as the
        /// Wi-Fi scan page does, and reads the device's version over that link, as the change page does.
        /// </summary>
        [Fact]
        public async Task WifiChangeOverBluetoothReadsTheDeviceOverTheWifiLostLink()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device, new SimpleAesKeyProvider(new byte[32]));
            if (connection.JsonRpcClientSecure == null)
            {
                await connection.ConnectForWifiLostAsync();
            }

            string version = await connection.JsonRpcClient.GetSwVersionAsync().WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal("3.11.0.0", version);
        }

        /// <summary>
        /// A Wi-Fi change over Bluetooth that brings the device back to the cloud keeps the network
        /// as the known one, as the change page polls its state.
        /// </summary>
        [Fact]
        public async Task WifiChangeOverBluetoothThatReachesTheCloudKeepsTheNetworkAsKnown()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            lock (device.State.Gate)
            {
                device.State.IsOnboarded = true;
                device.State.SystemKeyDocument = JToken.FromObject(new SysKey { Keys = { new SysKeyDetail(1, Convert.ToBase64String(new byte[32]), "2100-01-01T00:00:00.000") } });
            }

            var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device, new SimpleAesKeyProvider(new byte[32]));
            await connection.ConnectForWifiLostAsync();
            var known = new WifiRepository();
            var onboarding = new DeviceOnboardingService(known, new DeviceOnboardingCommandService(NullLogger<DeviceOnboardingCommandService>.Instance),
                new LocalModeJobTests.Provided<IDeviceServiceClient>(null), NullLogger<DeviceOnboardingService>.Instance);
            var wifi = new WifiSettings { Ssid = "callerio-office", Password = "secret-1234" };

            Assert.Equal(WifiState.InProgress, await onboarding.StartConnectDeviceAsync(connection, wifi, true, true, device.SerialNumber));
            Assert.Equal(WifiState.Connected, await onboarding.GetConnectionstateAsync(connection, wifi, true, true, device.SerialNumber));
            Assert.True(await known.CheckKnownWifiAsync("callerio-office"));
        }
    }
}
