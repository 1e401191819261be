/*
 * Runs a page shown after an automatic sign-out, where the user either signs in again with
 * biometrics or leaves. Each navigation to the page stores an optional return path and then starts
 * the login flow at once. That flow needs a device PIN, asks for biometric authentication, tries a
 * cached sign-in, and routes on the result. A successful sign-in goes either to the stored path
 * or, in full onboarding, to routing based on the device and user. Exit and the back button both
 * sign out and return to the welcome page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.FormsServices.ExternalLinks;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    public class AutomaticSignoutPageViewModel : PageViewModel, IBackNavigationAware
    {
        /// <summary>
        /// Starts true so the button is usable before any login attempt has run.
        /// </summary>
        private bool buttonIsEnabled = true;
        private readonly IPreferenceStorageService preferenceStorageService;
        private bool spinnerIsVisible;
        private readonly IAuthenticationService authenticationService;
        private readonly IOpenSettingsService openSettingsService;
        private readonly IBiometricAuthenticationService biometricAuthenticationService;
        private readonly IAppStateService appStateService;
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        public bool SpinnerIsVisible
        {
            get => spinnerIsVisible;
            set { SetProperty(ref spinnerIsVisible, value); }
        }

        public bool ButtonIsEnabled
        {
            get => buttonIsEnabled;
            set { SetProperty(ref buttonIsEnabled, value); }
        }

        public ICommand LoginCommand { get; set; }
        public ICommand SetupCodeCommand { get; set; }
        public ICommand ExitCommand { get; set; }
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;
        /// <summary>
        /// Default target after a successful sign-in outside full onboarding. OnNavigatedTo
        /// replaces it only when a non-empty path is passed in.
        /// </summary>
        private string NextNavigationPath = "/DashboardMainPage";
        public AutomaticSignoutPageViewModel(IBaseServices baseServices,
            IAuthenticationService authenticationService,
            IOpenSettingsService openSettingsService,
            IBiometricAuthenticationService biometricAuthenticationService,
            IAppStateService appStateService,
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            IKnownConnectedDevicesService knownConnectedDevicesClient,
            IPreferenceStorageService preferenceStorageService) : base(baseServices)
        {
            this.biometricAuthenticationService = biometricAuthenticationService ?? throw new ArgumentNullException(nameof(biometricAuthenticationService));
            this.openSettingsService = openSettingsService ?? throw new ArgumentNullException(nameof(openSettingsService));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            LoginCommand = this.CreateCommand(OnLoginAsync);
            SetupCodeCommand = this.CreateCommand(OnSetupCode);
            ExitCommand = this.CreateCommand(OnExitAsync);
        }

        /// <summary>
        /// If the PIN status is anything other than Available, the user is signed out and stays on
        /// this page. If biometric authentication returns false, nothing is navigated and the user
        /// can retry through LoginCommand.
        /// </summary>
        private async Task OnLoginAsync()
        {
            SpinnerIsVisible = true;
            ButtonIsEnabled = false;
            if (await biometricAuthenticationService.IsPinCodeSetOnDeviceAsync().ConfigureAwait(true) ==
                    UsePinStatusEnum.Available)
            {
                if (await biometricAuthenticationService.AuthenticateBiometricAsync().ConfigureAwait(true))
                {
                    var result = await authenticationService.TrySignInFromCacheAsync().ConfigureAwait(true);
                    if (result == AuthenticationResultEnum.NoCloudConnection)
                    {
                        await NavigationService.NavigateAsync("NoCloudConnectionPage").ConfigureAwait(true);
                    }
                    else if (result == AuthenticationResultEnum.Success)
                    {
                        // Records the current time under "AppPutInBackgroundTime" as soon as the
                        // cached sign-in succeeds, before any routing.
                        preferenceStorageService.SetPreference("AppPutInBackgroundTime", DateTime.Now);
                        // FullOnboarding uses the routing that checks the device connection. Every
                        // other mode navigates to NextNavigationPath.
                        if (appStateService.OnboardingMode == OnboardingMode.FullOnboarding)
                        {
                            await OnLoginSuccessLmAsync().ConfigureAwait(true);
                        }
                        else
                        {
                            await OnLoginSuccessComfortModeAsync().ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        // Any result other than NoCloudConnection or Success ends up here and
                        // returns to the welcome page with AutomaticLogin set to true.
                        var navigationParameters = new NavigationParameters
                        {
                            { "AutomaticLogin", true }
                        };
                        await NavigationService.NavigateAsync("/UserWelcomePage", navigationParameters).ConfigureAwait(true);
                    }
                }
            }
            else
            {
                await authenticationService.SignOutAsync().ConfigureAwait(true);

            }
            // Reached after every branch, including a failed biometric check and the sign-out
            // branch, so the spinner and button are reset each time.
            SpinnerIsVisible = false;
            ButtonIsEnabled = true;
        }

        private async Task OnLoginSuccessComfortModeAsync()
        {
            await NavigationService.NavigateAsync(NextNavigationPath).ConfigureAwait(true);
        }

        /// <summary>
        /// With no live peripheral (null connection, null peripheral, or disconnected), the user is
        /// sent either to reconnect with the default known device or, if there is none, to the root
        /// welcome page. With a connected peripheral, the route depends on the current user's role.
        /// </summary>
        private async Task OnLoginSuccessLmAsync()
        {
            if (appStateService.CurrentDeviceConnection?.Peripheral == null || appStateService.CurrentDeviceConnection.Peripheral.IsDisconnected())
            {
                var defaultDevice = knownConnectedDevicesClient.GetDefaultDevice();
                var navigationParameters = new NavigationParameters();
                // A default device whose Id is null or empty is treated like having no device at
                // all.
                if (defaultDevice != null && !string.IsNullOrEmpty(defaultDevice.Id))
                {
                    appStateService.OnboardingMode = OnboardingMode.FullOnboarding;
                    // The reconnect page receives a one-item list that holds only the default
                    // device's Id.
                    navigationParameters.Add("DeviceIds", new List<string> { defaultDevice.Id });
                    await NavigationService.NavigateAsync("SearchDeviceForReconnectPage", navigationParameters).ConfigureAwait(true);
                }
                else
                {
                    await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
                }
            }
            else
            {
                // GetCurrentUserAsync returns a tuple, and only its first item, the user DTO, is
                // used for routing.
                var userDto = (await StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(true)).Item1;
                // Installers go to the dashboard as a new root. Every other role goes to
                // FunctionOverviewPage with IsActive set to true.
                if (userDto.Role == UserRole.Installer)
                {
                    await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                }
                else
                {
                    var navigationParameters = new NavigationParameters
                    {
                        {"IsActive", true}
                    };
                    await NavigationService.NavigateAsync("FunctionOverviewPage", navigationParameters).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Opens the system PIN settings, since the login flow only continues when a device PIN is
        /// reported as Available.
        /// </summary>
        private void OnSetupCode()
        {
            openSettingsService.OpenPinCodeSettings();
        }

        /// <summary>
        /// Signs out before navigating. AutomaticLogin is false here, whereas the fallback in
        /// OnLoginAsync passes true.
        /// </summary>
        private async Task OnExitAsync()
        {
            var navigationParameters = new NavigationParameters
            {
                { "AutomaticLogin", false }
            };
            await authenticationService.SignOutAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync("/UserWelcomePage", navigationParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Declared async void because the back-navigation interface method returns void. It reuses
        /// the exit flow, so pressing back always signs the user out.
        /// </summary>
        public async void OnBackButtonPressed()
        {
            await OnExitAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// The login flow starts on every arrival at this page, with no user action needed. For
        /// example, if "NavigationParametersForSessionExpired" carries "/SettingsPage", a
        /// comfort-mode success navigates there instead of "/DashboardMainPage".
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // When the key is missing, nextNavigationPath stays null, so the check below keeps the
            // default path.
            parameters.TryGetValue("NavigationParametersForSessionExpired", out string nextNavigationPath);
            if (!string.IsNullOrEmpty(nextNavigationPath))
            {
                NextNavigationPath = nextNavigationPath;
            }
            await OnLoginAsync().ConfigureAwait(true);
        }
    }
}
