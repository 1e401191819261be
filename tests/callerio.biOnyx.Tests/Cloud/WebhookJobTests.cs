/*
 * Runs the cloud-mode webhook and access-log jobs against a cloud API server started for each
 * test. xUnit makes a new instance for every test, so InitializeAsync starts the server, signs in
 * a user, onboards a system with one controller and switches on third-party integration, and
 * DisposeAsync stops the server afterwards. The tests then drive the webhook and log view models
 * and the service clients over HTTP. Collaborators a test does not need are DispatchProxy objects:
 * NothingProxy returns defaults, SignedInProxy supplies the token and PreferencesProxy keeps a
 * dictionary. Private view-model steps such as OnSaveAsync are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.Authentication.ThirdParty;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.AccessLog;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.NotificationApi;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Logs;
using callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.EditExternal;
using callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi;
using callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyBase;
using callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Helpers.HelperTypes;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using callerio.biOnyx.Shared.Models.Encryption.Enricher;
using callerio.biOnyx.Shared.Models.Extensions;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog;
using callerio.biOnyx.Tests.Core;
using CloudApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials.Interfaces;
using Xunit;
using HttpMethod = callerio.biOnyx.Shared.Models.DTO.ThirdParty.HttpMethod;

namespace callerio.biOnyx.Tests.Cloud
{
    /// <summary>
    /// Webhook and access log jobs of cloud mode: the webhook pages' view models and the app's own
    /// cloud clients against the cloud API stand-in on a free port of 127.0.0.1, for a signed-in administrator
    /// whose system has a controller and the smart-home connection switched on.
    /// </summary>
    public sealed class WebhookJobTests : IAsyncLifetime
    {
        /// <summary>
        /// Serial number of the controller that InitializeAsync creates. Webhooks, the access point
        /// and the log entry all refer to that device by this id, so they must use the same value.
        /// </summary>
        private const string DeviceId = "1234567890123456";

        /// <summary>
        /// Every field below is set in InitializeAsync and used by the tests of the same instance.
        /// None of them is shared between tests.
        /// </summary>
        private WebApplication server;
        private IAuthenticationService authentication;
        private AppStateService appState;
        private IDataAccess dataAccess;
        private FunctionWebhookServiceClientBionyxMode webhooks;
        private SystemServiceClientBionyxMode systems;
        private DeviceServiceClientBionyxMode devices;
        /// <summary>
        /// Taken from the onboarding response and also written to appState.CurrentSystemId, so the
        /// clients and the raw paths address the same system.
        /// </summary>
        private Guid systemId;
        private HttpClientSingletonProvider httpClients;
        private DataAccessConfiguration configuration;
        private CachingService caching;
        private UserServiceClientBionyxMode users;

        [Fact]
        public async Task OwnWebhookIsSavedListedAndReadBackWithItsDeviceAndToken()
        {
            var created = Page<WebhookDetailPageViewModel>();
            // Empty navigation parameters open the page for a new webhook. Passing a summary
            // instead opens an existing one, as the read-back below does.
            await created.InitializeAsync(new NavigationParameters());
            created.FunctionName = "Garage";
            created.Webhook.Definition.Url = "https://hub.example.org/garage";
            created.AccessToken = "token-1";
            // The device arrives as the "ActorDeviceId" navigation parameter. The name "Front
            // door" matches the device created in InitializeAsync, and the read-back expects it as
            // DeviceName.
            created.OnNavigatedTo(new NavigationParameters { { "ActorDeviceId", new DeviceOverviewDTO { Id = DeviceId, Name = "Front door" } } });
            await SaveAsync(created);

            // Single fails unless exactly one webhook created by the app was stored, so a second
            // save would also fail the test.
            var own = (await webhooks.EnumerateFunctionWebhookAsync()).WhereOwnFunctionWebhooks().Single();
            var read = Page<WebhookDetailPageViewModel>();
            // The stored summary is handed over under the same key the app uses, so the page loads
            // the webhook back from the server.
            await read.InitializeAsync(new NavigationParameters { { "InternalFunctionWebhookSummaryDTOObject", own } });

            // Comparing one tuple checks the function name, the device name and the token
            // together.
            Assert.Equal(("Garage", "Front door", "token-1"), (read.FunctionName, read.DeviceName, read.AccessToken));
        }

        [Fact]
        public async Task WebhookWithInvalidUrlIsNotStored()
        {
            var created = Page<WebhookDetailPageViewModel>();
            await created.InitializeAsync(new NavigationParameters());
            created.FunctionName = "Garage";
            // The URL has no scheme. The test expects the save to store nothing, and it checks
            // only the server's list, not how the refusal is reported.
            created.Webhook.Definition.Url = "hub.example.org/garage";
            created.OnNavigatedTo(new NavigationParameters { { "ActorDeviceId", new DeviceOverviewDTO { Id = DeviceId } } });
            await SaveAsync(created);

            Assert.Empty(await webhooks.EnumerateFunctionWebhookAsync());
        }

        [Fact]
        public async Task ThirdPartyWebhookIsListedEditedAndDeletedOnItsRequest()
        {
            // The third party registers its client and webhook with the cloud for the administrator.
            string clients = $"System/{systemId}/thirdParty/client";
            // This goes through the raw DataAccess with the same signed-in token, posting to the
            // third-party routes directly, because no service client is used for them.
            var client = await dataAccess.PostWithResultAsync<ThirdPartyClientDTO, ThirdPartyClientDTO>(clients, new ThirdPartyClientDTO { ClientName = "Home Hub" });
            // The webhook is registered under the new client. It uses NoAuthenticationMethodDTO,
            // so it carries no credentials.
            await dataAccess.PostAsync($"{clients}/{client.ClientId}/function-webhooks", new InternalFunctionWebhookDTO
            {
                FunctionName = "Gate",
                ActorDeviceId = DeviceId,
                Definition = new FunctionWebhookDefinitionDTO { Method = HttpMethod.Post, Url = "https://hub.example.org/gate", SecurityLevel = CallSecurityLevel.TlsWithCACheck, Authentication = new NoAuthenticationMethodDTO() },
            });

            // WhereExternalFunctionWebhooks keeps only the webhooks that third parties registered.
            // Their ThirdPartyClientId leads back to the client name checked on the next line.
            var listed = (await webhooks.EnumerateFunctionWebhookAsync()).WhereExternalFunctionWebhooks().Single();
            Assert.Equal("Home Hub", (await systems.GetThirdPartyClientsAsync(systemId)).Single(c => c.ClientId == listed.ThirdPartyClientId).ClientName);
            var edit = Page<EditExternalWebhookPageViewModel>();
            await edit.InitializeAsync(new NavigationParameters { { "InternalFunctionWebhookSummaryDTOObject", listed } });
            // Only the symbol changes. The Single in the next assertion also proves that the save
            // updated the webhook rather than adding a second one.
            edit.Symbol = FunctionWebhookSymbol.Gate;
            await SaveAsync(edit);
            Assert.Equal(FunctionWebhookSymbol.Gate, (await webhooks.EnumerateFunctionWebhookAsync()).Single().Symbol);

            // When the third party deletes its webhook, the webhook stays in the app's list marked
            // DeleteRequested. Only the app's own DeleteFunctionWebhookAsync removes it, which the
            // last two lines check.
            await dataAccess.DeleteAsync($"{clients}/{client.ClientId}/function-webhooks/{listed.FunctionWebhookId}");
            var requested = (await webhooks.EnumerateFunctionWebhookAsync()).Single();
            Assert.Equal(FunctionWebhookSummaryDTO.ModificationStateEnum.DeleteRequested, requested.IsModificationRequested());
            await webhooks.DeleteFunctionWebhookAsync(requested.FunctionWebhookId);
            Assert.Empty(await webhooks.EnumerateFunctionWebhookAsync());
        }

        [Fact]
        public async Task AppWrittenAccessLogIsListedForItsUserWithItsAccessPointAndDeletedWithAll()
        {
            // The entry the app writes after running a function, encrypted for the system key (an
            // RSA key stands for it here).
            await dataAccess.PostAsync($"System/{systemId}/AccessPoint/configure", new AccessPointCreationAndConfigurationDTO { Name = "Entrance", AccessPointType = AccessPointTypeEnum.Entrance, IdentificationDeviceIds = { DeviceId } });
            // This key pair serves as the system key that the log entry is encrypted for and
            // decrypted with.
            RsaKeyPair pair = RsaKeyGeneration.SetupRsaPublicKey();
            // DispatchProxy.Create needs a parameterless constructor, so the RSA provider is set
            // on the proxy afterwards. It must be set before any call other than
            // InitKeyProviderAsync.
            var keys = DispatchProxy.Create<IEncryptionKeyProvider, SystemKeyProxy>();
            ((SystemKeyProxy)(object)keys).Key = new SimpleRsaKeyProvider(pair.PublicKey, pair.PrivateKey);
            // The entry is written for the signed-in user, so ParseLogForUserAsync below looks up
            // that same user.
            Guid userId = (await users.GetCurrentUserAsync()).UserId;
            // The details assertion expects "Door" as the function name and this user's name from
            // this entry.
            var entry = AccessLogBuilder.BuildRelayAccessLog(12, "Door<op>Open", userId, "Erika Muster");
            // The entry is serialized as JSON, turned into UTF-8 bytes and encrypted by
            // CryptoEnricher for this device's access log. The resulting blob is sent
            // base64-encoded.
            byte[] blob = new CryptoEnricher(keys, EncryptionDataProvider.CreateForAccessLog(DeviceId), NullLogger<CryptoEnricher>.Instance).CreateBlob(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(entry)));
            await systems.CreateEncryptedLogAsync(new CreateEnryptedLogDTO { DeviceId = DeviceId, EncryptedLog = Convert.ToBase64String(blob) });

            // As the logs page lists a user's entries and opens one.
            var good = new GoodNaturedDataAccess(httpClients, configuration, NullLogger<DataAccess>.Instance, new DataAccessPostErrorActionService(caching), new PolicyService());
            var logs = new AccessLogServiceClientBionyxMode(NullLoggerFactory.Instance, keys, devices, Nothing<IAccessPropertyServiceClient>(), users, systems, Nothing<IFunctionServiceClient>(), good);
            // DateTime.MaxValue as the time bound takes in every stored entry. Single asserts that
            // the one posted entry is the only one.
            LogOverviewDTO listed = await logs.ParseLogForUserAsync(userId, (await logs.GetRawLogDtosForSystemAsync(DateTime.MaxValue)).Single());
            // The details carry the access point name. It is found through the access point
            // configured above with this DeviceId.
            LogOverviewDTO details = await logs.ParseLogForLogDetailsAsync(listed.DeviceId, listed.EventTime, listed, listed.IsAlexaRoutineNotification, listed.IsSmartHomeConnectionCall);
            Assert.Equal(("Door", "Erika Muster", "Entrance"), (details.FunctionName, details.UserInfo.Name, details.AccessPointName));

            // After deleting every log of the system, the same unbounded query must come back
            // empty.
            await systems.DeleteAccessLogsForSystemAsync(systemId);
            Assert.Empty(await logs.GetRawLogDtosForSystemAsync(DateTime.MaxValue));
        }

        /// <summary>
        /// Logs paged to their end can be paged again once pulled to refresh, as the refresh starts
        /// over from the newest entry.
        /// </summary>
        [Fact]
        public async Task LogsPulledAfterPagingToTheirEndCanBePagedAgain()
        {
            Guid userId = (await users.GetCurrentUserAsync()).UserId;
            // Switches on access logging for the signed-in user before the logs page is opened for
            // that user.
            await users.UpdateAdminUserAsync(userId, new CreateOrUpdateUserDTO { IsAccessLogEnabled = true });
            // The base services proxy only needs to hand out this test's appState.
            var baseServices = DispatchProxy.Create<IBaseServices, PermissionAndWifiJobTests.StateOf>();
            ((PermissionAndWifiJobTests.StateOf)(object)baseServices).State = appState;
            var good = new GoodNaturedDataAccess(httpClients, configuration, NullLogger<DataAccess>.Instance, new DataAccessPostErrorActionService(caching), new PolicyService());
            // No key provider is given. The test checks paging flags only, not the log contents.
            var logs = new AccessLogServiceClientBionyxMode(NullLoggerFactory.Instance, Nothing<IEncryptionKeyProvider>(), devices, Nothing<IAccessPropertyServiceClient>(), users, systems, Nothing<IFunctionServiceClient>(), good);
            var page = new LogsPageViewModel(Nothing<IUserInteractionService>(), baseServices, new LocalModeJobTests.Provided<IUserServiceClient>(users),
                new LocalModeJobTests.Provided<IAccessLogServiceClient>(logs), NullLogger<LogsPageViewModel>.Instance);

            // HandleOnNavigatedToAsync is private, so it is invoked by reflection with the user id
            // under "SelectedUserId". The Task it returns is awaited.
            await (Task)typeof(LogsPageViewModel).GetMethod("HandleOnNavigatedToAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { new NavigationParameters { { "SelectedUserId", userId } } });
            // One page load reaches the end, so HasMore turns false. The refresh must then set it
            // back to true.
            await ((ICommandAdapter)page.LoadMoreCommand).ExecuteAsync(null);
            Assert.False(page.HasMore);
            await ((ICommandAdapter)page.RefreshCommand).ExecuteAsync(null);

            Assert.True(page.HasMore);
        }

        /// <summary>
        /// A webhook run that brings back no status code (the device gave no answer) counts as failed.
        /// </summary>
        [Fact]
        public async Task WebhookRunWithoutStatusCodeCountsAsFailed()
        {
            var alerts = new StatusCodeAlertService(Nothing<IUserInteractionService>(), Nothing<Xamarin.Essentials.Interfaces.IMainThread>());

            // A run whose status-code delegate returns null must give false. The alert service
            // gets only NothingProxy collaborators, so nothing is shown.
            Assert.False(await alerts.TryExecuteAndShowAlertOnErrorAsync(() => Task.FromResult<int?>(null)));
        }

        /// <summary>
        /// The order matters. The server must be running before the clients call it, the active
        /// user must be set before the user client is built, and the system id from onboarding must
        /// be current before the device and the integration are posted to it.
        /// </summary>
        public async Task InitializeAsync()
        {
            var backend = CloudJobTests.FreeBackend();
            server = CloudApiServer.Create(backend.ToString());
            await server.StartAsync();

            // The app state keeps its preferences in a PreferencesProxy, which lives in memory for
            // this test instance only.
            appState = new AppStateService(DispatchProxy.Create<IPreferenceStorageService, PreferencesProxy>());
            authentication = DispatchProxy.Create<IAuthenticationService, SignedInProxy>();
            configuration = new DataAccessConfiguration { ApplicationApiBackendUri = backend };
            caching = new CachingService(new MemoryCache(), appState);
            // An empty list of CA certificate hashes is passed to the pinning configuration.
            httpClients = new HttpClientSingletonProvider(authentication, new ApiVersioningService(), new CertPinningConfiguration { CaCertificateHashes = Array.Empty<string>() });
            dataAccess = new DataAccess(httpClients, configuration, NullLogger<DataAccess>.Instance, new DataAccessPostErrorActionService(caching), new PolicyService());
            webhooks = new FunctionWebhookServiceClientBionyxMode(dataAccess, caching, appState);
            systems = new SystemServiceClientBionyxMode(dataAccess, appState, caching);
            devices = new DeviceServiceClientBionyxMode(dataAccess, appState, caching, NullLoggerFactory.Instance, Nothing<IEncryptionKeyProvider>(),
                Nothing<callerio.biOnyx.Mobile.Core.Services.EncryptedCommands.IEncryptedCommandsServiceClient>(), null, Nothing<IServiceClientProvider<ISystemServiceClient>>());

            // The active user is the same object id that SignedInProxy puts in its token's "oid".
            appState.SetActiveUser(SignedInProxy.ObjectId);
            users = new UserServiceClientBionyxMode(dataAccess, authentication, caching, NullLogger<UserServiceClientBionyxMode>.Instance, configuration, appState);
            // .Value throws if onboarding returns no own system, which ends the set-up before any
            // test runs.
            systemId = (await users.OnboardUserAsync("de")).OwnSystemId.Value;
            appState.CurrentSystemId = systemId;
            // Creates the controller with serial DeviceId and two relays, which the webhook and
            // access-log tests refer to.
            await dataAccess.PostAsync($"System/{systemId}/Device", new CreateCombinationDeviceDTO
            {
                OwningChallenge = "onboarding",
                CreateDeviceDTOs = { new CreateDeviceDTO { SerialNumber = DeviceId, Name = "Front door", DeviceType = DeviceTypeEnum.XLineController, FirmwareAppApiVersion = 8, NumOfRelays = 2 } },
            });
            RsaKeyPair key = RsaKeyGeneration.SetupRsaPublicKey();
            // Third-party integration is switched on with a fresh RSA key pair. The third-party
            // test needs it to register its client.
            await systems.EnabledThirdPartyIntegrationAsync(systemId, new ThirdPartyKeyDto { PublicKey = key.PublicKey, PrivateKey = key.PrivateKey });
        }

        /// <summary>
        /// Stops the server started in InitializeAsync. xUnit calls this after each test.
        /// </summary>
        public Task DisposeAsync() => server.StopAsync();

        /// <summary>
        /// A webhook page's view model with the app's cloud clients; navigation, dialogs, function
        /// runs and device rule updates do nothing here.
        /// </summary>
        private T Page<T>() where T : WebhookDetailBaseViewModel =>
            (T)Activator.CreateInstance(typeof(T), Nothing<IBaseServices>(), webhooks, Nothing<IFunctionServiceClient>(), systems, appState,
                Nothing<IUserInteractionService>(), devices, Nothing<IDeviceRulesServiceClient>(), Nothing<IStatusCodeAlertService>());

        /// <summary>
        /// OnSaveAsync is looked up on the base type, so the same helper saves both the detail page
        /// and the edit page.
        /// </summary>
        private static Task SaveAsync(WebhookDetailBaseViewModel page) =>
            (Task)typeof(WebhookDetailBaseViewModel).GetMethod("OnSaveAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);

        /// <summary>
        /// Casts the proxy made by the non-generic overload below to the requested interface.
        /// </summary>
        private static T Nothing<T>() => (T)Nothing(typeof(T));

        /// <summary>
        /// An unsigned token with the user's object id, address and name, as the sign-in stand-in makes it.
        /// </summary>
        internal static string UnsignedToken(Guid objectId, string email, string name) => "e30." + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
            $"{{\"oid\":\"{objectId}\",\"emails\":[\"{email}\"],\"name\":\"{name}\"}}")).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".x";

        /// <summary>
        /// Each call makes a new NothingProxy, so nested interfaces get fresh do-nothing objects.
        /// </summary>
        private static object Nothing(Type type) => DispatchProxy.Create(type, typeof(NothingProxy));

        /// <summary>
        /// The system key: an RSA key pair that needs no loading.
        /// </summary>
        public class SystemKeyProxy : DispatchProxy
        {
            /// <summary>
            /// Set after DispatchProxy.Create has made the proxy. Until it is set, every forwarded
            /// call has no target.
            /// </summary>
            public IEncryptionKeyProvider Key { get; set; }

            /// <summary>
            /// InitKeyProviderAsync completes at once without loading anything. Every other member
            /// is invoked on Key with the same arguments.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IEncryptionKeyProvider.InitKeyProviderAsync) ? Task.CompletedTask : targetMethod.Invoke(Key, args);
        }

        /// <summary>
        /// The signed-in administrator as the sign-in stand-in describes her: an unsigned token with
        /// her object id, address and name.
        /// </summary>
        public class SignedInProxy : NothingProxy
        {
            /// <summary>
            /// Static, so every test in the process signs in as the same object id. InitializeAsync
            /// also uses it as the active user.
            /// </summary>
            public static readonly Guid ObjectId = Guid.NewGuid();

            /// <summary>
            /// Built once from ObjectId, so the token's "oid" always matches the active user.
            /// </summary>
            private static readonly string Token = UnsignedToken(ObjectId, "erika.muster@example.org", "Erika Muster");

            /// <summary>
            /// Only these three members answer as a signed-in session. Any other member falls back
            /// to NothingProxy's default results.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
            {
                nameof(IAuthenticationService.GetUserContext) => new UserContext { AccessToken = Token },
                nameof(IAuthenticationService.TrySignInFromCacheAsync) => Task.FromResult(AuthenticationResultEnum.Success),
                nameof(IAuthenticationService.IsUserLoggedIn) => true,
                _ => base.Invoke(targetMethod, args),
            };
        }

        /// <summary>
        /// Preferences kept in memory: what is set under a key is got back, else the given default.
        /// </summary>
        public class PreferencesProxy : DispatchProxy
        {
            /// <summary>
            /// One dictionary per proxy, so preferences are not shared between test instances.
            /// </summary>
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Every member is assumed to take the key as its first argument.
                string key = (string)args[0];
                if (targetMethod.Name.StartsWith("Set", StringComparison.Ordinal))
                {
                    values[key] = args[1];
                }
                else if (targetMethod.Name.StartsWith("Remove", StringComparison.Ordinal))
                {
                    values.Remove(key);
                }

                // Non-void calls return the stored value, or else the second argument as the
                // default, or null if there is none. For example, Get("a", 5) returns 5 until
                // Set("a", 7) has run, and then returns 7.
                return targetMethod.ReturnType == typeof(void) ? null : values.TryGetValue(key, out object value) ? value : args.ElementAtOrDefault(1);
            }
        }

        /// <summary>
        /// An interface whose members do nothing: tasks complete with default results, interfaces
        /// are again such objects, other values are their defaults.
        /// </summary>
        public class NothingProxy : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Type type = targetMethod.ReturnType;
                // Plain Task members complete at once, so callers can await them.
                if (type == typeof(Task))
                {
                    return Task.CompletedTask;
                }

                // For Task<T> the result is default(T): for Task<bool> a false result, for a
                // reference type null.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    Type result = type.GetGenericArguments()[0];
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
                }

                // An interface result is another NothingProxy, so chained calls keep working.
                // Value types get their default, and void or class results give null.
                return type.IsInterface ? Nothing(type) : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }

        /// <summary>
        /// A webhook tile on a phone without haptic feedback runs its webhook through the status
        /// alert service, with no connection error.
        /// </summary>
        [Fact]
        public async Task WebhookTileWithoutHapticFeedbackRunsItsWebhook()
        {
            // Both proxies record the names of the members called on them.
            var (interaction, alerts) = (Recording<IUserInteractionService>(), Recording<IStatusCodeAlertService>());
            // The webhook summary with a null haptic feedback is the case the test covers. The
            // recording alert service is passed by name.
            var tile = new FunctionViewModel(new InternalFunctionWebhookSummaryDTO { FunctionId = 5, FunctionName = "Garage" }, DeviceOnlineStatus.Online, null,
                Nothing<IFunctionServiceClient>(), (IUserInteractionService)interaction, statusAlertService: (IStatusCodeAlertService)alerts);

            // The command runs through ICommandAdapter, so the test awaits the whole run.
            await ((ICommandAdapter)tile.FunctionCommand).ExecuteAsync(null);

            // Exactly one call was made on the alert service, and it was
            // TryExecuteAndShowAlertOnErrorAsync.
            Assert.Equal(nameof(IStatusCodeAlertService.TryExecuteAndShowAlertOnErrorAsync), Assert.Single(alerts.Calls));
            // No user interaction took place, so no connection-error dialog was shown.
            Assert.Empty(interaction.Calls);
        }

        /// <summary>
        /// The function list builds a webhook tile from the encrypted webhook without a status
        /// alert service; that tile cannot run, rather than failing with a connection error.
        /// </summary>
        [Fact]
        public void EncryptedWebhookTileWithoutStatusAlertsCannotRun()
        {
            // This constructor takes the encrypted webhook and no status alert service.
            var tile = new FunctionViewModel(new EncryptedFunctionWebhookDTO { FunctionId = 5, FunctionName = "Garage" }, Nothing<IFunctionServiceClient>(),
                Nothing<IUserInteractionService>(), Nothing<IHapticFeedback>());

            Assert.False(tile.FunctionCommand.CanExecute(null));
        }

        /// <summary>
        /// The proxy implements T but is returned as RecordingProxy, so the test can read Calls.
        /// Callers cast it back to T.
        /// </summary>
        private static RecordingProxy Recording<T>() => (RecordingProxy)(object)DispatchProxy.Create<T, RecordingProxy>();

        /// <summary>
        /// A <see cref="NothingProxy"/> that notes the names of the members called.
        /// </summary>
        public class RecordingProxy : NothingProxy
        {
            /// <summary>
            /// Records calls made directly on this proxy only. Interface results come from plain
            /// NothingProxy objects, so calls on them are not recorded.
            /// </summary>
            public List<string> Calls { get; } = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name);
                return base.Invoke(targetMethod, args);
            }
        }

        /// <summary>A notification webhook to a plain http address passes with the Http level and is refused with the TLS level that checks the CA.</summary>
        [Theory]
        [InlineData(CallSecurityLevel.Http, true)]
        [InlineData(CallSecurityLevel.TlsWithCACheck, false)]
        public async Task NotificationWebhookToAnHttpAddressTakesTheHttpLevel(CallSecurityLevel level, bool valid)
        {
            // The systems client and appState are real, and every other collaborator is a
            // NothingProxy.
            var page = new NotificationDetailPageViewModel(Nothing<IBaseServices>(), Nothing<INotificationHookServiceClient>(), systems, appState, Nothing<IThirdPartyAuthenticationService>(), Nothing<IDeviceRulesServiceClient>(), Nothing<IEventAggregator>())
            {
                Webhook = new NotificationHookDto { Definition = new NotificationHookDefinitionDto { Url = "http://hub.example.org/events", SecurityLevel = level } },
            };
            // AdditionalValidationsAsync is private and is invoked by reflection for the http URL
            // at the given security level.
            var response = await (Task<ValidationResponse>)typeof(NotificationDetailPageViewModel).GetMethod("AdditionalValidationsAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);
            Assert.Equal(valid, response.Successful);
        }
    }
}
