/*
 * View model for a migration page that offers three commands, each created in the constructor.
 * Continue clears a comfort-mode selection in the onboarding wizard's shared state and moves on to
 * the Wi-Fi setup page. Further information opens a link in the browser. Cancel resets the
 * onboarding mode, signs out, makes the migration system the current system and returns to the
 * dashboard.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Migration;

public class ConnectDeviceBionyxPageViewModel : PageViewModel
{
    private readonly IAppStateService appStateService;
    private readonly IAuthenticationService authenticationService;
    private readonly IOnboardingWizard onboardingWizard;

    public ConnectDeviceBionyxPageViewModel(IBaseServices baseServices, 
                                            IAuthenticationService authenticationService,
                                            IOnboardingWizard onboardingWizard,
                                            IAppStateService appStateService) : base(baseServices)
    {
        ContinueCommand = this.CreateCommand(OnContinueCommandAsync);
        FartherInformationCommand = this.CreateCommand(OnFurtherInformationAsync);
        CancelCommand = this.CreateCommand(OnCancelCommandAsync);

        this.appStateService = appStateService;
        this.authenticationService = authenticationService;
        this.onboardingWizard = onboardingWizard;
    }
    public ICommand ContinueCommand { get; set; }

    public ICommand FartherInformationCommand { get; set; }

    public ICommand CancelCommand { get; set; }

    private async Task OnContinueCommandAsync()
    {
        // Clearing this before navigating means the later wizard steps start without a
        // comfort-mode choice left over from an earlier pass.
        onboardingWizard.StateService.SelectedDeviceComfortModeRequired = null;
        await NavigationService.NavigateAsync("WifiNetworkRequiredPage").ConfigureAwait(true);
    }

    private async Task OnFurtherInformationAsync()
    {
        await Browser.OpenAsync(Translations.ComfortModeFurtherInfoUrl).ConfigureAwait(true);
    }

    private async Task OnCancelCommandAsync()
    {
        appStateService.OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode.NotSet;
        await authenticationService.SignOutAsync().ConfigureAwait(true);
        // This runs only after sign-out has completed, so the system switch follows the session
        // change.
        appStateService.CurrentSystemId = appStateService.MigrateSystemId;
            // The leading slash makes this an absolute Prism navigation, which replaces the
            // navigation stack instead of pushing a page onto it.
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
    }
}
