/*
 * Backs the onboarding screen where the user picks a device type. Its D-line command asks the
 * onboarding wizard for the device-search target and navigates there, passing a device-type filter
 * as a navigation parameter.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ChooseDeviceType
{
    public partial class ChooseDeviceTypePageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        public ChooseDeviceTypePageViewModel(IBaseServices baseServices, IOnboardingWizard onboardingWizard) 
            : base(baseServices) 
        {
            // Navigation targets come from the wizard, so a null wizard fails at construction
            // rather than when a command runs.
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
        }

        /// <summary>
        /// Expression-bodied, so CreateCommand runs again on every read of this property.
        /// </summary>
        public ICommand DlineCommand => this.CreateCommand(OnDlineAsync);

        private async Task OnDlineAsync()
        {
            // The D-line choice filters the search to both DLine and DNode, passed under the key
            // FilterForDeviceType.
            var filterForDeviceType = new OnboardingDeviceType[] { OnboardingDeviceType.DLine, OnboardingDeviceType.DNode };
            var navigationParameters = new NavigationParameters
            {
                { "FilterForDeviceType", filterForDeviceType },
            };
            // ConfigureAwait(true) resumes on the captured context after navigation.
            await NavigationService.NavigateAsync(this.onboardingWizard.SearchDevices(navigationParameters))
                .ConfigureAwait(true);
        }

        public ICommand XlineCommand => this.CreateCommand(OnXlineAsync);
    }
}
