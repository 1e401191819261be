/*
 * Runs the network step of device onboarding and of changing a device's Wi-Fi, then routes the
 * user to the next page. On navigation it reads an optional device id, which selects the Wi-Fi
 * settings flow. If the device's backup key is not valid and the user owns the current system, it
 * resets the system key. It then connects the selected device through the onboarding service,
 * polling its state every few seconds and updating the progress text and image. For a new device
 * it also creates the device records, uploads production info and finishes onboarding. The shared
 * `state` field carries the latest connection result between these steps and decides where
 * navigation goes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using WifiState = callerio.biOnyx.Shared.Models.DTO.Device.WifiState;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    /// <summary>
    /// Implements IInitialize so Initialize can set the starting text and image from navigation
    /// parameters. CreateDevicesAsync is virtual and the protected fields are exposed so derived
    /// view models can change how devices are created.
    /// </summary>
    public class ConnectToNetworkPageBaseViewModel : PageViewModel, IInitialize
    {
        private const string Tag = nameof(ConnectToNetworkPageBaseViewModel);
        protected readonly IOnboardingWizard onboardingWizard;
        protected readonly IUserInteractionService userInteraction;
        protected readonly IOnBoardingService deviceOnboardingService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        /// <summary>
        /// The logger category is ConnectToNetworkPageViewModel rather than this base type, so
        /// entries from this class appear under that name.
        /// </summary>
        private readonly ILogger<ConnectToNetworkPageViewModel> logger;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IAppStateService appStateService;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        /// <summary>
        /// Set only when the incoming navigation parameters carry "DeviceId". A non-null value
        /// switches the view model into the Wi-Fi settings flow and is handed on as "DeviceId" to
        /// the error, password, back and next pages.
        /// </summary>
        private string deviceId;

        private string connectingText;
        private string image = "onboarding_connected_to_internet";
        /// <summary>
        /// Holds the latest WifiState from a connect call or a poll.
        /// ConnectDeviceAndUpdateProgressAsync writes it, HandleProgress and UpdateProgress read
        /// it, and ConnectDeviceAndNavigateNextPageAsync branches on it once the connection attempt
        /// ends.
        /// </summary>
        private WifiState state;
        /// <summary>
        /// Starts true, so flows that never reach CreateDevicesAsync (Wi-Fi settings requests, or a
        /// failed network test) still take the wizard's navigation. Only a create result other than
        /// Create makes NavigateNextPageAsync go to the dashboard instead.
        /// </summary>
        protected bool deviceCreatedSuccessfully = true;
        private bool showImage;

        /// <summary>
        /// These client properties ask their provider for the client on every access instead of
        /// keeping a reference.
        /// </summary>
        protected IUserServiceClient UserClient => userClientProvider.ServiceClient;

        protected IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        protected ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        protected IFunctionServiceClient FunctionClient => functionClientProvider.ServiceClient;

        /// <summary>
        /// Depends on deviceId, so it is only meaningful after HandleOnNavigatedToAsync has read
        /// the navigation parameters.
        /// </summary>
        private bool IsWifiSettingsRequest => deviceId is not null;

        /// <summary>
        /// The null-conditional chain turns a missing wizard or state service into false, so the
        /// flag is true only when ChangeWifiViaBleMode is explicitly true.
        /// </summary>
        private bool IsChangeWifiViaBleMode => onboardingWizard?.StateService?.ChangeWifiViaBleMode == true;

        public string ConnectingText
        {
            get => connectingText;
            set => SetProperty(ref connectingText, value);
        }

        public string Image
        {
            get => image;
            private set => SetProperty(ref image, value);
        }

        public bool ShowImage
        {
            get => showImage;
            set => SetProperty(ref showImage, value);
        }

        public ICommand BackCommand { get; }

        /// <summary>
        /// Every dependency is checked for null on construction, so later code uses the fields
        /// without further checks.
        /// </summary>
        public ConnectToNetworkPageBaseViewModel(
            IOnBoardingService deviceOnboardingService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IOnboardingWizard onboardingWizard,
            IUserInteractionService userInteraction,
            IBaseServices baseServices,
            ILogger<ConnectToNetworkPageViewModel> logger,
            IRuntimePlatform runtimePlatform,
            ISystemKeyHandlingService systemKeyHandlingService,
            IAppStateService appStateService,
            IBackupKeyHandlingService backupKeyHandlingService,
            IDeviceRulesServiceClient deviceRulesClient) :
            base(baseServices)
        {
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.deviceOnboardingService = deviceOnboardingService ?? throw new ArgumentNullException(nameof(deviceOnboardingService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.userInteraction = userInteraction ?? throw new ArgumentNullException(nameof(userInteraction));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));

            this.backupKeyHandlingService = backupKeyHandlingService ??
                                            throw new ArgumentException(null, nameof(backupKeyHandlingService));

            deviceRulesServiceClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));
            this.functionClientProvider = functionClientProvider ??
                                          throw new ArgumentNullException(nameof(functionClientProvider));
            
            // The back command rebuilds the "DeviceId" parameter, so going back keeps the previous
            // page in the Wi-Fi settings flow.
            BackCommand = this.CreateCommand(NavigateBackAsync);
        }

        /// <summary>
        /// Resets the display to the generic network text and the internet image before any polling
        /// result arrives.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            ConnectingText = Translations.ConnectToNetworkInfo;
            Image = "onboarding_connected_to_internet";
        }

        /// <summary>
        /// Must be async void to override the base navigation hook. The work goes to
        /// HandleOnNavigatedToAsync, which catches failures from the main flow, because an
        /// exception escaping an async void method cannot be observed by the caller.
        /// ConfigureAwait(true) keeps continuations on the UI context, where the bound properties
        /// are set.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs the whole page flow in order: read the device id, keep the screen on, repair the
        /// system key if needed, read the device software version, then connect and navigate. A
        /// ForbiddenException leads to the logged-out page. Any other exception shows a data access
        /// dialog and then the error page.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            string primaryDevVersion = null;
            // When the key is absent, deviceId keeps its current value (null on a fresh instance),
            // which means the onboarding flow.
            if (parameters.TryGetValue("DeviceId", out string deviceIdParameter)) this.deviceId = deviceIdParameter;
            try
            {
                runtimePlatform.KeepScreenOn = true;

                // The backup key check runs before the device is connected. The key is reset only
                // when it is not valid on the device and the current user's own system is the
                // current system. For a shared system nothing is changed here.
                if (!await backupKeyHandlingService
                        .IsValidBackupKeyOnDeviceAsync(null)
                        .ConfigureAwait(true))
                {
                    if ((await UserClient
                            .GetCurrentUserAsync(false)
                            .ConfigureAwait(true))
                        .OwnSystemId == appStateService.CurrentSystemId)
                    {
                        // The server is told about the key reset first, then the local system and
                        // backup keys are overridden for the same system id. GetCurrentSystemId is
                        // assumed to have a value at this point.
                        await SystemClient
                            .OnSystemKeyResetAsync(appStateService.GetCurrentSystemId()!.Value)
                            .ConfigureAwait(true);

                        await systemKeyHandlingService
                            .OverrideSystemAndBackupKeyAsync(appStateService.GetCurrentSystemId()!.Value)
                            .ConfigureAwait(true);

                        // Records the key change in the wizard state so later wizard steps can see
                        // that it happened during onboarding.
                        onboardingWizard.StateService.DidSystemKeyChangeDuringOnboarding = true;
                    }
                }

                // The version read has its own try, so a device that cannot report its version
                // only causes a log entry. primaryDevVersion then stays null and is passed as null
                // to the error page if a later step fails.
                try
                {
                    if (onboardingWizard.StateService.SelectedDevice.JsonRpcClient != null)
                    {
                        primaryDevVersion = await onboardingWizard.StateService.SelectedDevice.JsonRpcClient
                            .GetSwVersionAsync().ConfigureAwait(true);
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Cannot fetch software version from device");
                }

                // Both flags are read here, after deviceId has been set from the parameters, so
                // the settings and BLE modes reflect this navigation.
                await ConnectDeviceAndNavigateNextPageAsync(IsWifiSettingsRequest, IsChangeWifiViaBleMode)
                    .ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                runtimePlatform.KeepScreenOn = true;

                // A forbidden response from any awaited call in the flow goes straight to the
                // logged-out page, without the data access dialog.
                await NavigationService
                    .NavigateAsync("UserLoggedOutPage")
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the exception object with its stack trace.
                logger.LogError(ex.Message);

                await userInteraction
                    .DisplayDialogAsync(Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage, Translations.Ok)
                    .ConfigureAwait(true);
                await NavigateOnExceptionAsync(primaryDevVersion).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Turns off the keep-screen-on setting and opens the error page. DeviceConnectionState
        /// carries the last progress text shown, so the error page can show how far the connection
        /// got. The device software version and, in the settings flow, the device id are passed
        /// along too.
        /// </summary>
        private async Task NavigateOnExceptionAsync(string primaryDevVersion)
        {
            runtimePlatform.KeepScreenOn = false;
            var parameters = new NavigationParameters { { "DeviceConnectionState", ConnectingText }, { "PrimaryDeviceSwVersion", primaryDevVersion } };
            if (IsWifiSettingsRequest) parameters.Add("DeviceId", deviceId);
            await NavigationService.NavigateAsync("ErrorInfoPage", parameters)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Starts the connection. If the start call already reports WifiConnectFailed, that state
        /// is returned at once without polling. Otherwise it polls every 4 seconds until
        /// HandleProgress reports a final state or 5 minutes pass. That is at most about 75 polls,
        /// and the last polled state is returned on timeout.
        /// </summary>
        private async Task<WifiState> ConnectDeviceAndUpdateProgressAsync(bool isWifiSettingsRequest, 
            bool isChangeWifiViaBleMode = false)
        {
            IDeviceConnection selectedDevice = onboardingWizard.StateService.SelectedDevice;
            state = await deviceOnboardingService.StartConnectDeviceAsync(selectedDevice,
                onboardingWizard.Connectivity.WifiSettings, isWifiSettingsRequest, isChangeWifiViaBleMode, deviceId).ConfigureAwait(true);
            if (state != WifiState.WifiConnectFailed)
            {
                var endTime = DateTime.UtcNow.Add(TimeSpan.FromMinutes(5));
                // Ethernet grace window measured from the start of polling. With polls at about 4,
                // 8 and 12 seconds, an Ethernet device still reporting WifiConnecting ends the
                // loop at the third poll at the earliest.
                var endTimeEthernetConnected = DateTime.UtcNow.Add(TimeSpan.FromSeconds(10));
                state = WifiState.Unknown;
                var retry = true;
                while (endTime > DateTime.UtcNow)
                {
                    await Task.Delay(4000).ConfigureAwait(true);
                    state = await deviceOnboardingService.GetConnectionstateAsync(selectedDevice, onboardingWizard.Connectivity.WifiSettings, isWifiSettingsRequest, isChangeWifiViaBleMode, deviceId).ConfigureAwait(true);
                    // A single WifiConnectFailed is ignored and polled again. Only two failures in
                    // a row are accepted and passed on. Any other state re-arms the retry, so the
                    // first failure after it is skipped again.
                    if (state == WifiState.WifiConnectFailed & retry)
                    {
                        retry = false;
                        continue;
                    }
                    retry = true;
                    // The display is updated before HandleProgress decides whether to stop, so the
                    // final state's text and image are shown when the loop ends.
                    UpdateProgress();
                    logger.LogInformation($"{Tag}.ConnectDeviceAndUpdateProgressAsync: UpdateProgress:ApiVersion:{selectedDevice.ApiVersion} State:{state}");
                    if (HandleProgress(selectedDevice, endTimeEthernetConnected))
                    {
                        break;
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Returns true for states that end polling: connect failure, wrong password, Finished and
        /// CertificateRecievedSuccessfully. WifiConnecting ends polling only for Ethernet devices
        /// once the 10-second window has passed. CloudInUse ends it only when the wizard is in BLE
        /// Wi-Fi change mode. Every other state keeps polling.
        /// </summary>
        private bool HandleProgress(IDeviceConnection selectedDevice, DateTime endTimeEthernetConnected)
        {
            var result = false;
            switch (state)
            {
                case WifiState.WifiConnectFailed:
                case WifiState.WifiConnectPasswordNotCorrect:
                case WifiState.Finished:
                case WifiState.CertificateRecievedSuccessfully:
                   result = true;
                    break;
                case WifiState.WifiConnecting:
                    if (selectedDevice.ConnectionType == ConnectionType.Ethernet) 
                    {
                        if (endTimeEthernetConnected < DateTime.UtcNow)
                        {
                            result = true;
                        }
                    }
                    break;
                case WifiState.CloudInUse:
                    if (onboardingWizard.StateService.ChangeWifiViaBleMode)
                    {
                        result = true;
                    }
                    break;

            }

            return result;
        }

        /// <summary>
        /// Maps the current state to a progress text and image. States not listed, such as Unknown,
        /// failures, wrong password and CertificateRecievedSuccessfully, leave the previous text
        /// and image in place.
        /// </summary>
        private void UpdateProgress()
        {
            switch (state)
            {
                case WifiState.LookingForAccessPoints:
                case WifiState.WifiConnecting:
                    ConnectingText = Translations.ConnectToWiFiNetwork;
                    Image = "onboarding_connected_to_internet";
                    break;
                case WifiState.WifiConnectSuccess:
                    ConnectingText = Translations.ConnectToNetworkInfo;
                    Image = "onboarding_connected_to_internet";
                    break;
                case WifiState.CloudInUse:
                    ConnectingText = Translations.ConnectToCloudInfo;
                    Image = "onboarding_connected_cloud";
                    break;
                case WifiState.RequestingBioCertificate:
                    ConnectingText = Translations.RequestingCertificate;
                    Image = "onboarding_connected_cloud";
                    break;
                case WifiState.GotBioCertificate:
                    ConnectingText = Translations.GotCertificate;
                    Image = "onboarding_got_cert";
                    break;
                case WifiState.Finished:
                    ConnectingText = Translations.AlmostFinished;
                    Image = "onboarding_not_ready_yet";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the connection for the current flow, then branches on the resulting state. A wrong
        /// password goes back to the password page. An Ethernet device stuck in WifiConnecting goes
        /// to the Ethernet failure page. A successful BLE Wi-Fi change goes to the dashboard. A
        /// finished onboarding is provisioned first. All remaining cases go to the wizard's next
        /// page.
        /// </summary>
        private async Task ConnectDeviceAndNavigateNextPageAsync(bool isWifiSettingsRequest, bool isChangeWifiViaBleMode)
        {
            IDeviceConnection selectedDevice = onboardingWizard.StateService.SelectedDevice;
            // Stays as this placeholder unless ChangeWifiFinalStepsAsync replaces it. It is only
            // shown in the BLE success message.
            string previousSsid = "unknownSsid";
            if (isWifiSettingsRequest)
            {
                previousSsid = await ChangeWifiFinalStepsAsync(isChangeWifiViaBleMode, selectedDevice).ConfigureAwait(true);
            }
            else
            {
                await OnboardingFinalStepsAsync(selectedDevice).ConfigureAwait(true);
            }

            if (state == WifiState.WifiConnectPasswordNotCorrect)
            {
                await WifiPasswordErrorNavigateBackAsync(isWifiSettingsRequest).ConfigureAwait(true);
                return;
            }

            if (state == WifiState.WifiConnecting &&
                selectedDevice.ConnectionType == ConnectionType.Ethernet)
            {
                await NavigationService.NavigateAsync("EthernetConnectionFailedPage").ConfigureAwait(true);
                return;
            }

            // Relies on the numeric order of WifiState: any state at or after WifiConnectSuccess
            // counts as a working network connection.
            bool networkConnectionSuccess = state >= WifiState.WifiConnectSuccess;

            // Only Finished counts as a passed network test, so for onboarding
            // CertificateRecievedSuccessfully still leaves networkTestSuccess false.
            var networkTestSuccess = state == WifiState.Finished;

            // On BLE Wi-Fi change success, the device is disconnected if it is still connected and
            // the wizard state is reset before the dialog appears. The absolute dashboard route is
            // used for navigation. If no previous SSID could be read, string.Format shows an empty
            // string in its place.
            if (networkConnectionSuccess && isChangeWifiViaBleMode)
            {
                if (onboardingWizard.StateService.SelectedDevice.IsConnected)
                {
                    await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                }
                onboardingWizard.StateService.Reset();
                await userInteraction
                    .DisplayDialogAsync(Translations.SuccessfullyConnected, 
                        string.Format(CultureInfo.InvariantCulture, Translations.WlanChangingSuccessMessage, 
                            previousSsid, onboardingWizard.Connectivity.WifiSettings.Ssid), Translations.Ok)
                    .ConfigureAwait(true);
                await NavigationService
                    .NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage")
                    .ConfigureAwait(true);
                return;
            }

            // Provisioning only happens for a new device whose test finished. The system key is
            // set on the device first, then ProvisionDeviceAsync runs, and its result replaces
            // networkTestSuccess for the wizard's navigation decision.
            if (networkTestSuccess && !isWifiSettingsRequest)
            {
                await deviceOnboardingService.SetSystemKeyAsync(selectedDevice)
                    .ConfigureAwait(true);
                networkTestSuccess = await ProvisionDeviceAsync(selectedDevice)
                    .ConfigureAwait(true);

                // Device will be disconnected after provising with systemkey
                try
                {
                    // A failed disconnect is only logged, so navigation to the next page still
                    // happens.
                    await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Disconnect device failed!");
                }
            }

            await NavigateNextPageAsync(networkConnectionSuccess, networkTestSuccess, isWifiSettingsRequest)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// In BLE mode, the SSID the server knows for the device is read before connecting, then
        /// the connection is polled with progress updates. Otherwise ConnectDeviceAsync makes a
        /// single call, whose returned state is used directly without polling or progress updates.
        /// In both cases the result goes into the shared state field.
        /// </summary>
        private async Task<string> ChangeWifiFinalStepsAsync(bool isChangeWifiViaBleMode, IDeviceConnection selectedDevice)
        {
            string previousSsid = "unknownSsid";
            if (onboardingWizard.StateService.ChangeWifiViaBleMode)
            {
                var wifiConnectionInfo = await DeviceClient.GetWifiConnectionInfoAsync(deviceId)
                    .ConfigureAwait(true);
                // previousSsid becomes null if the server returns no connection info.
                previousSsid = wifiConnectionInfo?.Ssid;
                state = await ConnectDeviceAndUpdateProgressAsync(true, isChangeWifiViaBleMode)
                    .ConfigureAwait(true);
            }
            else
            {
                state = await deviceOnboardingService
                    .ConnectDeviceAsync(selectedDevice, onboardingWizard.Connectivity.WifiSettings, true, deviceId)
                    .ConfigureAwait(true);
            }

            return previousSsid;
        }

        /// <summary>
        /// Prepares the selected device (swap and id lookup), marks it as provisioning on the
        /// server, then polls the connection. The finally block clears the provisioning mark even
        /// when polling throws, before the exception reaches HandleOnNavigatedToAsync. A failure
        /// before polling starts skips that reset.
        /// </summary>
        private async Task OnboardingFinalStepsAsync(IDeviceConnection selectedDevice)
        {
            deviceOnboardingService.SwapDevices(selectedDevice);

            await deviceOnboardingService.GetDeviceIdsAsync(selectedDevice)
                .ConfigureAwait(true);

            await DeviceClient.SetProvisioningStateAsync(
                    new ProvisioningStateDTO(true, selectedDevice.SerialNumber,
                        selectedDevice.SecondaryDevice?.DeviceId))
                .ConfigureAwait(true);

            try
            {
                state = await ConnectDeviceAndUpdateProgressAsync(false)
                    .ConfigureAwait(true);
            }
            finally
            {
                await DeviceClient.SetProvisioningStateAsync(
                        new ProvisioningStateDTO(false, selectedDevice.SerialNumber,
                            selectedDevice.SecondaryDevice?.DeviceId))
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Creates the device records, uploads production type info, starts the device rules update
        /// without awaiting it, and returns FinishOnboardingAsync's result. A failed create does
        /// not throw, so onboarding is still finished and only navigation changes through
        /// deviceCreatedSuccessfully.
        /// </summary>
        private async Task<bool> ProvisionDeviceAsync(IDeviceConnection selectedDevice)
        {
            await CreateDevicesAsync(selectedDevice).ConfigureAwait(true);
            await AddDeviceProductionTypeInfoAsync(selectedDevice).ConfigureAwait(true);
            // SafeFireAndForget runs the rules update in the background.
            // UpdateDeviceRulesIfNecessaryAsync catches and logs its own exceptions, so a failed
            // update never reaches this flow.
            UpdateDeviceRulesIfNecessaryAsync(selectedDevice, selectedDevice.SerialNumber)
                .SafeFireAndForget();
            return await deviceOnboardingService
                .FinishOnboardingAsync(selectedDevice)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Sets deviceCreatedSuccessfully to true only for CreateDeviceResult.Create. The device
        /// limit and device-in-use results each get their own dialog, and any other non-Create
        /// result is logged and shown as a generic create failure.
        /// </summary>
        protected virtual async Task CreateDevicesAsync(IDeviceConnection selectedDevice)
        {
            int nrOfRelays = await deviceOnboardingService
                .GetRelayCountAsync(selectedDevice)
                .ConfigureAwait(true);

            var createDeviceDto = await BuildCreationDtoAsync(selectedDevice, nrOfRelays)
                .ConfigureAwait(true);

            var createResult = await deviceOnboardingService
                .CreateCombinationDeviceAsync(createDeviceDto)
                .ConfigureAwait(true);
            deviceCreatedSuccessfully = createResult.Equals(CreateDeviceResult.Create);
            if (createResult.Equals(CreateDeviceResult.MaximumOfDevicesReached))
            {
                await userInteraction
                    .DisplayDialogAsync(Translations.DeviceLimitReached,
                        Translations.DeviceLimitReachedDetail, Translations.Ok)
                    .ConfigureAwait(true);
            }
            else if (createResult.Equals(CreateDeviceResult.DeviceInUseOrBeingDeleted))
            {
                await userInteraction
                    .DisplayDialogAsync(Translations.UnableToPutDeviceIntoOperation,
                        Translations.DeviceIsCurrentlyBeingResetTryAgain, Translations.Ok)
                    .ConfigureAwait(true);
            }
            else if (!createResult.Equals(CreateDeviceResult.Create))
            {
                logger.LogError($"Cannot create combination device: Error: {createResult}");
                await userInteraction
                    .DisplayDialogAsync(Translations.CreateDeviceFailed,
                        Translations.CreateDeviceFailedDetail, Translations.Ok)
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Builds one entry for the primary device and, for a combination, a second entry for the
        /// secondary device with zero relays and its DeviceId as serial number. Names are looked up
        /// in the translation resources by device type name with the invariant culture, so they
        /// come from the neutral resources whatever the UI language. The default function name and
        /// the device's onboarding challenge are fetched while the object is built.
        /// </summary>
        private async Task<CreateCombinationDeviceDTO> BuildCreationDtoAsync(IDeviceConnection selectedDevice, int nrOfRelays)
        {
            var deviceList = new List<CreateDeviceDTO>();
            var primaryDevice = new CreateDeviceDTO
            {
                Name = Translations.ResourceManager.GetString(selectedDevice.OnboardingType.ToDeviceType().ToString(), CultureInfo.InvariantCulture),
                SerialNumber = selectedDevice.SerialNumber,
                DeviceType = selectedDevice.OnboardingType.ToDeviceType(),
                NumOfRelays = nrOfRelays
            };
            deviceList.Add(primaryDevice);
            if (selectedDevice.SecondaryDevice != null)
            {
                var secondaryDevice = new CreateDeviceDTO
                {
                    Name = Translations.ResourceManager.GetString(selectedDevice.SecondaryDevice.DeviceType.ToString(), CultureInfo.InvariantCulture),
                    SerialNumber = selectedDevice.SecondaryDevice.DeviceId,
                    DeviceType = selectedDevice.SecondaryDevice.DeviceType,
                    NumOfRelays = 0
                };
                deviceList.Add(secondaryDevice);
            }

            var createDeviceDto = new CreateCombinationDeviceDTO
            {
                PrimaryDeviceId = primaryDevice.SerialNumber,
                CreateDeviceDTOs = deviceList,
                OnboardingDeviceType = selectedDevice.OnboardingType,
                DefaultFunctionName = await FunctionHelper
                    .CreateValidFunctionNameAsync(Translations.RelayDefaultName,
                        FunctionClient, null, FunctionTypeEnum.DigitalInput)
                    .ConfigureAwait(true),
                OwningChallenge = await deviceOnboardingService.GetOnboardingChallengeAsync(selectedDevice)
                                                               .ConfigureAwait(true)
            };
            return createDeviceDto;
        }

        /// <summary>
        /// Returns without any call when there is no device or no production info. Otherwise it
        /// writes the serial numbers into the info object held by the device and sends it. Invalid
        /// entries are logged but still sent. Any failure is logged and not thrown, so provisioning
        /// continues.
        /// </summary>
        private async Task AddDeviceProductionTypeInfoAsync(IDeviceConnection selectedDevice)
        {
            if (selectedDevice == null || selectedDevice.ProductionDeviceTypeInfo == null)
            {
                return;
            }

            try
            {
                var info = selectedDevice.ProductionDeviceTypeInfo;
                info.PrimaryDevice.DeviceId = selectedDevice.SerialNumber;
                info.PrimaryDevice.Sn = selectedDevice.SerialNumber;
                if (!info.PrimaryDevice.IsValid())
                {
                    logger.LogError($"{Tag}.AddDeviceProductionTypeInfoAsync: Invalid PrimaryDevice[{info.PrimaryDevice}]");
                }

                if (info.SecondaryDevice != null)
                {
                    // If the info has a secondary entry but the device has no SecondaryDevice,
                    // this access throws. The catch below logs it and nothing is sent.
                    info.SecondaryDevice.DeviceId = selectedDevice.SecondaryDevice.DeviceId;
                    info.SecondaryDevice.Sn = selectedDevice.SecondaryDevice.DeviceId;
                    if (!info.SecondaryDevice.IsValid())
                    {
                        logger.LogError($"{Tag}.AddDeviceProductionTypeInfoAsync: Invalid SecondaryDevice[{info.SecondaryDevice}]");
                    }
                }

                var success = await DeviceClient.AddOnboardingDeviceProductionTypeInfoAsync(info)
                                                .ConfigureAwait(true);
                if (!success)
                {
                    logger.LogError(
                        $"{nameof(ConnectToNetworkPageBaseViewModel)}.{nameof(AddDeviceProductionTypeInfoAsync)}: {nameof(DeviceClient.AddOnboardingDeviceProductionTypeInfoAsync)}: failure.");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e,
                    $"{nameof(ConnectToNetworkPageBaseViewModel)}.{nameof(AddDeviceProductionTypeInfoAsync)}: Failed => Exception.");
            }
        }

        /// <summary>
        /// The deviceId parameter is the serial number passed by ProvisionDeviceAsync, not the
        /// deviceId field. Unknown and CallerioPushbutton devices skip the rules update.
        /// ConfigureAwait(false) is enough here because nothing after the await touches the UI.
        /// </summary>
        private async Task UpdateDeviceRulesIfNecessaryAsync(IDeviceConnection selectedDevice, string deviceId)
        {
            try
            {
                switch (selectedDevice.OnboardingType)
                {
                    case Shared.Device.OnboardingDeviceType.Unknown:
                    case Shared.Device.OnboardingDeviceType.CallerioPushbutton:
                        break;
                    default:
                        await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentByDeviceIdAsync(deviceId
                        ).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception e)
            {
                logger.LogError(e,
                    $"{nameof(ConnectToNetworkPageBaseViewModel)}.{nameof(UpdateDeviceRulesIfNecessaryAsync)}: Failed => Exception.");
            }
        }

        /// <summary>
        /// When device creation failed, the user goes straight to the dashboard. Otherwise the
        /// wizard picks the next URL from the connection result, the test result, the settings flow
        /// flag and whether the device is an identification or combination device.
        /// </summary>
        private async Task NavigateNextPageAsync(bool networkConnectionSuccess, bool networkTestSuccess, 
            bool isWifiSettingsRequest)
        {
            if (!deviceCreatedSuccessfully)
            {
                await NavigationService
                    .NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage")
                    .ConfigureAwait(true);
            }
            else
            {
                var isIdentificationDevice = onboardingWizard.StateService.SelectedDevice?
                    .ProductionDeviceTypeInfo?.PrimaryDevice.IsIdentificationDevice() ?? false;
                var isCombi = onboardingWizard.StateService.SelectedDevice?.IsCombi ?? false;
                var wizardNavigationResult = onboardingWizard.Connectivity.ConnectWithNetwork(
                    networkConnectionSuccess, networkTestSuccess,
                    isWifiSettingsRequest, isIdentificationDevice || isCombi);

                var parameters = new NavigationParameters();
                if (isWifiSettingsRequest) parameters.Add("DeviceId", deviceId);
                // Non-combination devices are told not to use suggested device names. For
                // combinations the parameter is left out.
                if (!isCombi)
                {
                    parameters.Add("UseSuggestedDeviceNames", false);
                }

                await NavigationService
                    .NavigateAsync(wizardNavigationResult.NavigationUrl, parameters)
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Shows the invalid password dialog, using the password page header as its button text,
        /// then opens the password page. In the settings flow the device id is passed along so the
        /// retry stays in that flow.
        /// </summary>
        private async Task WifiPasswordErrorNavigateBackAsync(bool isWifiSettingsRequest)
        {
            await userInteraction.DisplayDialogAsync(Translations.DataAccessErrorTitle,
                    Translations.InvalidWifiPassword,
                    Translations.OnboardingEnterWifiPasswordHeader)
                .ConfigureAwait(true);
            var parameters = new NavigationParameters();
            if (isWifiSettingsRequest) parameters.Add("DeviceId", deviceId);
            await NavigationService
                .NavigateAsync("EnterWifiPasswordPage", parameters)
                .ConfigureAwait(true);
        }

        private async Task NavigateBackAsync()
        {
            var parameters = new NavigationParameters();
            if (IsWifiSettingsRequest) parameters.Add("DeviceId", deviceId);
            await NavigationService.GoBackAsync(parameters)
                .ConfigureAwait(true);
        }
    }
}
