/*
 * Tests cloud-mode behaviour of the app through real app clients. Calls go through DataAccess over
 * HTTP to a cloud API server that is started on a free backend address before each test and
 * stopped after it. PhoneAsync builds one independent phone per user: its own app state over a
 * preferences proxy, a SignedInAs authentication proxy holding an unsigned token, and a DataAccess
 * pointed at the backend. It then onboards the user and selects that user's own system. The
 * invitation helpers have Ida invite Max, then let Max accept on his own phone, after which his
 * current system is set to Ida's. Services a test does not need come from Nothing<T> proxies, and
 * private view-model methods are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.JsonRpcChannelClientProvider;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessLog;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.Enrollment;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.Notification;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.SessionStorage;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Logs;
using callerio.biOnyx.Mobile.FormsServices.Alexa;
using callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization;
using callerio.biOnyx.Mobile.Views.Users.EditPermissions;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.Users.UserDetail;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Helper;
using callerio.biOnyx.Tests.Core;
using CloudApi;
using FingerprintDevice;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Navigation;
using Shiny.BluetoothLE.Radio;
using Xunit;
using static callerio.biOnyx.Tests.Cloud.WebhookJobTests;

namespace callerio.biOnyx.Tests.Cloud
{
    /// <summary>
    /// Cloud-mode jobs of an administrator's permissions, of a time schedule and of a device's Wi-Fi change, through
    /// the app's cloud clients of signed-in users (each a phone of its own) against the cloud API
    /// stand-in on a free port of 127.0.0.1.
    /// </summary>
    public sealed class PermissionAndWifiJobTests : IAsyncLifetime
    {
        /// <summary>
        /// Set in InitializeAsync. xUnit makes a new class instance for each test, so each test has
        /// its own server and backend address.
        /// </summary>
        private WebApplication server;
        private Uri backend;

        public async Task InitializeAsync()
        {
            // PhoneAsync points every phone's DataAccess at this backend, so the server must be
            // bound to the same URI.
            backend = CloudJobTests.FreeBackend();
            server = CloudApiServer.Create(backend.ToString());
            await server.StartAsync();
        }

        /// <summary>
        /// Called by xUnit after each test to stop that test's server.
        /// </summary>
        public Task DisposeAsync() => server.StopAsync();

        [Fact]
        public async Task AdministratorInvitedWithPermissionsUncheckedHasThemUncheckedOnEditPermissionsPage()
        {
            // These two (group, type) pairs are the only permissions left out of the invitation.
            var left = new[] { (PermissionGroupEnum.Maintenance, PermissionTypeEnum.CallOutOfOrderService), (PermissionGroupEnum.Safety, PermissionTypeEnum.LowerHoisting) };
            // For every default group, the list holds the group's "enabled" entry followed by its
            // own types. For example, a group with types A and B gives (g, enabled), (g, A) and
            // (g, B). The two pairs in left are then filtered out.
            var (page, _, _) = await EditPermissionsPageOfInvitedAdministratorAsync(DefaultPermissionConstants.DefaultPermissionGrouping
                .SelectMany(g => g.Value.Prepend(PermissionTypeEnum.enabled).Select(t => new UserPermissionDTO(g.Key, t)))
                .Where(p => !left.Contains((p.Group, p.Type)))
                .ToList());

            // The page's grouped permissions are flattened and only the unchecked ones are kept.
            // Assert.Equal compares sequences in order, so exactly these two must be unchecked, in
            // the same order as left.
            var shown = page.Permissions.SelectMany(g => g).Where(p => !p.Permitted).Select(p => (p.PermissionGroup.PermissionGroup, p.PermissionType));
            Assert.Equal(left, shown);
        }

        [Fact]
        public async Task AdministratorInvitedWithAGroupOffHasItsBoxesDisabledOnEditPermissionsPageUntilTheGroupIsSwitchedOn()
        {
            // Every entry of the Safety group is left out, including its "enabled" entry. All
            // other groups keep every entry.
            var (page, _, _) = await EditPermissionsPageOfInvitedAdministratorAsync(DefaultPermissionConstants.DefaultPermissionGrouping.Where(g => g.Key != PermissionGroupEnum.Safety)
                .SelectMany(g => g.Value.Prepend(PermissionTypeEnum.enabled).Select(t => new UserPermissionDTO(g.Key, t)))
                .ToList());

            // Single throws unless the page shows exactly one Safety group.
            var safety = page.Permissions.Single(g => g.Key.PermissionGroup == PermissionGroupEnum.Safety);
            Assert.DoesNotContain(safety, p => p.IsEnabled);
            // Setting IsEnabled on the group key is expected to enable every box in that group at
            // once.
            safety.Key.IsEnabled = true;
            Assert.All(safety, p => Assert.True(p.IsEnabled));
        }

        [Fact]
        public async Task InvitedAdministratorMayEditDevicesAfterAcceptingAndAfterTheOwnerSavesHisPermissions()
        {
            var (page, max, maxState) = await EditPermissionsPageOfInvitedAdministratorAsync(DefaultPermissionConstants.DefaultPermissionGrouping
                .SelectMany(g => g.Value.Prepend(PermissionTypeEnum.enabled).Select(t => new UserPermissionDTO(g.Key, t)))
                .ToList());
            // Each call reads Max's current user from the cloud again and checks
            // SystemManagement/Modify in his current system, which is Ida's.
            async Task<bool> MayEditDevicesAsync() => PermissionHelper.CheckPermissionForUser((await Users(max, maxState).GetCurrentUserAsync()).SystemRoles,
                maxState.CurrentSystemId, PermissionGroupEnum.SystemManagement, PermissionTypeEnum.Modify);
            // This value is read before the owner saves, so the test checks the permission both
            // after accepting and after saving.
            bool afterAccepting = await MayEditDevicesAsync();

            // SaveAsync is private, so it is found by reflection and its result is awaited as a
            // Task. If the method is renamed, GetMethod returns null and the Invoke call throws
            // NullReferenceException.
            await (Task)typeof(EditPermissionsPageViewModel).GetMethod("SaveAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);

            Assert.True(afterAccepting);
            Assert.True(await MayEditDevicesAsync());
        }

        /// <summary>Ida invites Max as administrator with these permissions, he accepts, and Ida opens his EditPermissionsPage (given with Max's phone).</summary>
        private async Task<(EditPermissionsPageViewModel, IDataAccess, AppStateService)> EditPermissionsPageOfInvitedAdministratorAsync(List<UserPermissionDTO> permissions)
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            // This client works on Ida's phone, so the invitation is sent from her system.
            var invitations = new InvitationServiceClientBionyxMode(ida, idaState, Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<IServiceClientProvider<ISystemServiceClient>>());
            // The invitation id comes back as a quoted string, and Trim('"') removes the quotes
            // before Guid.Parse.
            Guid invitation = Guid.Parse((await invitations.SendInvitationSecureAsync(new InviteUserDTO
            {
                InvitationId = Guid.NewGuid(),
                InvitedEmail = "max@example.org",
                InvitedUserRole = UserRole.Administrator,
                Permissions = permissions,
            })).Trim('"'));

            // Max is onboarded into a system of his own first, then switched to Ida's, so that
            // later calls from his phone act in her system.
            var (max, maxState) = await PhoneAsync("max@example.org");
            maxState.CurrentSystemId = idaState.CurrentSystemId;
            var accepted = await new InvitationServiceClientBionyxMode(max, maxState, Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<IServiceClientProvider<ISystemServiceClient>>())
                .AcceptInvitationAsync(invitation, "de", "phone-2");
            // The test goes on only if acceptance reports AcceptInvitationStatus.None.
            Assert.Equal(AcceptInvitationStatus.None, accepted.AcceptanceStatus);
            Guid maxId = (await Users(max, maxState).GetCurrentUserAsync()).UserId;

            // The page is built with Ida's user client and state, because the owner is the one
            // viewing and editing Max's permissions.
            var page = new EditPermissionsPageViewModel(new LocalModeJobTests.Provided<IUserServiceClient>(Users(ida, idaState)), Nothing<IUserInteractionService>(), idaState, Nothing<IBaseServices>(), NullLogger<EditPermissionsPageViewModel>.Instance);
            // The page reads Max's details, as fetched by Ida, from the "UserDetails" navigation
            // parameter.
            var shownFor = new NavigationParameters { { "UserDetails", await Users(ida, idaState).GetDetailsForUserAsync(maxId) } };
            // The private navigation handler is called by reflection to load the permissions into
            // the page.
            await (Task)typeof(EditPermissionsPageViewModel).GetMethod("HandleOnNavigatedToAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { shownFor });
            // Max's data access and state are returned so that the caller can check his own
            // permissions afterwards.
            return (page, max, maxState);
        }

        [Fact]
        public async Task InvitedUserOnTheTimeScheduleMayTriggerAFunctionOnlyWithinItsTimeWindows()
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            await ControllerAsync(ida, idaState);
            // The access point uses Ida's controller as its identification device, so that device
            // has a function Max could trigger.
            await new AccessPointServiceClientBionyxMode(ida, new CachingService(new MemoryCache(), idaState), idaState)
                .CreateAndConfigureAccessPointAsync(new AccessPointCreationAndConfigurationDTO { Name = "Front door", IdentificationDeviceIds = { "4500200125260001" } });
            var (max, maxState) = await InvitedUserAsync(ida, idaState);
            // Only the data access, a fresh cache and Max's state are real here; every other
            // dependency is a Nothing proxy.
            var maxFunctions = new FunctionServiceClientBionyxMode(max, new CachingService(new MemoryCache(), maxState), maxState, Nothing<IDeviceServiceClient>(), Nothing<IUserServiceClient>(),
                Nothing<ISystemServiceClient>(), Nothing<IJsonRpcChannelClientProvider>(), Nothing<IEncryptedCommandsServiceClient>(), Nothing<IEncryptionKeyProvider>(), NullLoggerFactory.Instance);
            // This is read before any time window exists, and must be true.
            bool? before = await maxFunctions.IsDeviceCurrentlyAllowedToTriggerFunctionAsync("4500200125260001");

            // Ida gives the schedule a window on tomorrow only and puts Max on it.
            var schedule = new TimeScheduleServiceClientBionyxMode(ida, idaState, Nothing<IServiceClientProvider<IDeviceServiceClient>>(), new CachingService(new MemoryCache(), idaState));
            // The weekday mask holds only tomorrow's weekday, taken from the local clock, so the
            // current moment falls outside the window.
            await schedule.CreateTimeWindowAsync(new CreateTimeWindowDTO { Weekdays = (byte)TimeWindowDTO.FromDayOfWeek(new[] { DateTime.Now.AddDays(1).DayOfWeek }), Start = 0, End = 1440 });
            // The assigned ids come from Max's own phone.
            await schedule.AssignUsersToTimeScheduleAsync(new AssignTimeScheduleDTO { AssignedUserIds = new[] { (await Users(max, maxState).GetCurrentUserAsync()).UserId } });

            Assert.True(before);
            Assert.False(await maxFunctions.IsDeviceCurrentlyAllowedToTriggerFunctionAsync("4500200125260001"));
        }

        [Fact]
        public async Task InvitedUserStartsTheEnrollmentOfTheirOwnFinger()
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            var (max, maxState) = await InvitedUserAsync(ida, idaState);
            // The enrollment runs on Max's phone, because he is enrolling his own finger.
            var enrollment = new EnrollmentServiceClientBionyxMode(max, maxState, Nothing<IDeviceServiceClient>(), Nothing<IEncryptedCommandsServiceClient>(), Nothing<IServiceClientProvider<INotificationServiceClient>>());

            var init = await enrollment.InitEnrollmentAsync(new InitEnrollmentRequestDTO { UserId = (await Users(max, maxState).GetCurrentUserAsync()).UserId, FingerId = FingerIdentifier.LeftIndex });
            // The enrollment is cancelled straight away so that it is not left open. The id was
            // already captured in init.
            await enrollment.CancelEnrollmentAsync(new CancelEnrollmentRequestDTO { AccessPropertyId = init.AccessPropertyId });

            Assert.NotEqual(Guid.Empty, init.AccessPropertyId);
        }

        [Fact]
        public async Task InvitedUserMayAddAFingerprintOnTheirOwnUserDetailPage()
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            var (max, maxState) = await InvitedUserAsync(ida, idaState);
            // The phone holds the key of the system it joined, as the acceptance stores it.
            var storage = new CloudJobTests.SecureStorageInMemory();
            var keys = new SystemKeyHandlingService(storage, Nothing<IBackupKeyHandlingService>(), maxState, new GetSystemKeyOnDeviceService(storage), NullLogger<SystemKeyHandlingService>.Instance);
            // The key is saved under Ida's system id, which is also Max's current system.
            await keys.SaveSysKeyToStorageAndCloudAsync(new SysKey(), idaState.CurrentSystemId.Value);
            var users = Users(max, maxState);
            // The proxy answers only the appStateService getter, which returns Max's state. It is
            // cast through object to StateOf to set that state.
            var baseServices = DispatchProxy.Create<IBaseServices, StateOf>();
            ((StateOf)(object)baseServices).State = maxState;
            // The user, system and access property clients and the key service run on Max's phone;
            // the rest are Nothing proxies.
            var page = new UserDetailPageViewModel(new LocalModeJobTests.Provided<IUserServiceClient>(users), Nothing<IAuthenticationService>(), maxState, Nothing<IUserInteractionService>(),
                Nothing<IServiceClientProvider<IAccessPointServiceClient>>(), baseServices, Nothing<IServiceClientProvider<IEnrollAccessPropertyWizard>>(),
                new LocalModeJobTests.Provided<ISystemServiceClient>(new SystemServiceClientBionyxMode(max, maxState, new CachingService(new MemoryCache(), maxState))),
                new LocalModeJobTests.Provided<IAccessPropertyServiceClient>(new AccessPropertyServiceClientBionyxMode(max, maxState, users, new CachingService(new MemoryCache(), maxState), NullLogger<AccessPropertyServiceClientBionyxMode>.Instance)),
                Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<IServiceClientProvider<IDeviceRulesServiceClient>>(), Nothing<IServiceClientProvider<IStateSynchronizer>>(),
                NullLogger<UserDetailPageViewModel>.Instance, keys);

            // The selected user is Max himself, so the page shows his own detail.
            await page.InitializeAsync(new NavigationParameters { { "SelectedUserId", (await users.GetCurrentUserAsync()).UserId } });

            Assert.True(page.CanAddNewFingerprint);
        }

        [Fact]
        public async Task InvitedUserPullingTheLogsOfASystemWhoseOwnerShowsThemIsNotToldTheyAreOff()
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            // Ida sets IsAccessLogEnabled on herself, as owner, before Max joins.
            await Users(ida, idaState).UpdateAdminUserAsync((await Users(ida, idaState).GetCurrentUserAsync()).UserId, new CreateOrUpdateUserDTO { IsAccessLogEnabled = true });
            var (max, maxState) = await InvitedUserAsync(ida, idaState);
            var baseServices = DispatchProxy.Create<IBaseServices, StateOf>();
            ((StateOf)(object)baseServices).State = maxState;
            // The access log client is a Nothing proxy, so what the test looks at is the page's
            // decision about the empty text.
            var page = new LogsPageViewModel(Nothing<IUserInteractionService>(), baseServices, new LocalModeJobTests.Provided<IUserServiceClient>(Users(max, maxState)),
                new LocalModeJobTests.Provided<IAccessLogServiceClient>(Nothing<IAccessLogServiceClient>()), NullLogger<LogsPageViewModel>.Instance);

            // The private RefreshDataAsync is called by reflection so that the page sets
            // EmptyText.
            await (Task)typeof(LogsPageViewModel).GetMethod("RefreshDataAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);

            Assert.NotEqual(Translations.AccessLogDisabled, page.EmptyText);
        }

        /// <summary>Ida's device client, with a controller created in her system.</summary>
        private static async Task<DeviceServiceClientBionyxMode> ControllerAsync(IDataAccess ida, AppStateService idaState)
        {
            // Only the data access, a fresh cache and Ida's state are real here.
            var devices = new DeviceServiceClientBionyxMode(ida, idaState, new CachingService(new MemoryCache(), idaState), NullLoggerFactory.Instance, Nothing<IEncryptionKeyProvider>(),
                Nothing<IEncryptedCommandsServiceClient>(), Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<IServiceClientProvider<ISystemServiceClient>>());
            // Only the controller is created, and the test requires the cloud to report success.
            Assert.True(await devices.CreateCombinationDeviceAsync(new CreateCombinationDeviceDTO
            {
                OwningChallenge = "challenge",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = "4500200125260001", Name = "Controller", DeviceType = DeviceTypeEnum.DLineController, NumOfRelays = 2 } },
            }));
            return devices;
        }

        /// <summary>Ida invites Max as a user with the app, and he accepts on a phone of his own.</summary>
        private async Task<(IDataAccess, AppStateService)> InvitedUserAsync(IDataAccess ida, AppStateService idaState)
        {
            // Max is invited as a LockUser. The invitation id comes back quoted and is trimmed
            // before parsing.
            Guid invitation = Guid.Parse((await new InvitationServiceClientBionyxMode(ida, idaState, Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<IServiceClientProvider<ISystemServiceClient>>())
                .SendInvitationSecureAsync(new InviteUserDTO { InvitationId = Guid.NewGuid(), InvitedEmail = "max@example.org", InvitedUserRole = UserRole.LockUser })).Trim('"'));
            var (max, maxState) = await PhoneAsync("max@example.org");
            maxState.CurrentSystemId = idaState.CurrentSystemId;
            // The acceptance result is not checked here; the tests that use this helper show
            // whether Max joined.
            await new InvitationServiceClientBionyxMode(max, maxState, Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<IServiceClientProvider<ISystemServiceClient>>())
                .AcceptInvitationAsync(invitation, "de", "phone-2");
            return (max, maxState);
        }

        /// <summary>Page services that give the phone's app state alone.</summary>
        public class StateOf : NothingProxy
        {
            public AppStateService State { get; set; }

            /// <summary>
            /// A property getter reaches DispatchProxy as a method named "get_" plus the property
            /// name, so this compares against "get_appStateService".
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_" + nameof(IBaseServices.appStateService) ? State : base.Invoke(targetMethod, args);
        }

        [Fact]
        public async Task SystemOwnerMayActivateAlexaOnTheDeviceDetailsPage()
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            // Ida owns her system, and the AlexaService decides using her real user client.
            var alexa = new AlexaService(new AlexaConfiguration(), new LocalModeJobTests.Provided<IUserServiceClient>(Users(ida, idaState)),
                Nothing<IServiceClientProvider<IDeviceServiceClient>>(), Nothing<ISessionStorageService>(), Nothing<IDeviceSynchronizationService>());

            Assert.True(await alexa.IsActivatingAlexaAllowedAsync());
        }

        [Fact]
        public async Task WifiChangeThroughTheCloudIsConnectedWithTheRightPasswordOnlyAndNamesTheNewNetwork()
        {
            var (ida, idaState) = await PhoneAsync("ida@example.org");
            var devices = await ControllerAsync(ida, idaState);
            using var device = FingerprintDeviceStandIn.PlugIn(new BleRadio(), new FingerprintDeviceOptions { CloudUri = new Uri(server.Urls.First()) });
            lock (device.State.Gate)
            {
                device.State.IsOnboarded = true;
                device.State.WifiSsid = "callerio-office";
                device.State.WifiConnected = true;
            }

            // The WifiRepository is real and so is Ida's device client; the onboarding command
            // service is a Nothing proxy.
            var onboarding = new DeviceOnboardingService(new WifiRepository(), Nothing<IDeviceOnboardingCommandService>(), new LocalModeJobTests.Provided<IDeviceServiceClient>(devices), NullLogger<DeviceOnboardingService>.Instance);
            // Each change first expects InProgress from the start call, then reads the connection
            // state once.
            async Task<WifiState> ChangeAsync(string password)
            {
                var wifi = new WifiSettings { Ssid = "callerio-guest", Password = password };
                Assert.Equal(WifiState.InProgress, await onboarding.StartConnectDeviceAsync(null, wifi, true, false, "4500200125260001"));
                return await onboarding.GetConnectionstateAsync(null, wifi, true, false, "4500200125260001");
            }

            // The test expects "guest-5678" to connect, and the cloud must then report
            // callerio-guest as the device's network.
            Assert.Equal(WifiState.Connected, await ChangeAsync("guest-5678"));
            Assert.Equal("callerio-guest", (await devices.GetWifiConnectionInfoAsync("4500200125260001")).Ssid);
            // A different password must leave the device not connected.
            Assert.Equal(WifiState.NotConnected, await ChangeAsync("wrong-password"));
        }

        /// <summary>
        /// A phone of its own, with the user signed in (as the sign-in stand-in describes the user)
        /// and onboarded, in the user's own system.
        /// </summary>
        private async Task<(IDataAccess, AppStateService)> PhoneAsync(string email)
        {
            // The app state stores preferences through a PreferencesProxy, so each phone keeps its
            // own state.
            var appState = new AppStateService(DispatchProxy.Create<IPreferenceStorageService, PreferencesProxy>());
            var authentication = DispatchProxy.Create<IAuthenticationService, SignedInAs>();
            // SignIn creates the user's object id and token. The token is what every request from
            // this phone carries.
            Guid objectId = ((SignedInAs)(object)authentication).SignIn(email);
            // An empty array is passed for the pinned CA certificate hashes.
            var httpClients = new HttpClientSingletonProvider(authentication, new ApiVersioningService(), new CertPinningConfiguration { CaCertificateHashes = Array.Empty<string>() });
            var dataAccess = new DataAccess(httpClients, new DataAccessConfiguration { ApplicationApiBackendUri = backend }, NullLogger<DataAccess>.Instance,
                new DataAccessPostErrorActionService(new CachingService(new MemoryCache(), appState)), new PolicyService());
            // The active user is set before onboarding. OnboardUserAsync returns the user's own
            // system, which becomes the current system.
            appState.SetActiveUser(objectId);
            appState.CurrentSystemId = (await Users(dataAccess, appState).OnboardUserAsync("de")).OwnSystemId;
            return (dataAccess, appState);
        }

        /// <summary>
        /// Each call builds a new client with its own MemoryCache, so nothing cached by one call is
        /// seen by the next.
        /// </summary>
        private static UserServiceClientBionyxMode Users(IDataAccess dataAccess, AppStateService appState) =>
            new UserServiceClientBionyxMode(dataAccess, Nothing<IAuthenticationService>(), new CachingService(new MemoryCache(), appState), NullLogger<UserServiceClientBionyxMode>.Instance, new DataAccessConfiguration(), appState);

        private static T Nothing<T>() => DispatchProxy.Create<T, NothingProxy>();

        /// <summary>
        /// A user signed in with an unsigned token of the user's object id, address and name.
        /// </summary>
        public class SignedInAs : NothingProxy
        {
            /// <summary>
            /// Stays null until SignIn sets it.
            /// </summary>
            private string token;

            public Guid SignIn(string email)
            {
                Guid objectId = Guid.NewGuid();
                token = UnsignedToken(objectId, email, email.Split('@')[0]);
                return objectId;
            }

            /// <summary>
            /// Calls are matched by method name alone: GetUserContext returns the token, cached
            /// sign-in reports success, and IsUserLoggedIn is true. Anything else goes to
            /// NothingProxy.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
            {
                nameof(IAuthenticationService.GetUserContext) => new UserContext { AccessToken = token },
                nameof(IAuthenticationService.TrySignInFromCacheAsync) => Task.FromResult(AuthenticationResultEnum.Success),
                nameof(IAuthenticationService.IsUserLoggedIn) => true,
                _ => base.Invoke(targetMethod, args),
            };
        }
    }
}
