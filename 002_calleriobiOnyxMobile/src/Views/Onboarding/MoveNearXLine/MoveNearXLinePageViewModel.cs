/*
 * Onboarding step that keeps the parameters it was navigated with and, when the user taps next,
 * asks the onboarding wizard for the device-search destination built from them and navigates
 * there.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.MoveNearXLine;

public class MoveNearXLinePageViewModel : PageViewModel
{
    private readonly IOnboardingWizard onboardingWizard;

    /// <summary>
    /// Stored by OnNavigatedTo and null until then; it is passed to the wizard as received.
    /// </summary>
    private INavigationParameters navigationParameters;

    public MoveNearXLinePageViewModel(IBaseServices baseServices, IOnboardingWizard onboardingWizard) : base(baseServices)
    {
        this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
    }

    /// <summary>
    /// CreateCommand is called on every read of this property.
    /// </summary>
    public ICommand NextCommand => this.CreateCommand(this.OnNextAsync);

    public override void OnNavigatedTo(INavigationParameters parameters)
    {
        base.OnNavigatedTo(parameters);
        this.navigationParameters = parameters;
    }

    private async Task OnNextAsync()
    {
        // ConfigureAwait(true) resumes on the captured context after navigation.
        await this.NavigationService.NavigateAsync(this.onboardingWizard.SearchDevices(this.navigationParameters)).ConfigureAwait(true);
    }
}
