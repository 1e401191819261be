/*
 * Drives an onboarding step that offers the network the wizard already knows, which the user
 * either confirms or replaces. Both commands ask the wizard's connectivity step for the next
 * navigation result and navigate there. They carry along the device id captured in OnNavigatedTo
 * when one was passed. A busy flag, reset on each arrival, keeps repeated taps of continue from
 * starting overlapping navigations.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;

using Microsoft.Extensions.Logging;

using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectWithKnownWifi
{
    public class ConnectWithKnownWifiPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        /// <summary>
        /// Set before continue navigates, and cleared only when that fails or when the page is
        /// arrived at again.
        /// </summary>
        private bool isOnboardingContinuing = false;

        /// <summary>
        /// Null unless a DeviceId parameter arrived; an earlier value is kept when a later arrival
        /// lacks one.
        /// </summary>
        private string? deviceId;

        public ConnectWithKnownWifiPageViewModel(
            IBaseServices baseServices,
            IOnboardingWizard onboardingWizard,
            ILogger<ConnectWithKnownWifiPageViewModel> logger)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));

            this.ContinueCommand = this.CreateCommand(this.OnContinueAsync);
            this.ChooseOtherWifiCommand = this.CreateCommand(this.OnChooseOtherWifiAsync);
        }

        /// <summary>
        /// Null when the wizard holds no known network.
        /// </summary>
        public string? KnownSsid => this.onboardingWizard.Connectivity.KnownNetwork?.Ssid;

        public ICommand ContinueCommand { get; }

        public ICommand ChooseOtherWifiCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reset here so that coming back after a successful continue, which left the flag set,
            // makes the button work again.
            this.isOnboardingContinuing = false;

            if (parameters.TryGetValue("DeviceId", out string? deviceId))
            {
                this.deviceId = deviceId;
            }
        }

        private async Task OnContinueAsync()
        {
            if (this.isOnboardingContinuing == true)
            {
                // continuing onboarding process is already in process
                return;
            }

            this.isOnboardingContinuing = true;

            try
            {
                // If finishing the wizard step or navigating throws, the flag is cleared so the
                // user can retry, and the exception is not rethrown.
                WizardNavigationResult navigationResult = this.onboardingWizard.Connectivity.FinishUseKnown();

                // With a device id, the result's URL is navigated with it as a parameter;
                // otherwise the result itself is handed to navigation.
                if (this.deviceId != null)
                {
                    INavigationParameters navigationParameters = new NavigationParameters
                    {
                        { "DeviceId", this.deviceId },
                    };

                    await this.NavigationService.NavigateAsync(
                        navigationResult.NavigationUrl,
                        navigationParameters)
                        .ConfigureAwait(true);
                }
                else
                {
                    await this.NavigationService.NavigateAsync(navigationResult)
                        .ConfigureAwait(true);
                }
            }
            catch (Exception)
            {
                this.isOnboardingContinuing = false;
            }
        }

        /// <summary>
        /// Unlike continue, this has no busy guard and catches no exceptions.
        /// </summary>
        private async Task OnChooseOtherWifiAsync()
        {
            WizardNavigationResult navigationResult = this.onboardingWizard.Connectivity.ChooseOtherNetwork();

            if (this.deviceId != null)
            {
                INavigationParameters navigationParameters = new NavigationParameters
                {
                    { "DeviceId", this.deviceId },
                };

                await this.NavigationService.NavigateAsync(
                    navigationResult.NavigationUrl,
                    navigationParameters)
                    .ConfigureAwait(true);
            }
            else
            {
                await this.NavigationService.NavigateAsync(navigationResult)
                    .ConfigureAwait(true);
            }
        }
    }
}
