using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.BleClient;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Security.EndToEnd;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Enrollment;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Tests.Cloud;
using callerio.biOnyx.Tests.Device;
using FingerprintDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;
using Shiny.BluetoothLE.Radio;
using Xamarin.Essentials.Implementation;
using Xunit;

namespace callerio.biOnyx.Tests.Core
{
    /// <summary>
    /// The local-mode jobs on the D-line combination as the app finds it in range: onboarding
    /// records its fingerprint unit, the device is let go again without a system key, and a
    /// reconnect loads the system the device keeps.
    /// </summary>
    public sealed class LocalModeJobTests
    {
        [Fact]
        public async Task OnboardingRecordsTheCombinationsFingerprintUnit()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            DeviceConnection connection = await ConnectAsync(radio);
            // The device service client is null, because this test makes no cloud calls.
            var onboarding = new DeviceOnboardingService(new WifiRepository(), new DeviceOnboardingCommandService(NullLogger<DeviceOnboardingCommandService>.Instance),
                new Provided<IDeviceServiceClient>(null), NullLogger<DeviceOnboardingService>.Instance);

            // SwapDevices runs before the ids are read, and the assertions then expect the
            // controller as the primary device and the fingerprint unit as the secondary.
            onboarding.SwapDevices(connection);
            await onboarding.GetDeviceIdsAsync(connection);

            Assert.Equal(device.SerialNumber, connection.SerialNumber);
            Assert.Equal(device.State.Options.FingerprintUnitSerialNumber, connection.SecondaryDevice.DeviceId);
            Assert.True(connection.SecondaryDevice.DeviceType.IsFingerprint());
        }

        /// <summary>
        /// A fingerprint device on its own, with no controller, gives its id: the fetch succeeds.
        /// </summary>
        [Fact]
        public async Task FetchingTheIdOfASingleDeviceSucceeds()
        {
            var radio = new BleRadio();
            // A single fingerprint device with no controller behind it, so there is no second unit
            // to record.
            using var device = FingerprintDeviceStandIn.PlugIn(radio, new FingerprintDeviceOptions { CombinedWithController = false, ProdDevVar = (int)DeviceVariant.Torredex });
            DeviceConnection connection = await ConnectAsync(radio);
            var onboarding = new DeviceOnboardingService(new WifiRepository(), new DeviceOnboardingCommandService(NullLogger<DeviceOnboardingCommandService>.Instance),
                new Provided<IDeviceServiceClient>(null), NullLogger<DeviceOnboardingService>.Instance);

            // The fetch must succeed even though no secondary device is set.
            Assert.True(await onboarding.GetDeviceIdsAsync(connection));
            Assert.Null(connection.SecondaryDevice);
        }

        [Fact]
        public async Task DisconnectWithoutSystemKeyLetsTheDeviceGo()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            DeviceConnection connection = await ConnectAsync(radio);
            // One JSON-RPC call proves that the connection is in use before it is let go.
            await connection.JsonRpcClient.GetSwVersionAsync();

            await connection.DisconnectAsync();

            Assert.False(connection.IsConnected);
        }

        /// <summary>
        /// Finn, added on the device by another phone, is in the system after this phone, whose own
        /// copy does not know him, reconnects.
        /// </summary>
        [Fact]
        public async Task ReconnectLoadsTheSystemFromTheDevice()
        {
            var radio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(radio);
            DeviceConnection connection = await ConnectAsync(radio);
            // One preference store is shared by the app state, the synchronizer and the
            // known-devices service, so all of them see the phone's copy.
            var preferences = new CloudJobTests.PreferencesInMemory();
            var appState = new AppStateService(preferences) { CurrentDeviceConnection = connection };
            var synchronizer = new StateSynchronizerLocalMode(appState, new CloudJobTests.SecureStorageInMemory(), preferences, new DeviceInfoImplementation(), NullLogger<StateSynchronizerLocalMode>.Instance);
            // Creates the local system on the device with its first user.
            await synchronizer.InitializeAsync("Anna", null, default);
            // The phone's own copy of the system is saved under "LocalModeSystem_" plus the
            // serial, before the new user exists.
            string phoneCopy = preferences.GetPreference("LocalModeSystem_" + connection.SerialNumber, null);
            // true loads from the device. Adding the user and saving puts it on the device and in
            // the phone's copy.
            LocalModeSystem system = await synchronizer.LoadAsync(true);
            system.Users.Add(new User(Guid.NewGuid()) { Name = "Finn" });
            await synchronizer.SaveAsync(system);
            // The phone keeps its copy from before Finn, as a phone that was away does.
            preferences.SetPreferenceByValue("LocalModeSystem_" + connection.SerialNumber, phoneCopy);

            // The reconnect and token services use this same synchronizer, so they work on the
            // same device and preferences.
            var kept = new Provided<IStateSynchronizer>(synchronizer);
            using var reconnect = new ReconnectService(appState, new KnownConnectedDevicesService(appState, preferences, NullLogger<KnownConnectedDevicesService>.Instance), kept,
                new TokenManager(appState, new DeviceInfoImplementation(), kept), NullLogger<ReconnectService>.Instance);
            // The scan result stays unconnected (false), so ReconnectService connects by itself
            // and must report success.
            Assert.True(await reconnect.ReconnectAsync(await ConnectAsync(radio, false)));

            // The load from the device follows the reconnect five seconds later.
            for (int i = 0; i < 50 && !(await synchronizer.LoadFromCacheAsync()).Users.Any(u => u.Name == "Finn"); i++)
            {
                // Polls up to 50 times at 200 ms, about 10 seconds, to cover the delayed load from
                // the device.
                await Task.Delay(200);
            }
            // The final check fails if the phone's cache still lacks the user the device holds.
            Assert.Contains((await synchronizer.LoadFromCacheAsync()).Users, u => u.Name == "Finn");
        }

        /// <summary>
        /// Anna enrolls a finger while the device loses its local system: the finger cannot be kept
        /// in the system, and the completion does not report it as enrolled.
        /// </summary>
        [Fact]
        public async Task AFingerTheSystemCannotKeepIsNotReportedAsEnrolled()
        {
            var radio = new BleRadio();
            // One placement and no step delay make the enrollment finish quickly.
            using var device = FingerprintDeviceStandIn.PlugIn(radio, new FingerprintDeviceOptions { EnrollmentPlacements = 1, EnrollmentStepDuration = TimeSpan.Zero });
            var phone = await OneDeviceJobTests.PhoneAsync(radio, device);
            await phone.Synchronizer.InitializeAsync("Anna", null, default);
            var appState = new AppStateService(new CloudJobTests.PreferencesInMemory()) { CurrentDeviceConnection = phone.Connection };
            var enrollment = new EnrollmentServiceClientLocalMode(appState, new Provided<IStateSynchronizer>(phone.Synchronizer));
            // The first completion sets the result. TrySetResult ignores any later ones.
            var completed = new TaskCompletionSource<EnrollmentResponseDTO>();
            enrollment.EnrollmentCompleted += (_, e) => completed.TrySetResult(e.Data);

            // Single holds because only the initializing user exists on the device.
            Guid annasId = (await phone.Synchronizer.LoadFromCacheAsync()).Users.Single().Id;
            var init = await enrollment.InitEnrollmentAsync(new InitEnrollmentRequestDTO { UserId = annasId, FingerId = FingerIdentifier.RightIndex });
            // Session id 7 must match the SessionId passed to StartEnrollmentAsync.
            var monitor = enrollment.CreateEnrollmentMonitor(init.NotificationConnectionInfo, 7);
            await enrollment.StartEnrollmentAsync(new StartEnrollmentRequestDTO { AccessPropertyId = init.AccessPropertyId, SessionId = 7, FingerId = FingerIdentifier.RightIndex });
            lock (device.State.Gate)
            {
                device.State.Files.Clear();
            }
            // The monitor is enabled only after the files are gone, so the completion it reports
            // comes after the loss.
            await monitor.EnableAsync();

            // WaitAsync throws TimeoutException if no completion arrives within 30 seconds, and
            // the test fails.
            Assert.False((await completed.Task.WaitAsync(TimeSpan.FromSeconds(30))).IsSucceeded);
        }

        /// <summary>
        /// Paul's phone adds Xaver; Anna's phone, running on the same device without reconnecting,
        /// then adds Yara, and the device holds both.
        /// </summary>
        [Fact]
        public async Task AChangeOnOnePhoneKeepsTheChangeOfAnotherRunningOnTheSameDevice()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var annasRadio = new BleRadio();
            var paulsRadio = new BleRadio();
            using var device = FingerprintDeviceStandIn.PlugIn(annasRadio, new FingerprintDeviceOptions { StateFile = file });
            using var sameDevice = FingerprintDeviceStandIn.PlugIn(paulsRadio, new FingerprintDeviceOptions { StateFile = file });
            var anna = await OneDeviceJobTests.PhoneAsync(annasRadio, device);
            var paul = await OneDeviceJobTests.PhoneAsync(paulsRadio, sameDevice);
            await anna.Synchronizer.InitializeAsync("Anna", null, default);
            // The second user is created as an administrator, and the invitation token then gives
            // that user's phone access to the system.
            Guid paulsId = await anna.Users.CreateNewUserAsync(new UserStepResult("Paul", null, null), UserRole.Administrator, 0);
            await paul.Tokens.ExchangeInvitationTokenAsync(await anna.Tokens.CreateInvitationTokenAsync(paulsId, default), default);

            // Each phone adds a user without reconnecting. The device must keep both additions.
            await paul.Users.CreateNewUserAsync(new UserStepResult("Xaver", null, null), UserRole.User, 0);
            await anna.Users.CreateNewUserAsync(new UserStepResult("Yara", null, null), UserRole.User, 0);

            // true reads the system from the device, not from the phone's cache.
            LocalModeSystem onTheDevice = await paul.Synchronizer.LoadAsync(true);
            // The temporary state file is deleted before the assertion runs.
            File.Delete(file);
            // The order is the order in which the users were added.
            Assert.Equal(new[] { "Anna", "Paul", "Xaver", "Yara" }, onTheDevice.Users.Select(u => u.Name));
        }

        /// <summary>
        /// Scans for the device waiting for onboarding, reads its advertisement as the app does
        /// (with the key provider of a phone that holds no system key) and, unless told not to,
        /// connects.
        /// </summary>
        private static async Task<DeviceConnection> ConnectAsync(BleRadio radio, bool connect = true)
        {
            // FindDevice scans the radio with a filter on this service UUID.
            ManagedScanResult found = FingerprintDeviceLinkTests.FindDevice(radio, new ScanConfig { ServiceUuids = { "3ed1b400-c0c9-4674-91f9-c2f0afce273c" } });
            string chain = FingerprintDeviceLinkTests.AppCaChain();

            // The key provider holds no system key, as on a phone that was never joined to a
            // system.
            var keys = new SystemKeyProvider(new GetSystemKeyOnDeviceService(null), null, NullLogger<SystemKeyProvider>.Instance);
            var parser = new BleAdvertisementV2Parser(NullLoggerFactory.Instance, keys, new FingerprintDeviceLinkTests.AndroidPhone(), new TestConfiguration());
            var chains = new DeviceCertVerificationChainsDto();
            // The same CA chain is registered for both device types, so the certificate of either
            // unit verifies.
            chains.Chains[DeviceTypeEnum.WallController] = chain;
            chains.Chains[DeviceTypeEnum.TorredexFingerPrint] = chain;
            // The advertisement is parsed for the local-mode service, and the result is cast to
            // DeviceConnection.
            var connection = (DeviceConnection)parser.ParseScanResult(found, chains, BleServiceType.LocalMode, null);
            if (connect)
            {
                // Only the onboarding connection is made here. The reconnect test passes false so
                // that ReconnectService connects by itself.
                await connection.ConnectForOnboardingAsync();
            }
            return connection;
        }

        /// <summary>
        /// Hands a fixed client, which may be null, to constructors that take a provider.
        /// </summary>
        internal sealed class Provided<T> : IServiceClientProvider<T>
        {
            public Provided(T client) => ServiceClient = client;

            public T ServiceClient { get; }
        }
    }
}
