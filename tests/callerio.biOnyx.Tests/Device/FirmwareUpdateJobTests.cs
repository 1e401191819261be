using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Tests.Cloud;
using CloudApi;
using FingerprintDevice;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Radio;
using Xunit;

namespace callerio.biOnyx.Tests.Device
{
    public class FirmwareUpdateJobTests
    {
        /// <summary>
        /// The app reads the firmware of the device's units over Bluetooth, finds newer ones in the
        /// cloud's rollout, sends each to its unit and authorizes them, the fingerprint unit first
        /// (the device reboots into it, and the app connects anew for the controller); the units
        /// then run and report them.
        /// </summary>
        [Fact]
        public async Task FirmwareFromTheRolloutIsSentToEachUnitWhichThenReportsItsVersion()
        {
            var backend = CloudJobTests.FreeBackend();
            await using WebApplication cloud = CloudApiServer.Create(backend.ToString());
            await cloud.StartAsync();

            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);
            var updates = UpdateService(backend);

            var information = await updates.ReadBleFirmwareUpdateServiceAsync(connection);
            var available = await updates.CheckFirmwareUpdateAvailabilityAsync(information, FirmwareUpdateType.BleUpdate);
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            var states = new List<UpdateState>();
            foreach (var part in information.BleFirmwareUpdateProperties)
            {
                var firmware = part.UnitType == DeviceUnitType.Controller ? available.ControllerFirmware : available.AcquisitionFirmware;
                using Stream image = await updates.GetFirmwareImageAsync(part.UnitType, information.GetAcquisitionDeviceDeviceType(),
                    information.GetControllerDeviceType(), firmware.FirmwareImageUri);
                states.Add(await updates.TransferFirmwareUpdateAsync(part, information.GetDeviceLine(), part.UnitType, connection, image, timeout.Token));
            }

            foreach (var part in information.BleFirmwareUpdateProperties.OrderBy(p => p.UnitType == DeviceUnitType.Controller))
            {
                states.Add(await updates.AuthorizeOrRestartFirmwareUpdateAsync(part.Position, timeout.Token));
            }

            await Task.Delay(1000);
            var after = await updates.ReadBleFirmwareUpdateServiceAsync(connection);

            Assert.Equal(("3.11.0.0", "3.11.0.0"), (information.GetControllerVersion(), information.GetAcquisitionDeviceVersion()));
            Assert.Equal(new[] { UpdateState.WaitingAuthorize, UpdateState.WaitingAuthorize, UpdateState.AskRestart, UpdateState.AskRestart }, states);
            Assert.Equal((available.ControllerFirmware.Version, available.AcquisitionFirmware.Version), (after.GetControllerVersion(), after.GetAcquisitionDeviceVersion()));
            Assert.False((await updates.CheckFirmwareUpdateAvailabilityAsync(after, FirmwareUpdateType.BleUpdate)).IsAnyFirmwareUpdateAvailable());
        }

        /// <summary>
        /// The update a device requires at onboarding goes a minimal step at a time, as the update
        /// progress page runs it: one unit gets its image, the other only restarts; the first step
        /// updates the fingerprint unit, the next (the same service, as the app keeps it) the controller.
        /// </summary>
        [Fact]
        public async Task MinimalStepsUpdateOneUnitEachWhileTheOtherRestarts()
        {
            var backend = CloudJobTests.FreeBackend();
            await using WebApplication cloud = CloudApiServer.Create(backend.ToString());
            await cloud.StartAsync();

            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            var updates = UpdateService(backend);
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            var states = new List<UpdateState>();
            for (int step = 0; step < 2; step++)
            {
                var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);
                var information = await updates.ReadBleFirmwareUpdateServiceAsync(connection);
                var available = await updates.CheckFirmwareUpdateAvailabilityAsync(information, FirmwareUpdateType.Minimal);
                foreach (var part in information.BleFirmwareUpdateProperties)
                {
                    var firmware = part.UnitType == DeviceUnitType.Controller ? available.ControllerFirmware : available.AcquisitionFirmware;
                    if (firmware == null)
                    {
                        updates.AddToRestartList(part, connection);
                        continue;
                    }

                    using Stream image = await updates.GetFirmwareImageAsync(part.UnitType, information.GetAcquisitionDeviceDeviceType(),
                        information.GetControllerDeviceType(), firmware.FirmwareImageUri);
                    states.Add(await updates.TransferFirmwareUpdateAsync(part, information.GetDeviceLine(), part.UnitType, connection, image, timeout.Token));
                }

                foreach (var part in information.BleFirmwareUpdateProperties.OrderBy(p => p.UnitType == DeviceUnitType.Controller))
                {
                    states.Add(await updates.AuthorizeOrRestartFirmwareUpdateAsync(part.Position, timeout.Token));
                }

                await Task.Delay(1000);
                await connection.DisconnectAsync();
            }

            var after = await updates.ReadBleFirmwareUpdateServiceAsync(FingerprintDeviceLinkTests.ConnectionTo(radio, device));

            // Fingerprint unit: sent, authorized, the controller restarted; then the controller:
            // sent, the fingerprint unit with nothing to restart for, the controller authorized.
            Assert.Equal(new[]
            {
                UpdateState.WaitingAuthorize, UpdateState.AskRestart, UpdateState.AskRestart,
                UpdateState.WaitingAuthorize, UpdateState.WaitingAuthorize, UpdateState.AskRestart,
            }, states);
            Assert.Equal(("3.12.0", "3.12.1"), (after.GetControllerVersion(), after.GetAcquisitionDeviceVersion()));
        }

        /// <summary>
        /// An image the cloud does not serve leaves the transfer without a stream: it ends with an
        /// error at once instead of reconnecting to the device again and again.
        /// </summary>
        [Fact]
        public async Task TransferWithoutAnImageEndsWithAnError()
        {
            var backend = CloudJobTests.FreeBackend();
            await using WebApplication cloud = CloudApiServer.Create(backend.ToString());
            await cloud.StartAsync();

            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            var connection = FingerprintDeviceLinkTests.ConnectionTo(radio, device);
            var updates = UpdateService(backend);
            var information = await updates.ReadBleFirmwareUpdateServiceAsync(connection);
            var part = information.BleFirmwareUpdateProperties.First();
            using var image = await updates.GetFirmwareImageAsync(part.UnitType, information.GetAcquisitionDeviceDeviceType(),
                information.GetControllerDeviceType(), new Uri(backend, "/firmware/missing.bin"));

            var transfer = updates.TransferFirmwareUpdateAsync(part, information.GetDeviceLine(), part.UnitType, connection, image);

            Assert.Null(image);
            Assert.Same(transfer, await Task.WhenAny(transfer, Task.Delay(TimeSpan.FromSeconds(10))));
            await Assert.ThrowsAsync<BleUpdateException>(() => transfer);
        }

        /// <summary>
        /// An image write that is cancelled leaves no image in the cache, so a later load does not
        /// hand a cut image to the update.
        /// </summary>
        [Fact]
        public async Task CancelledCacheWriteLeavesNoImage()
        {
            var cache = new FirmwareImageCache(NullLogger<FirmwareImageCache>.Instance);
            using var image = new MemoryStream(new byte[4096]);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cache.WriteFirmwareImageToCacheAsync(DeviceUnitType.Acquisition,
                DeviceTypeEnum.XLineFingerPrint, DeviceTypeEnum.XLineController, "cancelled.bin", image, new CancellationToken(true)));

            Assert.Null(await cache.LoadFirmwareImageFromCacheAsync(DeviceUnitType.Acquisition,
                DeviceTypeEnum.XLineFingerPrint, DeviceTypeEnum.XLineController, "cancelled.bin"));
        }

        /// <summary>
        /// The app's update service, reading the rollout from the cloud stand-in at the given address.
        /// </summary>
        private static FirmwareUpdateFromMobileDeviceService UpdateService(Uri backend) => new FirmwareUpdateFromMobileDeviceService(
            new DataAccessConfiguration { AccountManagementUri = new Uri(backend, "/") },
            new FirmwareImageCache(NullLogger<FirmwareImageCache>.Instance), new EventAggregator(), NullLoggerFactory.Instance);
    }
}
