using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using callerio.biOnyx.Tests.Device;
using FingerprintDevice;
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
    }
}
