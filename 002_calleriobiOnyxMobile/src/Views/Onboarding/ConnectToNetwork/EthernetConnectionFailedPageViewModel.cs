/*
 * Offers two ways out after a failed wired connection: retry the device connection through the
 * onboarding wizard, or switch the selected device to Bluetooth and go to the Wi-Fi scan page.
 * Both commands read the wizard field only when they run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    public class EthernetConnectionFailedPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        public ICommand RetryCommand { get; set; }

        public ICommand ChooseDifferentNetworkCommand { get; }

        public EthernetConnectionFailedPageViewModel(IBaseServices baseServices, IOnboardingWizard onboardingWizard, ILogger<EthernetConnectionFailedPageViewModel> logger)
            : base(baseServices)
        {
            // The commands are built before the null check below, which still works because the
            // field is read only when a command executes.
            RetryCommand = this.CreateCommand(RetryCommandAsync);
            ChooseDifferentNetworkCommand = this.CreateCommand(NavigatedToScanWifiAsync);
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
        }

        private async Task RetryCommandAsync()
        {
            // The wizard decides the next destination, and its result is passed directly to
            // navigation.
            var wizardResult = onboardingWizard.Device.ConnectDevice();
            // ConfigureAwait(true) resumes on the captured context, keeping any work after
            // navigation on the UI thread.
            await NavigationService.NavigateAsync(wizardResult).ConfigureAwait(true);
        }

        private async Task NavigatedToScanWifiAsync()
        {
            // Changes the selected device in the wizard's shared state before navigating, so the
            // switch has already happened by the time the scan page opens.
            onboardingWizard.StateService.SelectedDevice.ConnectionType = ConnectionType.Bluetooth;
            await NavigationService.NavigateAsync("ScanWifiPage", parameters: null).ConfigureAwait(true);
        }
    }
}
