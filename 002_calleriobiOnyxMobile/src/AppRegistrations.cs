/*
 * Sets up the app's dependency injection in two stages.
 * RegisterServicesNeededBeforePrismAndXamarinFormsInitialized fills a
 * Microsoft.Extensions.DependencyInjection collection, and RegisterLogging builds the logger
 * providers from that collection's TestConfiguration and preference store. RegisterTypes fills the
 * Prism DryIoc registry. It first blocks on RegisterEnvironmentSettingsAsync, which merges the
 * loaded environment's test settings into the container's TestConfiguration, and then registers
 * views, links and services. Most backend clients have a BionyxMode class and a LocalMode class,
 * each registered by class; the interface defaults to BionyxMode, and a ServiceClientProvider
 * singleton is built over both classes.
 */
using DryIoc;
using Newtonsoft.Json;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Alexa;
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Authentication.ThirdParty;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.DataAccess.Location;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.DataAccess.Wifi;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.ExternalLinks;
using callerio.biOnyx.Mobile.Core.FirstSteps;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Mobile.Core.AppLifecycle;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.ImageProvider;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.JsonRpcChannelClientProvider;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.PlatformServices.VersionCheck;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.ClientSecret;
using callerio.biOnyx.Mobile.Core.Security.EndToEnd;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.AccessLog;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty.Assignment;
using callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing;
using callerio.biOnyx.Mobile.Core.Services.BleCentral;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.Enrollment;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.KeyRecovery;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.Services.Notification;
using callerio.biOnyx.Mobile.Core.Services.NotificationApi;
using callerio.biOnyx.Mobile.Core.Services.PushNotification;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Core.Services.Security;
using callerio.biOnyx.Mobile.Core.Services.Support;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.SessionStorage;
using callerio.biOnyx.Mobile.Core.SharedDocumentChannelClientProvider;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.UserInteraction.UserDialog;
using callerio.biOnyx.Mobile.Core.UserSettings;
using callerio.biOnyx.Mobile.FormsServices.Alexa;
using callerio.biOnyx.Mobile.FormsServices.ApplicationInfo;
using callerio.biOnyx.Mobile.FormsServices.BackgroundWorker;
using callerio.biOnyx.Mobile.FormsServices.DeviceDelete;
using callerio.biOnyx.Mobile.FormsServices.DeviceReplacement;
using callerio.biOnyx.Mobile.FormsServices.DeviceReset;
using callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.Environment;
using callerio.biOnyx.Mobile.FormsServices.Essentials;
using callerio.biOnyx.Mobile.FormsServices.ExternalLinks;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;
using callerio.biOnyx.Mobile.FormsServices.GlobalCommands;
using callerio.biOnyx.Mobile.FormsServices.ImageProvider;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Mobile.FormsServices.IotDeviceStatus;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.FormsServices.Notification;
using callerio.biOnyx.Mobile.FormsServices.PreferredLanguage;
using callerio.biOnyx.Mobile.FormsServices.QrCodeImage;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.FormsServices.Restore;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using callerio.biOnyx.Mobile.FormsServices.Support;
using callerio.biOnyx.Mobile.FormsServices.TemplateSharing;
using callerio.biOnyx.Mobile.FormsServices.ThirdParty;
using callerio.biOnyx.Mobile.FormsServices.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.UserInteraction.UserDialog;
using callerio.biOnyx.Mobile.FormsServices.UserSettings;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.FormsServices.TimeSchedule;
using callerio.biOnyx.Mobile.Views;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.SelectIcon;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPoint;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPropertyType;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseFinger;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.EnrollmentHint;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollment;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentFailed;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentFailedDuplicateFound;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentSuccess;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.MoveToAccessPoint;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.AccessProperty.Manage;
using callerio.biOnyx.Mobile.Views.AccessProperty.Manage.AssignedFunctions;
using callerio.biOnyx.Mobile.Views.Dashboard.Components;
using callerio.biOnyx.Mobile.Views.Dashboard.FirstSteps;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview;
using callerio.biOnyx.Mobile.Views.Device.ChangeDeviceConnection;
using callerio.biOnyx.Mobile.Views.Device.DeviceFunction;
using callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail;
using callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments;
using callerio.biOnyx.Mobile.Views.Device.DeviceNotConnectable;
using callerio.biOnyx.Mobile.Views.Device.DeviceRestore;
using callerio.biOnyx.Mobile.Views.Device.Details;
using callerio.biOnyx.Mobile.Views.Device.Edit;
using callerio.biOnyx.Mobile.Views.Device.Information;
using callerio.biOnyx.Mobile.Views.Device.Information.ConnectedDevices;
using callerio.biOnyx.Mobile.Views.Device.Reconnect;
using callerio.biOnyx.Mobile.Views.Device.Search;
using callerio.biOnyx.Mobile.Views.Device.Signaling;
using callerio.biOnyx.Mobile.Views.Device.Update;
using callerio.biOnyx.Mobile.Views.Device.WifiSettings;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard;
using callerio.biOnyx.Mobile.Views.Invitation.ConfirmInvitation;
using callerio.biOnyx.Mobile.Views.Invitation.EnterInvitation;
using callerio.biOnyx.Mobile.Views.Onboarding;
using callerio.biOnyx.Mobile.Views.Onboarding.AccountRequired;
using callerio.biOnyx.Mobile.Views.Onboarding.ActivateActorCommissioningMode;
using callerio.biOnyx.Mobile.Views.Onboarding.AddToAccessPoint;
using callerio.biOnyx.Mobile.Views.Onboarding.AvailableNetworks;
using callerio.biOnyx.Mobile.Views.Onboarding.ComfortModeRequired;
using callerio.biOnyx.Mobile.Views.Onboarding.ConnectedDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork;
using callerio.biOnyx.Mobile.Views.Onboarding.ConnectWithKnownWifi;
using callerio.biOnyx.Mobile.Views.Onboarding.DeviceCurrentlyBeingReset;
using callerio.biOnyx.Mobile.Views.Onboarding.DeviceNotInRange;
using callerio.biOnyx.Mobile.Views.Onboarding.EnterWifiPassword;
using callerio.biOnyx.Mobile.Views.Onboarding.ErrorInfo;
using callerio.biOnyx.Mobile.Views.Onboarding.InviteElectrician;
using callerio.biOnyx.Mobile.Views.Onboarding.InvalidOsVersion;
using callerio.biOnyx.Mobile.Views.Onboarding.LocalModeDeviceInfo;
using callerio.biOnyx.Mobile.Views.Onboarding.LocalModeInitializeDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.LocalModeStart;
using callerio.biOnyx.Mobile.Views.Onboarding.NameDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.NameLocation;
using callerio.biOnyx.Mobile.Views.Onboarding.NoConnectionToFingerprint;
using callerio.biOnyx.Mobile.Views.Onboarding.OnboardingSuccess;
using callerio.biOnyx.Mobile.Views.Onboarding.Restore;
using callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup;
using callerio.biOnyx.Mobile.Views.Onboarding.ScanWifi;
using callerio.biOnyx.Mobile.Views.Onboarding.SearchDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.SelectDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.SetupChoice;
using callerio.biOnyx.Mobile.Views.Onboarding.Welcome;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard.LocalMode;
using callerio.biOnyx.Mobile.Views.Onboarding.WifiNetworkRequired;
using callerio.biOnyx.Mobile.Views.ConfirmEmail;
using callerio.biOnyx.Mobile.Views.SystemChoice;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Shared.DateProvider;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Plugin.Popups;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile
{
    public static partial class AppRegistrations
    {
        /// <summary>
        /// Must run on the collection before the provider handed to RegisterLogging is built.
        /// RegisterLogging reads TestConfiguration and IPreferenceStorageService from that provider
        /// and uses both without null checks, so leaving either registration out here makes logging
        /// setup throw.
        /// </summary>
        public static void RegisterServicesNeededBeforePrismAndXamarinFormsInitialized(this IServiceCollection services)
        {
            //Configuration
            // One instance, so the provider that RegisterLogging reads and the app's container share it.
            services.AddSingleton(new TestConfiguration());
            // This is the same interface-to-class pair as the fallback in RegisterTypes. A caller
            // may pass an instance built from this collection into RegisterTypes, and then both
            // containers hand out one preference store instead of two.
            services.AddSingleton<IPreferenceStorageService, PreferenceStorageService>();
            // RegisterTypes registers no IEnvironmentSettingsManager of its own before
            // RegisterEnvironmentSettingsAsync resolves it from the Prism container at the very
            // start of the load.
            services.AddSingleton<IEnvironmentSettingsManager, EnvironmentSettingsManager>();

            //Security           
            services.AddSingleton<IEncryptionKeyProvider, SystemKeyProvider>();

            // ISecureStorageService, IBackupKeyHandlingService, ISystemKeyHandlingService,
            // IAppStateService and IEncryptionKeyProvider are all registered again as singletons
            // in RegisterTypes. The two registrations are separate, and each has its own singleton
            // lifetime in whichever container is built from it.
            services.AddSingleton<ISecureStorageService, SecureStorageService>();
            services.AddSingleton<IBackupKeyHandlingService, BackupKeyHandlingService>();
            services.AddSingleton<ISystemKeyHandlingService, SystemKeyHandlingService>();
            services.AddSingleton<IAppStateService, AppStateService>();
            // Unlike the key services above it, IGetSystemKeyOnDeviceService has no matching
            // registration anywhere in RegisterTypes.
            services.AddSingleton<IGetSystemKeyOnDeviceService, GetSystemKeyOnDeviceService>();

            //Notification...
            services.AddSingleton<NotificationActionService>();
        }

        /// <summary>
        /// Called as the very last step of RegisterTypes. It maps Xamarin.Essentials interfaces and
        /// plugin singletons so other services can depend on interfaces instead of the static
        /// platform APIs.
        /// </summary>
        private static void RegisterThirdPartyServices(IContainerRegistry containerRegistry)
        {
            // Each Xamarin.Essentials interface is mapped to its Implementation class as a
            // singleton. Every consumer gets the same instance for the life of the container.
            containerRegistry.RegisterSingleton<IMainThread, MainThreadImplementation>();
            containerRegistry.RegisterSingleton<IScreenshot, ScreenshotImplementation>();
            containerRegistry.RegisterSingleton<IShare, ShareImplementation>();

            containerRegistry.RegisterSingleton<IFileSystem, FileSystemImplementation>();
            containerRegistry.RegisterSingleton<IHapticFeedback, HapticFeedbackImplementation>();
            containerRegistry.RegisterSingleton<IClipboard, ClipboardImplementation>();
            containerRegistry.RegisterSingleton<IDeviceInfo, DeviceInfoImplementation>();
            containerRegistry.RegisterSingleton<IEmail, EmailImplementation>();
            containerRegistry.RegisterSingleton<IBrowser, BrowserImplementation>();

            // CrossFingerprint.Current is read once, here, while registering. The container then
            // returns that exact object and never constructs an IFingerprint itself.
            containerRegistry.RegisterInstance<IFingerprint>(CrossFingerprint.Current);

            // On platforms where CrossGeolocator.IsSupported is false, IGeolocator is never
            // registered. Resolving it fails, and so does building any type that takes it as a
            // required constructor argument.
            if (CrossGeolocator.IsSupported)
            {
                containerRegistry.RegisterInstance<IGeolocator>(CrossGeolocator.Current);
            }
        }

        /// <summary>
        /// Registered by concrete class as a singleton. RegisterTypes calls this just before
        /// RegisterThirdPartyServices, after all provider registrations.
        /// </summary>
        private static void RegisterNotificationRegistrationService(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<NotificationRegistrationService>();
        }

        /// <summary>
        /// Runs on a thread-pool thread through Task.Run in RegisterTypes. It loads the environment
        /// settings, copies the environment's test flags onto the container's TestConfiguration
        /// without losing a later trace-file date, and then lets the settings add their own
        /// registrations.
        /// </summary>
        private static async Task RegisterEnvironmentSettingsAsync(IContainerRegistry containerRegistry)
        {
            // Resolving while still registering means IEnvironmentSettingsManager and everything
            // it needs must already be resolvable at this point. Within RegisterTypes, only the
            // preference storage registration comes before this call.
            var environmentSettingsManager = containerRegistry.GetContainer().Resolve<IEnvironmentSettingsManager>();
            // ConfigureAwait(true) resumes on the captured context, if there is one. RegisterTypes
            // waits for this method, so RegisterObjects finishes before the later registrations.
            await environmentSettingsManager.LoadAndSetupEnvironmentSettingsAsync().ConfigureAwait(true);
            // The console logger was handed the TestConfiguration registered before Prism (RegisterLogging): the
            // file's flags go onto it, keeping the later trace file limit, and the loaded settings give out that
            // same object, so what the app sets on it reaches the logger.
            var testConfiguration = containerRegistry.GetContainer().Resolve<TestConfiguration>();
            // Saves the date RegisterLogging read from the CollectAppLogsUntil preference. The
            // next line overwrites every serialized property, including this one.
            var traceFileUntil = testConfiguration.EnableTraceFileUntil;
            // The serialize-and-populate round trip copies the environment object's serialized
            // values onto the existing instance instead of swapping in a new object. Properties
            // that Json.NET does not serialize keep the values they already had.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(environmentSettingsManager.CurrentEnvironmentSettings.TestConfiguration), testConfiguration);
            // Keeps the later of the two dates. For example, if the preference gave a moment X and
            // the environment object holds DateTime.MinValue, the check is true and X is written
            // back. If the environment's date is later than X, the environment's date stays.
            if (traceFileUntil > testConfiguration.EnableTraceFileUntil)
            {
                testConfiguration.EnableTraceFileUntil = traceFileUntil;
            }
            // Set before RegisterObjects runs, so that call finds the shared, merged instance in
            // CurrentEnvironmentSettings rather than the separately loaded one.
            environmentSettingsManager.CurrentEnvironmentSettings.TestConfiguration = testConfiguration;
            // The loaded settings add their own registrations here. RegisterTypes waits for this
            // whole method, so these registrations come before the popup service, the views and
            // every service registered after the load.
            environmentSettingsManager.CurrentEnvironmentSettings.RegisterObjects(containerRegistry);
        }

        /// <summary>
        /// Adds a console provider and an App Center provider to the logging builder. GetService
        /// returns null when a type is missing from the provider, so both services must come from
        /// RegisterServicesNeededBeforePrismAndXamarinFormsInitialized, or the assignment below
        /// throws NullReferenceException.
        /// </summary>
        public static void RegisterLogging(ILoggingBuilder builder, IServiceProvider serviceProvider)
        {
            var testConfiguration = serviceProvider.GetService<TestConfiguration>();
            var preferenceStorageService = serviceProvider.GetService<IPreferenceStorageService>();
            // The preference is written onto the configuration before the console provider is
            // constructed, so the provider starts with this trace-file limit.
            // RegisterEnvironmentSettingsAsync later keeps this date unless the environment
            // supplies a later one.
            testConfiguration.EnableTraceFileUntil = preferenceStorageService.GetPreference<DateTime>("CollectAppLogsUntil");
            builder.AddProvider(new ConsoleLoggerProvider(testConfiguration));
            // Added after the console provider. The logging builder forwards each entry that
            // passes its filters to every registered provider, so both receive the same log
            // stream.
            builder.AddProvider(new AppCenterLoggerProvider());
        }

        /// <summary>
        /// Resolves the app state service from the given DryIoc container and records the signed-in
        /// user's object id on it. RegisterTypes registers IAppStateService as a singleton, so the
        /// active user set here stays on the one instance that every later resolve returns.
        /// </summary>
        public static void InitializeAppState(UserSignedInEventArgs args, DryIoc.IContainer container)
        {
            // initialize per user preferences
            var appStateService = container.Resolve<IAppStateService>();
            appStateService.SetActiveUser(args.UserObjectId);
        }

        /// <summary>
        /// This method blocks until the environment settings have loaded, so every registration is
        /// in place when it returns. An exception thrown while loading reaches the caller.
        /// </summary>
        public static void RegisterTypes(this IContainerRegistry containerRegistry, IPreferenceStorageService preferenceStorageService = null)
        {
            // With no argument, a fresh PreferenceStorageService singleton is registered.
            // Otherwise the caller's already-built object, such as one from the pre-Prism
            // collection, is the one every resolve returns.
            if (preferenceStorageService is null)
            {
                containerRegistry.RegisterSingleton<IPreferenceStorageService, PreferenceStorageService>();
            }
            else
            {
                containerRegistry.RegisterInstance<IPreferenceStorageService>(preferenceStorageService);
            }

            // Setup environment settings
            Task.Run(() => RegisterEnvironmentSettingsAsync(containerRegistry)).GetAwaiter().GetResult();

            // The Task.Run call above runs the load on a thread-pool thread, where no
            // SynchronizationContext is captured. The awaited continuation therefore does not need
            // the thread that GetResult blocks. GetResult rethrows the original exception rather
            // than an AggregateException. Everything from here on is registered only after the
            // environment settings are fully loaded.
            containerRegistry.RegisterPopupNavigationService();

            // Registers navigation pages and their view models. The onboarding, access point,
            // access property and device groups are defined further down in this class.
            RegisterViews(containerRegistry);

            // Registers the help and legal links, along with the biometric authentication service.
            RegisterExternalLinkConfiguration(containerRegistry);

            // One AppLifecycleEvents object is registered under both its class and its interface.
            // Resolving either one gives the same object, so lifecycle events raised through one
            // are seen by subscribers holding the other.
            var appLifecycleEvents = new AppLifecycleEvents();
            containerRegistry.RegisterInstance(appLifecycleEvents);
            containerRegistry.RegisterInstance<IAppLifecycleEvents>(appLifecycleEvents);

            // Second registration of ISecureStorageService; the first is in the pre-Prism
            // collection. Here it is a singleton of the Prism container.
            containerRegistry.RegisterSingleton<ISecureStorageService, SecureStorageService>();
            containerRegistry.RegisterSingleton<ISessionStorageService, SessionStorageService>();

            // Transient, so each consumer gets its own provider instance.
            containerRegistry.Register<ICurrentDateTimeProvider, CurrentDateTimeProvider>();
            // The web authenticator, OAuth2 login, third-party authentication and authentication
            // services are all singletons. Any login state they keep is shared app-wide for the
            // life of the container.
            containerRegistry.RegisterSingleton<IWebAuthenticator, WebAuthenticatorImplementation>();
            containerRegistry.RegisterSingleton<IOAuth2LoginService, OAuth2LoginService>();
            containerRegistry.RegisterSingleton<IThirdPartyAuthenticationService, ThirdPartyAuthenticationService>();
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            // One HTTP client provider for the whole container. Every resolving service goes
            // through the same provider object.
            containerRegistry.RegisterSingleton<IHttpClientProvider, HttpClientSingletonProvider>();
            containerRegistry.RegisterSingleton<IJsonRpcChannelClientProvider, JsonRpcChannelClientProvider>();
            containerRegistry.RegisterSingleton<ISharedDocumentChannelClientProvider, SharedDocumentChannelClientProvider>();

            containerRegistry.RegisterSingleton<IEncryptionKeyProvider, SystemKeyProvider>();

            // Transient, so a new navigation service wrapper is built on each resolve.
            containerRegistry.Register<INavigationServiceExt, NavigationServiceExt>();

            containerRegistry.RegisterSingleton<IStatusCodeAlertService, StatusCodeAlertService>();
            containerRegistry.Register<IUserInteractionService, UserInteractionService>();

            // MemoryCache is a singleton, so anything given ICacheProvider shares one in-memory
            // store. CachingService is a new object on each resolve.
            containerRegistry.RegisterSingleton<ICacheProvider, MemoryCache>();
            containerRegistry.Register<CachingService>();

            // The policy service and both data access types are transient. GoodNaturedDataAccess
            // is registered by class only, so it must be requested as that class.
            containerRegistry.Register<IPolicyService, PolicyService>();
            containerRegistry.Register<IDataAccess, DataAccess>();
            containerRegistry.Register<GoodNaturedDataAccess>();

            //Settings
            containerRegistry.Register<IUserSettings, XamarinPreferences>();
            // Transient. BaseServices is built afresh for each consumer, together with whatever
            // transient dependencies it takes.
            containerRegistry.Register<IBaseServices, BaseServices>();

            //bt
            containerRegistry.RegisterSingleton<IBleCentralService, BleCentralService>();

            // The gallery service is a single shared instance.
            containerRegistry.RegisterSingleton<IGalleryService, GalleryService>();

            // The push notification service is a singleton. ApiVersioningService is registered by
            // class and is transient.
            containerRegistry.RegisterSingleton<IPushNotificationService, PushNotificationService>();
            containerRegistry.Register<ApiVersioningService>();

            //Handlings
            containerRegistry.RegisterSingleton<ISystemKeyHandlingService, SystemKeyHandlingService>();
            // The handling services from here to the QR code reader are singletons. Each is built
            // on first resolve and then shared by every consumer until the container is disposed.
            containerRegistry.RegisterSingleton<IInvitationService, InvitationService>();
            containerRegistry.RegisterSingleton<IClientSecretHandlingService, ClientSecretHandlingService>();
            containerRegistry.RegisterSingleton<IDataAccessPostErrorActionService, DataAccessPostErrorActionService>();
            containerRegistry.RegisterSingleton<ISupportActionService, SupportActionService>();
            containerRegistry.RegisterSingleton<IDeviceUpdateService, DeviceUpdateService>();
            containerRegistry.RegisterSingleton<IDeviceResetService, DeviceResetService>();
            containerRegistry.RegisterSingleton<IDeviceDeleteService, DeviceDeleteService>();
            containerRegistry.RegisterSingleton<IIotDeviceStatusService, IotDeviceStatusService>();
            containerRegistry.RegisterSingleton<ITemplateSharingService, TemplateSharingService>();
            containerRegistry.RegisterSingleton<IDeviceSynchronizationService, DeviceSynchronizationService>();
            containerRegistry.RegisterSingleton<IDeviceReplacementService, DeviceReplacementService>();
            containerRegistry.RegisterSingleton<IPreferredLanguageService, PreferredLanguageService>();
            containerRegistry.RegisterSingleton<IGlobalApplicationProvider, GlobalApplicationProvider>();
            containerRegistry.RegisterSingleton<IIntegrityEvaluationService, IntegrityEvaluationService>();
            containerRegistry.RegisterSingleton<IKeyRecoveryHandlingService, KeyRecoveryHandlingService>();
            containerRegistry.RegisterSingleton<IDeviceCommunicationFailureService, DeviceCommunicationFailureService>();
            containerRegistry.RegisterSingleton<IQrCodeImageReader, QrCodeImageReader>();

            // The token manager is a singleton, so every service that resolves ITokenManager works
            // with the same instance.
            containerRegistry.RegisterSingleton<ITokenManager, TokenManager>();

            // Registered by class, transient. This class and TimeScheduleServiceLocalMode below
            // are the two type arguments of the ITimeScheduleService provider.
            containerRegistry.Register<TimeScheduleServiceBionyxMode>();

            // Each BionyxMode and LocalMode class from here down is registered by its own class,
            // so it can be resolved directly. The same pairs appear as type arguments of the
            // ServiceClientProvider registrations further down. All of them are transient except
            // StateSynchronizerLocalMode.
            containerRegistry.Register<TimeScheduleServiceLocalMode>();
            containerRegistry.Register<GroupServiceClientBionyxMode>();
            containerRegistry.Register<MobileClientServiceBionyxMode>();
            containerRegistry.Register<StateSynchronizerBionyxMode>();
            containerRegistry.Register<AccessPointServiceClientBionyxMode>();
            containerRegistry.Register<AccessPointServiceClientLocalMode>();
            containerRegistry.Register<FunctionServiceClientBionyxMode>();
            containerRegistry.Register<FunctionServiceClientLocalMode>();
            containerRegistry.Register<GroupServiceClientLocalMode>();
            // The only singleton among these pairs. Resolving StateSynchronizerLocalMode by class
            // always returns the same object, while StateSynchronizerBionyxMode gives a new one on
            // each resolve.
            containerRegistry.RegisterSingleton<StateSynchronizerLocalMode>();
            containerRegistry.Register<UserServiceClientBionyxMode>();
            containerRegistry.Register<UserServiceClientLocalMode>();
            containerRegistry.Register<SystemServiceClientBionyxMode>();
            containerRegistry.Register<SystemServiceClientLocalMode>();
            containerRegistry.Register<InvitationServiceClientBionyxMode>();
            containerRegistry.Register<InvitationServiceClientLocalMode>();
            containerRegistry.Register<DeviceServiceClientBionyxMode>();
            containerRegistry.Register<DeviceServiceClientLocalMode>();
            containerRegistry.Register<AccessPropertyServiceClientBionyxMode>();
            containerRegistry.Register<AccessPropertyServiceClientLocalMode>();
            containerRegistry.Register<AccessPropertyAssignmentServiceClientBionyxMode>();
            containerRegistry.Register<AccessPropertyAssignmentServiceClientLocalMode>();
            containerRegistry.Register<DeviceRulesServiceClientBionyxMode>();
            containerRegistry.Register<DeviceRulesServiceClientLocalMode>();
            containerRegistry.Register<FunctionWebhookServiceClientBionyxMode>();
            containerRegistry.Register<FunctionWebhookServiceClientLocalMode>();
            containerRegistry.Register<NotificationHookServiceClientBionyxMode>();
            containerRegistry.Register<NotificationHookServiceClientLocalMode>();
            containerRegistry.Register<AccessLogServiceClientBionyxMode>();
            containerRegistry.Register<AccessLogServiceClientLocalMode>();
            containerRegistry.Register<EncryptedCommandsServiceClientBionyxMode>();
            containerRegistry.Register<EncryptedCommandsServiceClientLocalMode>();
            containerRegistry.Register<DirectMessagingToDeviceServiceClientBionyxMode>();
            containerRegistry.Register<DirectMessagingToDeviceServiceClientLocalMode>();
            containerRegistry.Register<LocationServiceClientBionyxMode>();
            containerRegistry.Register<LocationServiceClientLocalMode>();
            containerRegistry.Register<NotificationServiceClientBionyxMode>();
            containerRegistry.Register<NotificationServiceClientLocalMode>();
            containerRegistry.Register<EnrollmentServiceClientBionyxMode>();
            containerRegistry.Register<EnrollmentServiceClientLocalMode>();
            containerRegistry.Register<SupportServiceClientBionyxMode>();
            containerRegistry.Register<SupportServiceClientLocalMode>();
            containerRegistry.Register<AccessPropertySharingServiceClientBionyxMode>();
            containerRegistry.Register<AccessPropertySharingServiceClientLocalMode>();
            containerRegistry.Register<KeyRecoveryServiceBionyxMode>();
            containerRegistry.Register<KeyRecoveryServiceLocalMode>();
            containerRegistry.Register<TimeScheduleServiceClientBionyxMode>();
            containerRegistry.Register<TimeScheduleServiceClientLocalMode>();

            // The firmware update service and the firmware image cache are singletons, so the
            // cache's contents are shared by all consumers.
            containerRegistry.RegisterSingleton<IFirmwareUpdateFromMobileDeviceService, FirmwareUpdateFromMobileDeviceService>();
            containerRegistry.RegisterSingleton<IFirmwareImageCache, FirmwareImageCache>();

            // These three interfaces are singletons, but their BionyxMode classes were registered
            // above as transient. Resolving by interface therefore returns one shared object,
            // while resolving by class builds a new one each time.
            containerRegistry.RegisterSingleton<IMobileClientService, MobileClientServiceBionyxMode>();
            containerRegistry.RegisterSingleton<IUserServiceClient, UserServiceClientBionyxMode>();
            containerRegistry.RegisterSingleton<ISystemServiceClient, SystemServiceClientBionyxMode>();
            // Interface registrations from here on default to the BionyxMode class and are
            // transient. A LocalMode class is reached only through the matching
            // ServiceClientProvider or by asking for that class directly.
            containerRegistry.Register<IGroupServiceClient, GroupServiceClientBionyxMode>();
            containerRegistry.Register<IFunctionServiceClient, FunctionServiceClientBionyxMode>();
            containerRegistry.Register<IAccessPointServiceClient, AccessPointServiceClientBionyxMode>();
            // FirstStepsService is a transient registration.
            containerRegistry.Register<IFirstStepsService, FirstStepsService>();
            containerRegistry.Register<IAccessPropertyServiceClient, AccessPropertyServiceClientBionyxMode>();            
            // IRuntimePlatform is answered by XamarinDevice, a new instance on each resolve.
            containerRegistry.Register<IRuntimePlatform, XamarinDevice>();
            containerRegistry.Register<IDeviceServiceClient, DeviceServiceClientBionyxMode>();
            containerRegistry.Register<IDeviceRulesServiceClient, DeviceRulesServiceClientBionyxMode>();

            // Both map to the BionyxMode classes and are transient, like the other direct
            // interface registrations.
            containerRegistry.Register<IEncryptedCommandsServiceClient, EncryptedCommandsServiceClientBionyxMode>();
            containerRegistry.Register<IDirectMessagingToDeviceServiceClient, DirectMessagingToDeviceServiceClientBionyxMode>();

            // The image provider and the app info service are transient. The Wi-Fi repository is a
            // singleton, so whatever it stores is shared.
            containerRegistry.Register<IImageProvider, ImageProvider>();
            containerRegistry.RegisterSingleton<IWifiRepository, WifiRepository>();
            containerRegistry.Register<IApplicationInfo, XamarinAppInfo>();

            // This is the singleton that InitializeAppState resolves to set the active user.
            containerRegistry.RegisterSingleton<IAppStateService, AppStateService>();

            // The access log and support clients both default to BionyxMode and are transient.
            containerRegistry.Register<IAccessLogServiceClient, AccessLogServiceClientBionyxMode>();
            containerRegistry.Register<ISupportServiceClient, SupportServiceClientBionyxMode>();

            // The access property sharing client defaults to BionyxMode and is transient.
            containerRegistry.Register<IAccessPropertySharingServiceClient, AccessPropertySharingServiceClientBionyxMode>();

            // The webhook and notification hook clients default to BionyxMode and are transient.
            containerRegistry.Register<IFunctionWebhookServiceClient, FunctionWebhookServiceClientBionyxMode>();
            containerRegistry.Register<INotificationHookServiceClient, NotificationHookServiceClientBionyxMode>();

            // The access property assignment client defaults to BionyxMode and is transient.
            containerRegistry.Register<IAccessPropertyAssignmentServiceClient, AccessPropertyAssignmentServiceClientBionyxMode>();

            // IKeyRecoveryService defaults to KeyRecoveryServiceBionyxMode and is transient.
            containerRegistry.Register<IKeyRecoveryService, KeyRecoveryServiceBionyxMode>();

            // The known-devices, reconnect and third-party services are singletons, so their state
            // lives for the life of the container.
            containerRegistry.RegisterSingleton<IKnownConnectedDevicesService, KnownConnectedDevicesService>();
            containerRegistry.RegisterSingleton<IReconnectService, ReconnectService>();
            containerRegistry.RegisterSingleton<IThirdPartyService, ThirdPartyService>();

            // The wizards from here on are singletons. Whatever state a wizard holds is shared by
            // every page that resolves it, and it lasts across separate runs of the flow unless
            // the wizard resets that state itself.
            containerRegistry.RegisterSingleton<IEnrollFingerprintWizard, EnrollFingerprintWizard>();

            containerRegistry.RegisterSingleton<INewUserWizard, NewUserWizard>();
            containerRegistry.RegisterSingleton<INewAdminWizard, NewAdminWizard>();
            containerRegistry.RegisterSingleton<IAddAccessPointWizard, AddAccessPointWizard>();
            
            containerRegistry.RegisterSingleton<IAssignFunctionWizard, AssignFunctionWizard>(); 

            // The onboarding wizard and the connectivity wizard are singletons.
            containerRegistry.RegisterSingleton<IOnboardingWizard, OnboardingWizard>();
            containerRegistry.RegisterSingleton<IOnboardingConnectivityWizard, OnboardingConnectivityWizard>();
            // OnboardingDeviceWizard and LmOnboardingDeviceWizard are singletons by class. They
            // are the two type arguments of the IOnboardingDeviceWizard provider.
            containerRegistry.RegisterSingleton<OnboardingDeviceWizard>();
            containerRegistry.RegisterSingleton<LmOnboardingDeviceWizard>();

            // EnrollAccessPropertyWizard and LmEnrollAccessPropertyWizard are singletons by class.
            // They are the two type arguments of the IEnrollAccessPropertyWizard provider.
            containerRegistry.RegisterSingleton<EnrollAccessPropertyWizard>();
            containerRegistry.RegisterSingleton<LmEnrollAccessPropertyWizard>();

            // Second registration of IBackupKeyHandlingService, next to the backup service and the
            // no-backup key manager, all singletons.
            containerRegistry.RegisterSingleton<IBackupService, BackupService>();
            containerRegistry.RegisterSingleton<IBackupKeyHandlingService, BackupKeyHandlingService>();
            containerRegistry.RegisterSingleton<INoBackupKeyManager, NoBackupKeyManager>();
            
            // The backup dialog service is transient. ApplicationStartupService is a singleton
            // registered by class.
            containerRegistry.Register<IBackupNeededDialogService, BackupNeededDialogService>();
            containerRegistry.RegisterSingleton<ApplicationStartupService>();

            // The background worker and the device onboarding, secure onboarding, scan and command
            // services are singletons. The two onboarding services are registered by class only.
            containerRegistry.RegisterSingleton<IBackgroundWorkerService, BackgroundWorkerService>();
            containerRegistry.RegisterSingleton<DeviceOnboardingService>();
            containerRegistry.RegisterSingleton<SecureOnboardingService>();
            containerRegistry.RegisterSingleton<IDeviceScanService, DeviceScanService>();
            containerRegistry.RegisterSingleton<IDeviceOnboardingCommandService, DeviceOnboardingCommandService>();
            
            // The onboarding state service is a singleton, so every page and service in the
            // onboarding flow reads one shared state.
            containerRegistry.RegisterSingleton<IOnboardingStateService, OnboardingStateService>();

            // The Alexa service is a singleton.
            containerRegistry.RegisterSingleton<IAlexaService, AlexaService>();

            // Device Version Check
            containerRegistry.RegisterSingleton<IVersionCheckService, VersionCheckService>();

            // The global commands object is a singleton.
            containerRegistry.RegisterSingleton<IGlobalCommands, GlobalCommands>();
            
            // A new EventAggregator is created here and registered as an instance. Every publisher
            // and subscriber that resolves IEventAggregator from this container uses this one
            // object.
            containerRegistry.RegisterInstance<IEventAggregator>(new EventAggregator());

            // Each provider closes ServiceClientProvider over an interface, a BionyxMode class and
            // a LocalMode class, in that order. One provider singleton exists per interface.
            containerRegistry.RegisterSingleton<IServiceClientProvider<IAccessPointServiceClient>, ServiceClientProvider<
                IAccessPointServiceClient, AccessPointServiceClientBionyxMode, AccessPointServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IAccessPropertyServiceClient>, ServiceClientProvider<
                IAccessPropertyServiceClient, AccessPropertyServiceClientBionyxMode, AccessPropertyServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IAccessPropertyAssignmentServiceClient>, ServiceClientProvider<
                IAccessPropertyAssignmentServiceClient, AccessPropertyAssignmentServiceClientBionyxMode, AccessPropertyAssignmentServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IDeviceServiceClient>, ServiceClientProvider<
                IDeviceServiceClient, DeviceServiceClientBionyxMode, DeviceServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IDeviceRulesServiceClient>, ServiceClientProvider<
                IDeviceRulesServiceClient, DeviceRulesServiceClientBionyxMode, DeviceRulesServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IAccessLogServiceClient>, ServiceClientProvider<
                IAccessLogServiceClient, AccessLogServiceClientBionyxMode, AccessLogServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IEncryptedCommandsServiceClient>, ServiceClientProvider<
                IEncryptedCommandsServiceClient, EncryptedCommandsServiceClientBionyxMode, EncryptedCommandsServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IDirectMessagingToDeviceServiceClient>, ServiceClientProvider<
                IDirectMessagingToDeviceServiceClient, DirectMessagingToDeviceServiceClientBionyxMode, DirectMessagingToDeviceServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IFunctionServiceClient>, ServiceClientProvider<
                IFunctionServiceClient, FunctionServiceClientBionyxMode, FunctionServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IGroupServiceClient>, ServiceClientProvider<
                IGroupServiceClient, GroupServiceClientBionyxMode, GroupServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IUserServiceClient>, ServiceClientProvider<
                IUserServiceClient, UserServiceClientBionyxMode, UserServiceClientLocalMode>>();
            // ILocationServiceClient, IInvitationServiceClient, INotificationServiceClient and
            // IEnrollmentServiceClient get no direct interface registration in this method; they
            // are registered only through their providers.
            containerRegistry.RegisterSingleton<IServiceClientProvider<ILocationServiceClient>, ServiceClientProvider<
                ILocationServiceClient, LocationServiceClientBionyxMode, LocationServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IInvitationServiceClient>, ServiceClientProvider<
                IInvitationServiceClient, InvitationServiceClientBionyxMode, InvitationServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<ISystemServiceClient>, ServiceClientProvider<
                ISystemServiceClient, SystemServiceClientBionyxMode, SystemServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<INotificationServiceClient>, ServiceClientProvider<
                INotificationServiceClient, NotificationServiceClientBionyxMode, NotificationServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IEnrollmentServiceClient>, ServiceClientProvider<
                IEnrollmentServiceClient, EnrollmentServiceClientBionyxMode, EnrollmentServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<ISupportServiceClient>, ServiceClientProvider<
                ISupportServiceClient, SupportServiceClientBionyxMode, SupportServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IAccessPropertySharingServiceClient>, ServiceClientProvider<
                IAccessPropertySharingServiceClient, AccessPropertySharingServiceClientBionyxMode, AccessPropertySharingServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<IFunctionWebhookServiceClient>, ServiceClientProvider<
                IFunctionWebhookServiceClient, FunctionWebhookServiceClientBionyxMode, FunctionWebhookServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<INotificationHookServiceClient>, ServiceClientProvider<
                INotificationHookServiceClient, NotificationHookServiceClientBionyxMode, NotificationHookServiceClientLocalMode>>();

            // The same generic provider also covers the onboarding wizard pair, with
            // OnboardingDeviceWizard in the first slot and LmOnboardingDeviceWizard in the second.
            containerRegistry.RegisterSingleton<IServiceClientProvider<IOnboardingDeviceWizard>, ServiceClientProvider<
                IOnboardingDeviceWizard, OnboardingDeviceWizard, LmOnboardingDeviceWizard>>();

            // The state synchronizer pair mixes a transient class, StateSynchronizerBionyxMode,
            // with a singleton class, StateSynchronizerLocalMode, under one provider.
            containerRegistry.RegisterSingleton<IServiceClientProvider<IStateSynchronizer>, ServiceClientProvider<
                IStateSynchronizer, StateSynchronizerBionyxMode, StateSynchronizerLocalMode>>();
            // The key recovery pair is registered above by class as well.
            containerRegistry.RegisterSingleton<IServiceClientProvider<IKeyRecoveryService>, ServiceClientProvider<
                IKeyRecoveryService, KeyRecoveryServiceBionyxMode, KeyRecoveryServiceLocalMode>>();

            // The enroll access property wizard pair, with the same slot order as the other
            // providers.
            containerRegistry.RegisterSingleton<IServiceClientProvider<IEnrollAccessPropertyWizard>, ServiceClientProvider<
                IEnrollAccessPropertyWizard, EnrollAccessPropertyWizard, LmEnrollAccessPropertyWizard>>();
            // NewUserServiceBionyxMode and NewUserServiceLocalMode get no registration by class in
            // this method.
            containerRegistry.RegisterSingleton<IServiceClientProvider<INewUserService>, ServiceClientProvider<
                INewUserService, NewUserServiceBionyxMode, NewUserServiceLocalMode>>();

            // ITimeScheduleServiceClient and ITimeScheduleService each get only a provider here,
            // with no direct interface registration.
            containerRegistry.RegisterSingleton<IServiceClientProvider<ITimeScheduleServiceClient>, ServiceClientProvider<
                ITimeScheduleServiceClient, TimeScheduleServiceClientBionyxMode, TimeScheduleServiceClientLocalMode>>();
            containerRegistry.RegisterSingleton<IServiceClientProvider<ITimeScheduleService>, ServiceClientProvider<
                ITimeScheduleService, TimeScheduleServiceBionyxMode, TimeScheduleServiceLocalMode>>();

            // Runs after every provider registration and just before the third-party services.
            RegisterNotificationRegistrationService(containerRegistry);

            // Runs last, so the Xamarin.Essentials and plugin registrations are the final entries
            // this method adds.
            RegisterThirdPartyServices(containerRegistry);
        }

        /// <summary>
        /// Registers one ExternalLinkConfiguration instance, then the biometric authentication
        /// service.
        /// </summary>
        private static void RegisterExternalLinkConfiguration(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(new ExternalLinkConfiguration(new List<ExternalLink>
            {
                new ExternalLink(
                    Translations.Help,
                    LocalizationHelper.LocalizeLink("dline-faq/", "https://www.vendor.example/"),
                    "help"),
            }, new List<ExternalLink>
            {
                new ExternalLink(
                    Translations.LegalNotice,
                    LocalizationHelper.LocalizeLink("sla/", "https://www.vendor.example/"),
                    "help"),
                new ExternalLink(
                    Translations.CopyrightDisclaimer,
                    "https://www.vendor.example/wp-content/uploads/Third-Party-Software-Reference-Overview-2.pdf",
                    "callerio"),
            }));

            // Registered here, so IBiometricAuthenticationService is available whenever
            // RegisterTypes has run. It is a singleton.
            containerRegistry.RegisterSingleton<IBiometricAuthenticationService, BiometricAuthenticationService>();
        }

        /// <summary>
        /// The dashboard component view models are transient except TabHeaderComponentViewModel.
        /// That one is a singleton, so every tab header that resolves it shares one view model.
        /// </summary>
        private static void RegisterComponents(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<FirstStepsComponentViewModel>();
            containerRegistry.Register<EmailConfirmComponentViewModel>();
            containerRegistry.Register<GreetingComponentViewModel>();
            containerRegistry.RegisterSingleton<TabHeaderComponentViewModel>();
            containerRegistry.Register<AlexaComponentViewModel>();
        }

        /// <summary>
        /// Each RegisterForNavigation&lt;Page, ViewModel&gt;() call with no name uses the page
        /// class name as the navigation key and has Prism create the given view model for that
        /// page.
        /// </summary>
        private static void RegisterOnboardingViews(IContainerRegistry containerRegistry)
        {
            // restore
            containerRegistry.RegisterForNavigation<RestoreBackupPage, RestoreBackupPageViewModel>();
            // The QR scan page and the manual restore page belong to the restore flow, together
            // with the restore backup page registered above them.
            containerRegistry.RegisterForNavigation<ScanQrCodePage, ScanQrCodePageViewModel>();
            containerRegistry.RegisterForNavigation<ManualBackupRestorePage, ManualBackupRestorePageViewModel>();

            // Setup choice, location naming, electrician invitation, welcome and email
            // confirmation pages, each keyed by its class name.
            containerRegistry.RegisterForNavigation<SetupChoicePage, SetupChoicePageViewModel>();
            containerRegistry.RegisterForNavigation<NameLocationPage, NameLocationPageViewModel>();
            containerRegistry.RegisterForNavigation<InviteElectricianPage, InviteElectricianPageViewModel>();
            containerRegistry.RegisterForNavigation<InviteElectricianSuccessPage, InviteElectricianSuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<WelcomePage, WelcomePageViewModel>();
            containerRegistry.RegisterForNavigation<ConfirmEmailPage, ConfirmEmailPageViewModel>();

            // The system choice and account required pages.
            containerRegistry.RegisterForNavigation<SystemChoicePage, SystemChoicePageViewModel>();
            containerRegistry.RegisterForNavigation<AccountRequiredPage, AccountRequiredPageViewModel>();

            // The invitation pages, keyed by class name.
            containerRegistry.RegisterForNavigation<ConfirmInvitationPage, ConfirmInvitationPageViewModel>();
            containerRegistry.RegisterForNavigation<EnterInvitationCodePage, EnterInvitationCodePageViewModel>();
            containerRegistry.RegisterForNavigation<EnterInvitationScanPage, EnterInvitationScanPageViewModel>();

            // The device selection and device state pages of the onboarding flow.
            containerRegistry.RegisterForNavigation<SelectDevicePage, SelectDevicePageViewModel>();
            containerRegistry.RegisterForNavigation<NoDeviceFoundPage, NoDeviceFoundPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceCurrentlyBeingResetPage, DeviceCurrentlyBeingResetPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceNotInRangePage, DeviceNotInRangePageViewModel>();
            containerRegistry.RegisterForNavigation<OnboardingModePage, OnboardingModePageViewModel>();
            containerRegistry.RegisterForNavigation<ConnectedDevicePage, ConnectedDevicePageViewModel>();
            containerRegistry.RegisterForNavigation<NameDevicePage, NameDevicePageViewModel>();

            // The commissioning mode and onboarding success pages.
            containerRegistry.RegisterForNavigation<ActivateActorCommissioningModePage, ActivateActorCommissioningModePageViewModel>();
            containerRegistry.RegisterForNavigation<OnboardingSuccessPage, OnboardingSuccessPageViewModel>();

            // Error pages for a missing Bluetooth adapter, no fingerprint connection, a required
            // Wi-Fi network and general error info.
            containerRegistry.RegisterForNavigation<NoBluetoothAdapterAvailablePage, NoBluetoothAdapterAvailablePageViewModel>();
            containerRegistry.RegisterForNavigation<NoConnectionToFingerprintPage, NoConnectionToFingerprintPageViewModel>();
            containerRegistry.RegisterForNavigation<WifiNetworkRequiredPage, WifiNetworkRequiredPageViewModel>();
            containerRegistry.RegisterForNavigation<ErrorInfoPage, ErrorInfoPageViewModel>();

            // The local mode pages and the comfort mode required page.
            containerRegistry.RegisterForNavigation<LocalModeStartPage, LocalModeStartPageViewModel>();
            containerRegistry.RegisterForNavigation<LocalModeDeviceInfoPage, LocalModeDeviceInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<LocalModeInitializeDevicePage, LocalModeInitializeDevicePageViewModel>();
            containerRegistry.RegisterForNavigation<LocalModeInitializeDeviceResultPage, LocalModeInitializeDeviceResultPageViewModel>();
            containerRegistry.RegisterForNavigation<ComfortModeRequiredPage, ComfortModeRequiredPageViewModel>();

            // The Wi-Fi scan and network list pages.
            containerRegistry.RegisterForNavigation<ScanWifiPage, ScanWifiPageViewModel>();
            containerRegistry.RegisterForNavigation<NoNetworkFoundPage, NoNetworkFoundPageViewModel>();
            containerRegistry.RegisterForNavigation<AvailableNetworksPage, AvailableNetworksPageViewModel>();
            // nameof passes the same name that Prism uses when no name is given, so the key is
            // ChangeWifiPage either way. The same holds for the three cloud and network pages
            // below.
            containerRegistry.RegisterForNavigation<ChangeWifiPage, ChangeWifiPageViewModel>(nameof(ChangeWifiPage));
            containerRegistry.RegisterForNavigation<ConnectToNetworkPage, ConnectToNetworkPageViewModel>(nameof(ConnectToNetworkPage));
            containerRegistry.RegisterForNavigation<ConnectToCloudPage, ConnectToCloudPageViewModel>(nameof(ConnectToCloudPage));
            containerRegistry.RegisterForNavigation<ConnectAndReplaceToCloudPage, ConnectAndReplaceToCloudPageViewModel>(nameof(ConnectAndReplaceToCloudPage));
            // The network and Ethernet connection failure pages.
            containerRegistry.RegisterForNavigation<NetworkConnectionFailedPage, NetworkConnectionFailedPageViewModel>();
            containerRegistry.RegisterForNavigation<EthernetConnectionFailedPage, EthernetConnectionFailedPageViewModel>();

            // The no-internet, Wi-Fi password and known Wi-Fi pages.
            containerRegistry.RegisterForNavigation<NoInternetConnectionPage, NoInternetConnectionPageViewModel>();
            containerRegistry.RegisterForNavigation<EnterWifiPasswordPage, EnterWifiPasswordPageViewModel>();
            containerRegistry.RegisterForNavigation<ConnectWithKnownWifiPage, ConnectWithKnownWifiPageViewModel>();

            // The page for adding a device to an access point.
            containerRegistry.RegisterForNavigation<AddToAccessPointPage, AddToAccessPointPageViewModel>();

            // The relay setup, relay function editing and relay access point pages.
            containerRegistry.RegisterForNavigation<RelaySetupPage, RelaySetupPageViewModel>();
            containerRegistry.RegisterForNavigation<EditRelayFunctionPage, EditRelayFunctionPageViewModel>();
            containerRegistry.RegisterForNavigation<AddAccessPointToRelayPage, AddAccessPointToRelayPageViewModel>();

            // The page for an unsupported OS version.
            containerRegistry.RegisterForNavigation<InvalidOsVersionPage, InvalidOsVersionPageViewModel>();

            // The smartphone page, keyed by its class name.
            containerRegistry.RegisterForNavigation<SmartphonePage, SmartphonePageViewModel>();
        }

        /// <summary>
        /// Registers only the icon selection page.
        /// </summary>
        private static void RegisterAccessPointViews(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<SelectIconPage, SelectIconPageViewModel>();
        }

        /// <summary>
        /// The access point choice and move pages, the access property type and finger pages, and
        /// the fingerprint enrollment pages with their result and hint pages.
        /// </summary>
        private static void RegisterAccessPropertyViews(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<ChooseAccessPointPage, ChooseAccessPointPageViewModel>();
            containerRegistry.RegisterForNavigation<MoveToAccessPointPage, MoveToAccessPointPageViewModel>();
            containerRegistry.RegisterForNavigation<ChooseAccessPropertyTypePage, ChooseAccessPropertyTypePageViewModel>();
            containerRegistry.RegisterForNavigation<ChooseFingerPage, ChooseFingerPageViewModel>();
            containerRegistry.RegisterForNavigation<EnrollFingerprintPage, EnrollFingerprintPageViewModel>();
            containerRegistry.RegisterForNavigation<EnrollFingerprintSuccessPage, EnrollFingerprintSuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<EnrollFingerprintFailedPage, EnrollFingerprintFailedPageViewModel>();
            containerRegistry.RegisterForNavigation<EnrollFingerprintFailedDuplicateFoundPage, EnrollFingerprintFailedDuplicateFoundPageViewModel>();
            containerRegistry.RegisterForNavigation<EnrollmentHintPage, EnrollmentHintPageViewModel>();
            // Fingerprint overview, assigned functions and add smartphone pages.
            containerRegistry.RegisterForNavigation<FingerPrintOverviewPage, FingerPrintOverviewPageViewModel>();
            containerRegistry.RegisterForNavigation<AssignedFunctionsPage, AssignedFunctionsPageViewModel>();
            containerRegistry.RegisterForNavigation<AddSmartphonePage, AddSmartphonePageViewModel>();
        }

        /// <summary>
        /// Device pages, each keyed by its class name unless a name is passed explicitly.
        /// </summary>
        private static void RegisterDeviceViews(IContainerRegistry containerRegistry)
        {
            // The device overview, detail and information pages.
            containerRegistry.RegisterForNavigation<DeviceOverviewPage, DeviceOverviewPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceDetailPage, DeviceDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceInformationPage, DeviceInformationPageViewModel>();

            // The connected devices page.
            containerRegistry.RegisterForNavigation<ConnectedDevicesPage, ConnectedDevicesPageViewModel>();

            // The update pages, including the Bluetooth update center.
            containerRegistry.RegisterForNavigation<BackgroundUpdatePage, BackgroundUpdatePageViewModel>();
            containerRegistry.RegisterForNavigation<UpdateProgressPage, UpdateProgressPageViewModel>();
            containerRegistry.RegisterForNavigation<UpdateResultPage, UpdateResultPageViewModel>();
            containerRegistry.RegisterForNavigation<BleUpdateCenterPage, BleUpdateCenterPageViewModel>();

            // The device function and function assignment pages.
            containerRegistry.RegisterForNavigation<DeviceFunctionsPage, DeviceFunctionsPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceFunctionDetailPage, DeviceFunctionDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceFunctionAssignmentsPage, DeviceFunctionAssignmentsPageViewModel>();
            containerRegistry.RegisterForNavigation<FingerAssignmentOverviewPage, FingerAssignmentOverviewPageViewModel>();

            // The Wi-Fi settings page and its success page.
            containerRegistry.RegisterForNavigation<WifiSettingsPage, WifiSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<WifiSettingsSuccessPage, WifiSettingsSuccessPageViewModel>();

            // The device edit and device restore pages.
            containerRegistry.RegisterForNavigation<EditDevicePage, EditDevicePageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceRestorePage, DeviceRestorePageViewModel>();

            // The signaling page.
            containerRegistry.RegisterForNavigation<SignalingPage, SignalingPageViewModel>();
            
            // The connection change, reconnect and token connection pages.
            containerRegistry.RegisterForNavigation<ChangeDeviceConnectionPage, ChangeDeviceConnectionPageViewModel>();
            containerRegistry.RegisterForNavigation<ReconnectPage, ReconnectPageViewModel>();
            containerRegistry.RegisterForNavigation<ConnectWithTokenPage, ConnectWithTokenPageViewModel>();
            // Five page classes, each with its own view model, are registered under their class
            // names. For example, navigating to SearchDeviceForReconnectPage creates
            // SearchDevicePageReconnectViewModel for that page.
            containerRegistry.RegisterForNavigation<SearchDeviceForInvitationPage, SearchDevicePageInvitationViewModel>(nameof(SearchDeviceForInvitationPage));
            containerRegistry.RegisterForNavigation<SearchDeviceForOnboardingPage, SearchDevicePageOnboardingViewModel>(nameof(SearchDeviceForOnboardingPage));
            containerRegistry.RegisterForNavigation<SearchDeviceForReconnectPage, SearchDevicePageReconnectViewModel>(nameof(SearchDeviceForReconnectPage));
            containerRegistry.RegisterForNavigation<SearchDeviceForWifiChangePage, SearchDevicePageWifiChangeViewModel>(nameof(SearchDeviceForWifiChangePage));
            containerRegistry.RegisterForNavigation<SearchDeviceForBleUpdatePage, SearchDevicePageBleUpdateViewModel>(nameof(SearchDeviceForBleUpdatePage));
            // The page for a device that cannot be connected, keyed by its class name.
            containerRegistry.RegisterForNavigation<DeviceNotConnectablePage, DeviceNotConnectablePageViewModel>();
        }
    }
}
