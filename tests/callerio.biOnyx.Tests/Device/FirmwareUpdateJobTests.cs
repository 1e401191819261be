using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Shared.Models.Device;
using CloudApi;
using FingerprintDevice;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;
using Shiny.BluetoothLE.Radio;
using Xunit;

namespace callerio.biOnyx.Tests.Device
{
    public class FirmwareUpdateJobTests
    {
        /// <summary>
        /// The app reads the device's firmware over Bluetooth, finds a newer one in the cloud's
        /// rollout, sends it to the device and authorizes it; the device then runs and reports it.
        /// </summary>
        [Fact]
        public async Task FirmwareFromTheRolloutIsSentToTheDeviceWhichThenReportsItsVersion()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            await using WebApplication cloud = CloudApiServer.Create($"http://127.0.0.1:{port}/api/");
            await cloud.StartAsync();

            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            ManagedScanResult found = FingerprintDeviceLinkTests.FindDevice(radio);
            string caChain = FingerprintDeviceLinkTests.AppCaChain();

            var connection = new DeviceConnection(found.Peripheral, new FingerprintDeviceLinkTests.AndroidPhone(), null, NullLoggerFactory.Instance, caChain, device.SerialNumber, null) { ApiVersion = 11 };
            var updates = new FirmwareUpdateFromMobileDeviceService(
                new DataAccessConfiguration { AccountManagementUri = new Uri($"http://127.0.0.1:{port}/") },
                new FirmwareImageCache(NullLogger<FirmwareImageCache>.Instance), new EventAggregator(), NullLoggerFactory.Instance);

            var information = await updates.ReadBleFirmwareUpdateServiceAsync(connection);
            var available = await updates.CheckFirmwareUpdateAvailabilityAsync(information, FirmwareUpdateType.BleUpdate);
            var part = information.BleFirmwareUpdateProperties.Single(p => p.UnitType == DeviceUnitType.Controller);
            using Stream image = await updates.GetFirmwareImageAsync(part.UnitType, information.GetAcquisitionDeviceDeviceType(),
                information.GetControllerDeviceType(), available.ControllerFirmware.FirmwareImageUri);
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            var transferred = await updates.TransferFirmwareUpdateAsync(part, information.GetDeviceLine(), part.UnitType, connection, image, timeout.Token);
            var authorized = await updates.AuthorizeOrRestartFirmwareUpdateAsync(part.Position);
            await Task.Delay(1000);
            var after = await updates.ReadBleFirmwareUpdateServiceAsync(connection);

            Assert.Equal("3.11.0.0", information.GetControllerVersion());
            Assert.Equal("3.12.0", available.ControllerFirmware.Version);
            Assert.Equal(UpdateState.WaitingAuthorize, transferred);
            Assert.Equal(UpdateState.AskRestart, authorized);
            Assert.Equal("3.12.0", after.GetControllerVersion());
            Assert.False((await updates.CheckFirmwareUpdateAvailabilityAsync(after, FirmwareUpdateType.BleUpdate)).IsControllerFirmwareUpdateAvailable());
        }
    }
}
