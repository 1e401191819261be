/*
 * Backs a page shown when a device search has found nothing, with a retry and a cancel command
 * that both branch on IsBionyxMode. In that mode, retry asks the onboarding wizard for a
 * navigation target built from the parameters saved when the page was navigated to. Otherwise it
 * opens the reconnect search page with a flag set. Cancel navigates with an absolute path to the
 * dashboard or the welcome page. Retry relies on OnNavigatedTo having stored those parameters
 * first.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SearchDevice
{
    public class NoDeviceFoundPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingDeviceWizard; 
        /// <summary>
        /// Holds the whole parameter set from the latest arrival. It is passed to the wizard
        /// unchanged, and stays null until OnNavigatedTo runs.
        /// </summary>
        private INavigationParameters navigationParameters;

        public ICommand CancelCommand { get; set; }

        public ICommand RetryCommand { get; set; }

        public NoDeviceFoundPageViewModel(
            IOnboardingWizard onboardingDeviceWizard,
            IBaseServices baseServices)
            : base(baseServices)
        {
            this.onboardingDeviceWizard = onboardingDeviceWizard ?? throw new ArgumentNullException(nameof(onboardingDeviceWizard));

            this.CancelCommand = this.CreateCommand(this.OnCancelAsync);
            this.RetryCommand = this.CreateCommand(this.OnRetryAsync);
        }

        #region Methods

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            this.navigationParameters = parameters;
        }

        private async Task OnRetryAsync()
        {
            if (this.IsBionyxMode)
            {
                // The wizard's result goes straight to NavigateAsync, so the wizard alone decides
                // where a retry leads.
                var navigationResult = this.onboardingDeviceWizard.SearchDevices(this.navigationParameters);
                await this.NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
            }
            else
            {
                // This local hides the field of the same name, so the saved parameters are not
                // forwarded in this branch.
                var navigationParameters = new NavigationParameters
                {
                    { "ReconnectToDifferentDevice", true },
                };

                await this.NavigationService.NavigateAsync("SearchDeviceForReconnectPage", navigationParameters).ConfigureAwait(true);
            }
        }

        private async Task OnCancelAsync()
        {
            if (this.IsBionyxMode)
            {
                // The leading slash makes this an absolute Prism navigation, which resets the
                // navigation stack. The query string picks the dashboard's starting tab.
                await this.NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage", null).ConfigureAwait(true);
            }
            else
            {
                await this.NavigationService.NavigateAsync("/BionyxWelcomePage", null).ConfigureAwait(true);
            }
        }

        #endregion
    }
}
