/*
 * Backs the page shown when the device reports no usable PIN code. The back command signs the user
 * out and then resets navigation to the welcome page. The setup command opens the device's PIN
 * settings. When the app resumes, for example after the user returns from those settings, the
 * device PIN status is checked again. If the status is now Available or DisabledInApp, navigation
 * resets to the welcome page with the AutomaticLogin flag set to true.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.FormsServices.ExternalLinks;
using Prism.AppModel;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    public class MissingPinCodeErrorPageViewModel : PageViewModel, IApplicationLifecycleAware
    {
        private readonly IOpenSettingsService openSettingsService;
        private readonly IBiometricAuthenticationService biometricAuthenticationService;
        private readonly IAuthenticationService authenticationService;

        public ICommand BackCommand { get; }
        public ICommand SetupCode { get; }


        public MissingPinCodeErrorPageViewModel(
            IBaseServices baseServices,
            IOpenSettingsService openSettingsService,
            IPreferenceStorageService preferenceStorageService,
            IBiometricAuthenticationService biometricAuthenticationService,
            IAuthenticationService authenticationService) : base(baseServices)
        {
            this.openSettingsService = openSettingsService ?? throw new ArgumentNullException(nameof(openSettingsService));
            this.biometricAuthenticationService = biometricAuthenticationService ?? throw new ArgumentNullException(nameof(biometricAuthenticationService));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));

            BackCommand = this.CreateCommand(NavigateBackAsync);
            SetupCode = this.CreateCommand(OnSetupCode);
        }


        /// <summary>
        /// OnResume must return void to match the lifecycle interface, so it is async void and no
        /// caller observes exceptions from the awaited calls. ConfigureAwait(true) resumes on the
        /// captured context before navigating.
        /// </summary>
        public async void OnResume()
        {
            var pinCodeStatus = await biometricAuthenticationService.IsPinCodeSetOnDeviceAsync().ConfigureAwait(true);
            if (pinCodeStatus is UsePinStatusEnum.Available or UsePinStatusEnum.DisabledInApp)
            {
                var parameters = new NavigationParameters()
                {
                    { "AutomaticLogin", true }
                };
                // The leading slash makes Prism replace the navigation stack, so this error page
                // is not left behind.
                await NavigationService.NavigateAsync("/UserWelcomePage", parameters).ConfigureAwait(true);
            }
        }


        private async Task NavigateBackAsync()
        {
            // Sign-out is awaited to completion before navigation starts.
            await authenticationService.SignOutAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
        }


        private void OnSetupCode()
        {
            openSettingsService.OpenPinCodeSettings();
        }


        /// <summary>
        /// Only resume triggers the PIN recheck; nothing is done when the app goes to sleep.
        /// </summary>
        public void OnSleep()
        {
        }
    }
}
