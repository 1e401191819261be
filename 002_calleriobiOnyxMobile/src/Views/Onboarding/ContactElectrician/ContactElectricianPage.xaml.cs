/*
 * Onboarding step that offers contact with an electrician, pairing a XAML page with a view model
 * that exposes three navigation commands. Each time the page is navigated to, the view model asks
 * the onboarding wizard for the next step and stores it. Continue navigates to that stored step.
 * Continue Later jumps to the dashboard, and Back goes to the device page.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ContactElectrician
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactElectricianPage : TitlebarPage
    {
        public ContactElectricianPage()
        {
            // Loads the XAML layout, which the XamlCompilation attribute has compiled ahead of
            // time.
            InitializeComponent();
        }
    }

    public class ContactElectricianPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        /// <summary>
        /// Set only in OnNavigatedTo, so Continue relies on that call having run first.
        /// </summary>
        private WizardNavigationResult nextStep;

        public ContactElectricianPageViewModel(IOnboardingWizard onboardingWizard, IBaseServices baseServices, ILogger<ContactElectricianPageViewModel> logger)
            : base(baseServices)
        {
            // A missing wizard fails at construction rather than at the first navigation.
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            BackCommand = this.CreateCommand(OnBackAsync);
            ContinueCommand = this.CreateCommand(OnContinueAsync);
            ContinueLaterCommand = this.CreateCommand(OnContinueLaterAsync);
        }

        public System.Windows.Input.ICommand BackCommand { get; set; }

        public System.Windows.Input.ICommand ContinueCommand { get; set; }

        public System.Windows.Input.ICommand ContinueLaterCommand { get; set; }

        public override void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Recomputed on every arrival, replacing any earlier value.
            this.nextStep = onboardingWizard.ContactElectrician();
        }

        private async System.Threading.Tasks.Task OnContinueAsync()
        {
            await NavigationService.NavigateAsync(nextStep).ConfigureAwait(true);
        }

        private async System.Threading.Tasks.Task OnContinueLaterAsync()
        {
            // The leading slash makes Prism reset the navigation stack, and selectedTab picks the
            // device overview tab.
            await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
        }

        private async System.Threading.Tasks.Task OnBackAsync()
        {
            await NavigationService.NavigateAsync("GoToDevicePage").ConfigureAwait(true);
        }
    }
}
