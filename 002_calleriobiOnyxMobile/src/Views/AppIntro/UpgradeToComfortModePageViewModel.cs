/*
 * A view model for a page that offers a move to comfort mode and routes the user onward. The
 * constructor wires each button to a command whose handler does one of three things: navigates
 * with Prism parameters, opens an external link, or asks for confirmation first. On navigation,
 * the onboarding wizard's state sets IsAfterOnboarding, which selects the title and where Back
 * leads. The switch-to-plus action reuses the sign-in routine, so both set the migrate flag in app
 * state before navigating.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Mobile.Views.Restore.Base;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    /// <summary>
    /// Inherits backup-related behaviour and passes the shared services to the base constructor,
    /// keeping only the four services its own handlers use.
    /// </summary>
    public class UpgradeToComfortModePageViewModel : BaseNativeBackupPageViewModel
    {
        private readonly IAppStateService appStateService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IOnboardingStateService onboardingStateService;

        public ICommand ComfortModeSignInCommand { get; set; }

        public ICommand ComfortModeSignUpCommand { get; set; }

        public ICommand FurtherInformationCommand { get; set; }

        public ICommand SwitchToPlusmodeCommand { get; set; }

        public ICommand ContinueInLocalmodeCommand { get; set; }

        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Backing field for IsAfterOnboarding; OnBackAsync reads this field directly, which gives
        /// the same value as the property.
        /// </summary>
        private bool isAfterOnboarding;

        public bool IsAfterOnboarding {
            get {
                return this.isAfterOnboarding;
            }

            // IsBeforeOnboarding and TitleText have no fields of their own and are computed from
            // this value, so their change notices are raised here as well, or bound views would
            // keep showing stale text.
            set {
                this.SetProperty(ref this.isAfterOnboarding, value, nameof(this.IsAfterOnboarding));
                this.RaisePropertyChanged(nameof(this.IsBeforeOnboarding));
                this.RaisePropertyChanged(nameof(this.TitleText));
            }
        }

        public bool IsBeforeOnboarding {
            get {
                return !this.IsAfterOnboarding;
            }
        }

        /// <summary>
        /// Picks the after-onboarding header when IsAfterOnboarding is true and the
        /// before-onboarding header otherwise.
        /// </summary>
        public string TitleText {
            get {
                if (this.IsAfterOnboarding) {
                    return Translations.UpgradeToPlusPageHeaderAfterOnboarding;
                }

                return Translations.UpgradeToPlusPageHeaderBeforeOnboarding;
            }
        }

        public UpgradeToComfortModePageViewModel(
            IBaseServices baseServices,
            IBackupService backupService,
            IPreferenceStorageService preferenceStorageService,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IPageDialogService pageDialogService,
            IAppStateService appStateService,
            IUserInteractionService userInteractionService,
            IOnboardingWizard onboardingWizard,
            IOnboardingStateService onboardingStateService,
            IBackupKeyHandlingService backupKeyHandlingService)
            : base(
                baseServices,
                backupService,
                preferenceStorageService,
                userClientProvider,
                pageDialogService,
                backupKeyHandlingService)
        {
            // Commands are created before the service fields are assigned; this is fine because
            // the handlers run only later, when a command fires.
            this.ComfortModeSignInCommand = this.CreateCommand(this.OnContinueWithComfortModeSignInAsync);
            this.ComfortModeSignUpCommand = this.CreateCommand(this.OnContinueWithComfortModeSignUpAsync);
            this.FurtherInformationCommand = this.CreateCommand(this.OnFurtherInformationAsync);
            this.SwitchToPlusmodeCommand = this.CreateCommand(this.OnSwitchToPlusmodeAsync);
            this.ContinueInLocalmodeCommand = this.CreateCommand(this.OnContinueInLocalmodeCommandAsync);
            this.BackCommand = this.CreateCommand(this.OnBackAsync);

            this.appStateService = appStateService;
            this.userInteractionService = userInteractionService;
            this.onboardingWizard = onboardingWizard;
            this.onboardingStateService = onboardingStateService;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Runs after the base navigation handling. An onboarding state of Unknown counts as
            // after onboarding: in that case the after-onboarding header shows and Back goes to
            // the dashboard, while any other state gives the before-onboarding header and the
            // welcome page.
            this.IsAfterOnboarding = this.onboardingWizard.StateService.CurrentOnboardingState == Common.OnboardingState.Unknown;
        }

        private async Task OnContinueWithComfortModeSignUpAsync()
        {
            // Sign-up passes DoSignUp and, unlike sign-in, neither sets the migrate flag nor names
            // a fallback page.
            var doSignInParameters = new NavigationParameters()
            {
                { "StartComfortMode", true },
                { "DoSignUp", true },
            };

            // The leading slash makes this an absolute Prism navigation, which replaces the
            // navigation stack instead of pushing onto it.
            await NavigationService.NavigateAsync("/UserWelcomePage", doSignInParameters).ConfigureAwait(true);
        }

        private async Task OnContinueWithComfortModeSignInAsync()
        {
            // Sign-in passes DoLogin and names this page under SignInFailedPage.
            var doSignInParameters = new NavigationParameters()
            {
                { "StartComfortMode", true },
                { "DoLogin", true },
                { "SignInFailedPage", "UpgradeToComfortModePage" },
            };

            // The flag is set before navigating, so it is already true while the navigation to the
            // welcome page runs.
            this.appStateService.Migrate = true;

            await NavigationService.NavigateAsync("/UserWelcomePage", doSignInParameters).ConfigureAwait(true);
        }

        private async Task OnFurtherInformationAsync()
        {
            await Browser.OpenAsync(new Uri(Translations.ComfortModeFurtherInfoUrl)).ConfigureAwait(true);
        }

        private async Task OnBackAsync()
        {
            // After onboarding, Back resets to the dashboard with the device overview tab
            // selected; otherwise it resets to the welcome page.
            if (this.isAfterOnboarding)
            {
                await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
            }
        }

        private async Task OnSwitchToPlusmodeAsync()
        {
            // Records the currently selected device as the one needing comfort mode, then
            // continues along the same path as a normal sign-in, including setting the migrate
            // flag.
            this.onboardingStateService.SelectedDeviceComfortModeRequired =
                this.onboardingWizard.StateService.SelectedDevice;

            await this.OnContinueWithComfortModeSignInAsync().ConfigureAwait(true);
        }

        private async Task OnContinueInLocalmodeCommandAsync()
        {
            var confirmNavigation = await this.userInteractionService.DisplayDialogAsync(
                Translations.LaterToPlusHeader,
                Translations.LaterToPlusInfotext,
                Translations.Continue,
                Translations.Cancel).ConfigureAwait(true);

            // Navigation happens only when the dialog returns true; otherwise the user stays on
            // this page.
            if (confirmNavigation)
            {
                // A relative path with no leading slash, so this page is pushed onto the current
                // stack instead of resetting it.
                await NavigationService.NavigateAsync("OnboardingModePage").ConfigureAwait(true);
            }
        }
    }
}
