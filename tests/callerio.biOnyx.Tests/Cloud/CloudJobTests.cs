/*
 * Runs cloud-mode jobs of the app end to end against a cloud API server started for each test on a
 * loopback port. xUnit makes a new instance per test, so every test gets its own app state over
 * in-memory preferences, and InitializeAsync builds its server, an AuthenticationService and a
 * DataAccess aimed at that server, while DisposeAsync signs out and stops the server. Tests sign
 * in by feeding console answers to the sign-in page, onboard through OnboardUserAsync, which
 * leaves appState holding the active user and that user's own system, and then build the service
 * clients they need over the shared dataAccess and appState. Dependencies a job does not reach are
 * proxies that throw on any call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Mobile.Core.JsonRpcChannelClientProvider;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Security.EndToEnd;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Encryption;
using CloudApi;
using FingerprintDevice;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Shiny.BluetoothLE.Radio;
using Xunit;

namespace callerio.biOnyx.Tests.Cloud
{
    /// <summary>
    /// Cloud-mode jobs through the app's own sign-in and service clients against the cloud API
    /// stand-in, started on a free port of 127.0.0.1. The sign-in page reads the console, so the
    /// tests that sign in share one collection.
    /// </summary>
    [Collection("Sign-in console")]
    public sealed partial class CloudJobTests : IAsyncLifetime
    {
        /// <summary>
        /// App state kept in a dictionary, so no preference survives the test instance; the
        /// sign-in, the service clients and the helpers all read and set the active user and
        /// current system through this one object.
        /// </summary>
        private readonly AppStateService appState = new AppStateService(new PreferencesInMemory());
        private WebApplication server;
        private AuthenticationService authentication;
        private DataAccess dataAccess;

        /// <summary>
        /// The cloud stand-in's API address on a port that is free now.
        /// </summary>
        internal static Uri FreeBackend()
        {
            // Port 0 makes the operating system pick a free loopback port, which is read back from
            // the listener's endpoint.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The address ends in /api/ with a trailing slash; the server and DataAccess are both
            // given this same address.
            var backend = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/api/");
            // The probe is stopped before returning, so the cloud server can bind the same port
            // when it starts.
            probe.Stop();
            return backend;
        }

        public async Task InitializeAsync()
        {
            var backend = FreeBackend();
            // The server listens on the address DataAccess is configured with below, so the app's
            // requests reach it.
            server = CloudApiServer.Create(backend.ToString());
            await server.StartAsync();

            var b2c = new B2CConfiguration
            {
                ClientId = new Guid("7e570000-0000-4000-8000-00000000c10d"),
                Tenant = "localsignin",
                SignInPolicy = "B2C_1_SignIn",
                SignUpPolicy = "B2C_1_SignUp",
                SignUpSignInPolicy = "B2C_1_SignUpSignIn",
                ResetPasswordPolicy = "B2C_1_PasswordReset",
                Scopes = new[] { "api://localsignin/user_impersonation" },
            };
            // The B2C settings reach the service through a delegate; NoWindow hands it a null UI
            // root object, since these tests have no window.
            authentication = new AuthenticationService(new NoWindow(), appState, new EventAggregator(), NullLogger<AuthenticationService>.Instance, () => b2c);
            // No pinned certificate hashes are given; the backend here is plain http on 127.0.0.1.
            var httpClientProvider = new HttpClientSingletonProvider(authentication, new ApiVersioningService(), new CertPinningConfiguration { CaCertificateHashes = Array.Empty<string>() });
            dataAccess = new DataAccess(httpClientProvider, new DataAccessConfiguration { ApplicationApiBackendUri = backend }, NullLogger<DataAccess>.Instance,
                new DataAccessPostErrorActionService(new CachingService(new MemoryCache(), appState)), new PolicyService());
        }

        public async Task DisposeAsync()
        {
            // Runs after each test: the current system is cleared and the user signed out before
            // the server is stopped.
            appState.CurrentSystemId = null;
            await authentication.SignOutAsync();
            await server.StopAsync();
        }

        [Fact]
        public async Task ForgotInTheCombinedSignInResetsThePasswordAndSignsIn()
        {
            // The first console answer picks the forgotten-password path of the combined sign-in
            // page and the second gives the address; a success with a user object id shows that
            // the reset ended signed in.
            Assert.Equal(AuthenticationResultEnum.Success, await SignUpSignInAsync("forgot", "erika.muster@example.org"));
            Assert.NotNull(authentication.GetUserContext().UserObjectId);
        }

        [Fact]
        public async Task DeviceOnboardedInCloudModeIsListedWithBothPartsAndOpensItsPages()
        {
            await OnboardUserAsync("erika.muster@example.org");
            var devices = DeviceClient();

            // Provisioning names the controller serial first and the reader serial second, the
            // pair the combination below is made of.
            Assert.True(await devices.SetProvisioningStateAsync(new ProvisioningStateDTO(true, "4500200125260001", "4500190125260001")));
            Assert.True(await devices.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                PrimaryDeviceId = "4500200125260001",
                OwningChallenge = "challenge",
                CreateDeviceDTOs = new List<CreateDeviceDTO>
                {
                    new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Controller", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 },
                    new CreateDeviceDTO { SerialNumber = "4500190125260001", Name = "Reader", DeviceType = DeviceTypeEnum.DLineFingerprint },
                },
            }));

            var overview = (await devices.GetDeviceOverviewForCurrentSystemAsync()).ToList();
            DeviceDetailsDTO details = await devices.GetDeviceDetailsAsync("4500190125260001");
            DeviceInformationDTO information = await devices.GetDeviceInformationAsync("4500190125260001");

            // Both parts are listed, in the order Controller then Reader, and the reader names the
            // controller as its connected device.
            Assert.Equal(new[] { "Controller", "Reader" }, overview.Select(d => d.Name));
            Assert.Equal(new[] { "4500200125260001" }, overview.Single(d => d.Name == "Reader").ConnectedDevicesIds);
            Assert.NotNull(details.ConnectionStatus);
            Assert.Equal("Reader", information.Name);
            Assert.Equal("4500200125260001", information.ConnectedDevices.Single().DeviceId);
        }

        [Fact]
        public async Task ReplacedDeviceIsListedUnderTheOldNameWithTheOldFunctions()
        {
            await OnboardUserAsync("erika.muster@example.org");
            var devices = DeviceClient();
            Assert.True(await devices.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                OwningChallenge = "challenge",
                DefaultFunctionName = "Door",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Front door", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 } },
            }));

            // The replacement names the old primary serial and a new serial under the name
            // "Controller"; its result is only checked after the old device has been deleted.
            CreateDeviceResult result = await devices.ReplaceCombinationDeviceAsync(new ReplaceCombinationDeviceDTO
            {
                OldPrimaryDeviceId = "4500200125260001",
                PrimaryDeviceId = "4500200125260002",
                OwningChallenge = "challenge",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = "4500200125260002", Name = "Controller", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 } },
            });

            // The app deletes the old device itself once the replacement is done.
            Assert.Equal(DeleteDeviceResult.Success, await devices.DeleteSingleDeviceAsync("4500200125260001"));
            DeviceOverviewDTO replaced = (await devices.GetDeviceOverviewForCurrentSystemAsync()).Single();
            Assert.Equal(CreateDeviceResult.Success, result);
            // The single remaining device carries the new serial but the old name "Front door",
            // and it is still fully configured.
            Assert.Equal(("4500200125260002", "Front door"), (replaced.Id, replaced.Name));
            Assert.Equal(DeviceConfigurationStateEnum.FullConfigured, replaced.DeviceConfigurationState);
        }

        [Fact]
        public async Task FunctionRunInCloudModeReachesTheDeviceThroughTheCloudAndItsAnswerComesBack()
        {
            await OnboardUserAsync("erika.muster@example.org");
            var devices = DeviceClient();
            Assert.True(await devices.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                PrimaryDeviceId = "4500200125260001",
                OwningChallenge = "challenge",
                CreateDeviceDTOs = new List<CreateDeviceDTO> { new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Controller", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 } },
            }));

            // The system's key, kept by the phone and set on the onboarded device, which is on Wi-Fi.
            var systemKey = new SysKey { Keys = { new SysKeyDetail(0, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), "2100-01-01T00:00:00.000") } };
            // The system key is stored under "SysKey" followed by the current system id; were that
            // id null, the key would be "SysKey" alone.
            var storage = new SecureStorageInMemory();
            await storage.SetAsync("SysKey" + appState.CurrentSystemId, System.Text.Json.JsonSerializer.Serialize(systemKey));
            using var device = FingerprintDeviceStandIn.PlugIn(new BleRadio(), new FingerprintDeviceOptions { CloudUri = new Uri(server.Urls.First()) });
            // The three state changes are made under the state's Gate lock, so any code that also
            // takes Gate sees them together.
            lock (device.State.Gate)
            {
                device.State.IsOnboarded = true;
                // The device holds the same key document that the key provider below reads from
                // storage.
                device.State.SystemKeyDocument = JToken.FromObject(systemKey);
                device.State.WifiConnected = true;
            }

            // The key provider reads the system key from the in-memory storage through the device
            // key service, and reads the current system from appState through the delegate.
            var keys = new SystemKeyProvider(new GetSystemKeyOnDeviceService(storage), () => appState, NullLogger<SystemKeyProvider>.Instance);
            // Commands go from the encrypted commands client through the JSON-RPC channel provider
            // to the direct messaging client, which sends them over dataAccess, that is, through
            // the cloud server.
            var commands = new EncryptedCommandsServiceClientBionyxMode(new JsonRpcChannelClientProvider(new DirectMessagingToDeviceServiceClientBionyxMode(dataAccess, appState), NullLoggerFactory.Instance, keys));

            // The answer must report success, and the device must have counted exactly one
            // activation at index 1 of its relay activations, which shows the command went through
            // the cloud to the device and back.
            Assert.True((await commands.ExecuteActionAsync(11, "4500200125260001", 12)).IsSuccessful);
            Assert.Equal(1, device.State.RelayActivations[1]);
        }

        /// <summary>
        /// Once the published firmware is released to the system, the online device's units report
        /// their update pending; the app's start of the update reaches them over the cloud, they
        /// fetch and install the published firmware and report it, and are active again.
        /// </summary>
        [Fact]
        public async Task UpdateStartedInTheCloudIsInstalledByTheUnitsWhichThenReportThePublishedFirmware()
        {
            // The firmware release is marked as pending in the server's store before any device
            // exists, so the units report an update pending as soon as they are online.
            server.Services.GetRequiredService<CloudStore>().FirmwareRelease = DeviceSystemStatus.UpdatePending;
            await OnboardUserAsync("erika.muster@example.org");
            var devices = DeviceClient();
            Assert.True(await devices.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                PrimaryDeviceId = "4500200125260001",
                OwningChallenge = "challenge",
                CreateDeviceDTOs =
                {
                    new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Controller", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 },
                    new CreateDeviceDTO { SerialNumber = "4500190125260001", Name = "Reader", DeviceType = DeviceTypeEnum.DLineFingerprint },
                },
            }));
            using var device = FingerprintDeviceStandIn.PlugIn(new BleRadio(), new FingerprintDeviceOptions { CloudUri = new Uri(server.Urls.First()) });
            lock (device.State.Gate)
            {
                device.State.IsOnboarded = true;
                device.State.WifiConnected = true;
            }

            // Polls the overview until every unit reports the wanted status, or gives up after 151
            // reads with 150 waits of 200 ms between them, about 30 s; it returns the last
            // statuses either way, so the assert shows what was really reported.
            async Task<List<DeviceSystemStatus>> StatusesOnceAsync(DeviceSystemStatus status)
            {
                for (int tries = 0; ; tries++)
                {
                    var statuses = (await devices.GetDeviceOverviewForCurrentSystemAsync(refresh: true)).Select(d => d.SystemStatus).ToList();
                    // All is true for an empty list, so with no devices listed this returns at
                    // once.
                    if (statuses.All(s => s == status) || tries == 150)
                    {
                        return statuses;
                    }

                    await Task.Delay(200);
                }
            }

            var pending = await StatusesOnceAsync(DeviceSystemStatus.UpdatePending);
            // The update is started through the primary serial, and the answer lists both units of
            // the combination as started.
            FirmwareUpdateOperationStatusDTO started = await devices.StartFirmwareUpdateOperationAsync("4500200125260001");
            var updated = await StatusesOnceAsync(DeviceSystemStatus.Active);
            // A second start once the units are active finds nothing to do: no release group and
            // no unit started.
            FirmwareUpdateOperationStatusDTO again = await devices.StartFirmwareUpdateOperationAsync("4500200125260001");

            Assert.Equal(new[] { DeviceSystemStatus.UpdatePending, DeviceSystemStatus.UpdatePending }, pending);
            Assert.Equal(new[] { "4500200125260001", "4500190125260001" }, started.UpdateInitiatedFor);
            Assert.Equal(new[] { DeviceSystemStatus.Active, DeviceSystemStatus.Active }, updated);
            // Each unit reports its own published version after the update, "3.12.0" for the
            // controller and "3.12.1" for the reader.
            Assert.Equal(("3.12.0", "3.12.1"), ((await devices.GetDeviceInformationAsync("4500200125260001")).FirmwareVersion, (await devices.GetDeviceInformationAsync("4500190125260001")).FirmwareVersion));
            Assert.Equal((null, 0), (again.ReleaseGroup, again.UpdateInitiatedFor.Count));
        }

        [Fact]
        public async Task NewUserIsOnboardedAndSeesTheUserItCreatedInItsSystem()
        {
            var users = new UserServiceClientBionyxMode(dataAccess, authentication, new CachingService(new MemoryCache(), appState), NullLogger<UserServiceClientBionyxMode>.Instance, new DataAccessConfiguration(), appState);

            // Plain sign-in without onboarding, so the user has no record yet and
            // GetCurrentUserAsync throws NotFoundException until OnboardUserAsync has run.
            Assert.Equal(AuthenticationResultEnum.Success, await AnswerSignInAsync(authentication.SignInAsync, "erika.muster@example.org"));
            appState.SetActiveUser(authentication.GetUserContext().UserObjectId.Value);

            await Assert.ThrowsAsync<NotFoundException>(() => users.GetCurrentUserAsync());
            UserDTO user = await users.OnboardUserAsync("de");
            // The new user's own system becomes current, so the user created next and the overview
            // both belong to it.
            appState.CurrentSystemId = user.OwnSystemId;

            // Guid.Empty as the id makes this a create; the id returned is the new user's, matched
            // against the overview below.
            Guid created = await users.CreateOrUpdateNonAdminUserAsync(Guid.Empty, new CreateOrUpdateUserDTO { Name = "Max Muster" });
            var overview = (await users.GetUserOverviewForCurrentSystemAsync()).ToList();

            Assert.Equal("erika.muster@example.org", user.Email);
            Assert.Equal(authentication.GetUserContext().UserObjectId, user.UserObjectId);
            Assert.Equal(user.UserId, (await users.GetCurrentUserAsync()).UserId);
            // The owner is listed first, under "Erika Muster", followed by the user it created.
            Assert.Equal(new[] { "Erika Muster", "Max Muster" }, overview.Select(u => u.Name));
            Assert.Equal(created, overview.Single(u => u.Name == "Max Muster").UserId);
        }

        [Fact]
        public async Task OwnerRenamedIsListedUnderTheNewNameInTheUserOverview()
        {
            await OnboardUserAsync("erika.muster@example.org");
            // A fresh caching service for this client; the overview is read once before and once
            // after the rename through the same client.
            var users = new UserServiceClientBionyxMode(dataAccess, authentication, new CachingService(new MemoryCache(), appState), NullLogger<UserServiceClientBionyxMode>.Instance, new DataAccessConfiguration(), appState);
            UserDTO erika = await users.GetCurrentUserAsync();
            Assert.Equal(new[] { "Erika Muster" }, (await users.GetUserOverviewForCurrentSystemAsync()).Select(u => u.Name));

            await users.UpdateAdminUserAsync(erika.UserId, new CreateOrUpdateUserDTO { Name = "Erika Mustermann" });

            Assert.Equal(new[] { "Erika Mustermann" }, (await users.GetUserOverviewForCurrentSystemAsync()).Select(u => u.Name));
        }

        [Fact]
        public async Task NewSystemHasTheGroupThePartnerSetupTakes()
        {
            await OnboardUserAsync("erika.muster@example.org");

            // A new system must hold exactly one group.
            var groups = await new GroupServiceClientBionyxMode(dataAccess, appState).GetGroupOverviewForCurrentSystemAsync();

            Assert.Single(groups);
        }

        [Fact]
        public async Task TimeZoneReportedAsSentToTheDeviceIsListedSoTheRulesUpdateDoesNotSendItAgain()
        {
            await OnboardUserAsync("erika.muster@example.org");
            var devices = DeviceClient();
            Assert.True(await devices.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                OwningChallenge = "challenge",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Controller", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 } },
            }));

            // Only the id and IsTimezoneSentToDevice are set on the update.
            await devices.UpdateDeviceAsync("4500200125260001", new UpdateDeviceDTO { Id = "4500200125260001", IsTimezoneSentToDevice = true });

            Assert.True((await devices.GetDeviceOverviewForCurrentSystemAsync()).Single().IsTimezoneSentToDevice);
        }

        /// <summary>
        /// Runs the combined sign-up and sign-in of the fixture's authentication, answering its
        /// console prompts with the given lines in order.
        /// </summary>
        private Task<AuthenticationResultEnum> SignUpSignInAsync(params string[] answers) => AnswerSignInAsync(authentication.SignUpSignInAsync, answers);

        /// <summary>
        /// Console input is process-wide, so it is swapped only for the duration of one sign-in,
        /// and the tests that sign in share one collection, which xUnit runs one test at a time.
        /// </summary>
        private static async Task<AuthenticationResultEnum> AnswerSignInAsync(Func<Task<AuthenticationResultEnum>> signIn, params string[] answers)
        {
            TextReader input = Console.In;
            try
            {
                // The sign-in page of the stand-in asks for the address on standard input.
                Console.SetIn(new StringReader(string.Join(Environment.NewLine, answers) + Environment.NewLine));
                return await signIn();
            }
            finally
            {
                // The original input is put back even when the sign-in throws, so later tests and
                // the test runner read the real console again.
                Console.SetIn(input);
            }
        }

        /// <summary>
        /// The device client of cloud mode; the jobs here don't reach its key provider, commands or other clients.
        /// </summary>
        private DeviceServiceClientBionyxMode DeviceClient() =>
            new DeviceServiceClientBionyxMode(dataAccess, appState, new CachingService(new MemoryCache(), appState), NullLoggerFactory.Instance, Unused<IEncryptionKeyProvider>(),
                Unused<IEncryptedCommandsServiceClient>(), Unused<IServiceClientProvider<IDeviceServiceClient>>(), Unused<IServiceClientProvider<ISystemServiceClient>>());

        /// <summary>
        /// Signs in through the combined page with the one address, makes that user active and
        /// onboards it with "de"; afterwards appState holds the user's own system as current, which
        /// every job that starts with this helper relies on.
        /// </summary>
        private async Task OnboardUserAsync(string email)
        {
            await SignUpSignInAsync(email);
            appState.SetActiveUser(authentication.GetUserContext().UserObjectId.Value);
            var users = new UserServiceClientBionyxMode(dataAccess, authentication, new CachingService(new MemoryCache(), appState), NullLogger<UserServiceClientBionyxMode>.Instance,
                new DataAccessConfiguration(), appState);
            appState.CurrentSystemId = (await users.OnboardUserAsync("de")).OwnSystemId;
        }

        /// <summary>
        /// Gives the authentication service a null UI root object, since these tests have no
        /// window.
        /// </summary>
        internal sealed class NoWindow : IUiRootObject
        {
            public object UiRootObject => null;
        }

        internal sealed class PreferencesInMemory : IPreferenceStorageService
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            /// <summary>
            /// A stored value is cast back to T, so an absent key gives defaultValue while a value
            /// stored as another type throws; for example SetPreferenceByValue("k", "true")
            /// followed by GetPreferenceByValue("k", false) throws InvalidCastException.
            /// </summary>
            public T GetPreference<T>(string key, T defaultValue = default) => values.TryGetValue(key, out object value) ? (T)value : defaultValue;

            public string GetPreference(string key, string defaultValue) => GetPreference<string>(key, defaultValue);

            public bool GetPreferenceByValue(string key, bool defaultValue) => GetPreference<bool>(key, defaultValue);

            /// <summary>
            /// Removing an absent key does nothing.
            /// </summary>
            public void RemovePreference(string key) => values.Remove(key);

            /// <summary>
            /// Setting a key again replaces its earlier value, whatever its type.
            /// </summary>
            public void SetPreference<T>(string key, T value) => values[key] = value;

            public void SetPreferenceByValue(string key, string value) => values[key] = value;

            public void SetPreferenceByValue(string key, bool value) => values[key] = value;
        }
        /// <summary>
        /// Keeps secure values in a dictionary for one test instance; the system key test stores
        /// its key here for the key provider to read.
        /// </summary>
        internal sealed class SecureStorageInMemory : ISecureStorageService
        {
            private readonly Dictionary<string, string> values = new Dictionary<string, string>();

            /// <summary>
            /// An absent key gives null; a null key throws ArgumentNullException from the
            /// dictionary.
            /// </summary>
            public Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out string value) ? value : null);

            public Task SetAsync(string key, string value)
            {
                values[key] = value;
                return Task.CompletedTask;
            }

            /// <summary>
            /// Returns true only when the key was there.
            /// </summary>
            public bool Remove(string key) => values.Remove(key);
        }

        /// <summary>
        /// A dependency the job does not reach.
        /// </summary>
        private static T Unused<T>() => DispatchProxy.Create<T, UnusedProxy>();

        /// <summary>
        /// DispatchProxy.Create needs the proxy type to be public, not sealed and with a
        /// parameterless constructor, and T to be an interface, so Unused only works for the
        /// interface dependencies it is given here.
        /// </summary>
        public class UnusedProxy : DispatchProxy
        {
            /// <summary>
            /// Any call on an unused dependency throws NotSupportedException naming the method, so
            /// a job that reaches one fails and shows which member it called.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod?.Name);
        }
    }
}
