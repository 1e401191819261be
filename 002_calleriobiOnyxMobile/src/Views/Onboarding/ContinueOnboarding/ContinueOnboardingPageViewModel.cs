/*
 * View model for a page that lets the user continue with the device the onboarding wizard already
 * holds, or go back and pick a device type. Both commands clear the wizard's selected device
 * before navigating. Continuing hands that device to the wizard, whose SelectDevice result is the
 * navigation target.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ContinueOnboarding
{
    public class ContinueOnboardingPageViewModel : PageViewModel
    {
        public ICommand ContinueCommand { get; }
        public ICommand SearchDifferentDevicesCommand { get; }
        private OnboardingDeviceWizard onboardingDeviceWizard { get; }

        public ContinueOnboardingPageViewModel(IBaseServices baseServices, OnboardingDeviceWizard onboardingDeviceWizard) : base(baseServices)
        {             
            // A missing wizard fails at construction rather than at the first command.
            this.onboardingDeviceWizard = onboardingDeviceWizard ?? throw new ArgumentNullException(nameof(onboardingDeviceWizard));
            this.ContinueCommand = this.CreateCommand(this.ContinueAsync);
            this.SearchDifferentDevicesCommand = this.CreateCommand(this.SearchDifferentDevicesAsync);            
        }

        private async Task ContinueAsync()
        {
            // The selected device is read and passed here, before the reset below clears it.
            var navigationResult = this.onboardingDeviceWizard.SelectDevice(this.onboardingDeviceWizard.GetSelectedLMDevice());

            this.onboardingDeviceWizard.ResetSelectedLMDevice();

            // ConfigureAwait(true) resumes on the captured context after navigation.
            await this.NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }

        private async Task SearchDifferentDevicesAsync()
        {
            // Cleared the same way as in ContinueAsync before leaving this page.
            this.onboardingDeviceWizard.ResetSelectedLMDevice();
            await this.NavigationService.NavigateAsync("ChooseDeviceTypePage").ConfigureAwait(true);
        }
    }
}
