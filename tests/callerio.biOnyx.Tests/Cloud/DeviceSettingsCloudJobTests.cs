using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.JsonRpcChannelClientProvider;
using callerio.biOnyx.Mobile.Core.Security.EndToEnd;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using CloudApi;
using FingerprintDevice;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Shiny.BluetoothLE.Radio;
using Xunit;

namespace callerio.biOnyx.Tests.Cloud
{
    /// <summary>
    /// Cloud-mode jobs on a device's settings that reach the device over its link to the cloud.
    /// </summary>
    public sealed partial class CloudJobTests
    {
        /// <summary>
        /// Serial number of the fingerprint reader. It is used to create the reader in the
        /// combination and again to address commands and details queries to it.
        /// </summary>
        private const string Reader = "4500190125260001";

        [Fact]
        public async Task FingerDeletedInCloudModeLeavesTheFingerprintReader()
        {
            // The lookups below read appState.CurrentSystemId.Value, so the user has to be
            // onboarded before them.
            await OnboardUserAsync("erika.muster@example.org");
            using FingerprintDeviceStandIn device = await OnlineCombinationAsync(new SecureStorageInMemory());
            var finger = Guid.NewGuid();
            // The finger is written straight into the cloud store so that the delete call has a
            // record to find. It is owned by the first member of the current system and held under
            // the store's lock.
            CloudStore store = server.Services.GetRequiredService<CloudStore>();
            lock (store.Gate)
            {
                CloudSystem system = store.Systems[appState.CurrentSystemId.Value];
                system.AccessProperties[finger] = new AccessPropertyRecord { Id = finger, UserId = system.Members.Keys.First(), Type = AccessPropertyTypeEnum.Finger, Finger = FingerIdentifier.RightIndexFinger };
            }

            // The same id is marked as stored on the device, so the final assertion can only pass
            // if the delete reaches the device and removes it.
            lock (device.State.Gate)
            {
                device.State.StoredAccessProperties.Add(finger);
            }

            // The access property client needs a user client, and each gets a separate
            // MemoryCache.
            var users = new UserServiceClientBionyxMode(dataAccess, authentication, new CachingService(new MemoryCache(), appState), NullLogger<UserServiceClientBionyxMode>.Instance, new DataAccessConfiguration(), appState);
            // No polling follows this call, so the test expects the device to have dropped the
            // finger by the time DeleteAccessPropertyAsync completes.
            await new AccessPropertyServiceClientBionyxMode(dataAccess, appState, users, new CachingService(new MemoryCache(), appState), NullLogger<AccessPropertyServiceClientBionyxMode>.Instance)
                .DeleteAccessPropertyAsync(finger);

            Assert.Empty(device.State.StoredAccessProperties);
        }

        [Fact]
        public async Task StandbyBrightnessSetInCloudModeIsInTheDeviceDetails()
        {
            await OnboardUserAsync("erika.muster@example.org");
            var storage = new SecureStorageInMemory();
            using FingerprintDeviceStandIn device = await OnlineCombinationAsync(storage);
            // The key provider reads the system key from the same storage that
            // OnlineCombinationAsync wrote it to. The command channel then carries encrypted
            // JSON-RPC through direct messaging to the device via the cloud.
            var keys = new SystemKeyProvider(new GetSystemKeyOnDeviceService(storage), () => appState, NullLogger<SystemKeyProvider>.Instance);
            var commands = new EncryptedCommandsServiceClientBionyxMode(new JsonRpcChannelClientProvider(new DirectMessagingToDeviceServiceClientBionyxMode(dataAccess, appState), NullLoggerFactory.Instance, keys));

            // As SignalingPage sets them: the standby brightness, then the brightness derived from it.
            Assert.True(await commands.SetSignalizationSettingAsync(DeviceClient(), Reader, SignalingState.StandbyBrightness, 70));
            // The second value is sent only after the first has been accepted, because both calls
            // must return true.
            Assert.True(await commands.SetSignalizationSettingAsync(DeviceClient(), Reader, SignalingState.NotSignaling, 95));
            DeviceSignalingDTO signaling = null;
            // signaling starts as null, so the loop runs at least once. It makes up to 50 tries
            // 100 ms apart, about 5 seconds, until the cloud reports a standby brightness of 70.
            for (int i = 0; i < 50 && signaling?.StandbyBrightness != 70; i++)
            {
                await Task.Delay(100);
                signaling = (await DeviceClient().GetDeviceDetailsAsync(Reader)).Signaling;
            }

            // Both values are compared at once as a tuple of nullable uints. If signaling is still
            // null, the pair is (null, null) and the assertion fails.
            Assert.Equal((70u, 95u), (signaling?.StandbyBrightness, signaling?.Brightness));
        }

        /// <summary>
        /// A controller with its fingerprint reader, onboarded in the current system with the system's
        /// key (kept in the phone's storage) and online over its link.
        /// </summary>
        private async Task<FingerprintDeviceStandIn> OnlineCombinationAsync(SecureStorageInMemory storage)
        {
            // Two devices are created: the controller as primary device, and the reader with an
            // app API version of 11 set on it.
            Assert.True(await DeviceClient().CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                PrimaryDeviceId = "4500200125260001",
                OwningChallenge = "challenge",
                CreateDeviceDTOs = new List<CreateDeviceDTO>
                {
                    new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Controller", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 },
                    new CreateDeviceDTO { SerialNumber = Reader, Name = "Reader", DeviceType = DeviceTypeEnum.DLineFingerprint, FirmwareAppApiVersion = 11 },
                },
            }));

            // The SysKey holds one detail at index 0, whose key is 32 random bytes in base64. A
            // new key is made for each call.
            var systemKey = new SysKey { Keys = { new SysKeyDetail(0, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), "2100-01-01T00:00:00.000") } };
            // The storage entry is named "SysKey" followed by the current system id. The key
            // provider in the brightness test reads from this same storage.
            await storage.SetAsync("SysKey" + appState.CurrentSystemId, System.Text.Json.JsonSerializer.Serialize(systemKey));
            var device = FingerprintDeviceStandIn.PlugIn(new BleRadio(), new FingerprintDeviceOptions { CloudUri = new Uri(server.Urls.First()) });
            // Under the device lock, the device is marked onboarded, given the same key document,
            // and set to report Wi-Fi as connected.
            lock (device.State.Gate)
            {
                device.State.IsOnboarded = true;
                device.State.SystemKeyDocument = JToken.FromObject(systemKey);
                device.State.WifiConnected = true;
            }

            // The loop polls the reader's online status at most 50 times, 100 ms apart. The device
            // is returned either way, and the callers' own assertions show whether it was reached.
            for (int i = 0; i < 50 && (await DeviceClient().GetDeviceDetailsAsync(Reader)).OnlineStatus.Status != DeviceOnlineStatus.Online; i++)
            {
                await Task.Delay(100);
            }

            // The caller owns the returned device and disposes it with using.
            return device;
        }
    }
}
