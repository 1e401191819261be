/*
 * Backs the result page shown after a local-mode device initialization step in onboarding. On
 * arrival it checks the navigation parameters for an "Exception" key to decide whether to show a
 * localized failure caption, and HasError follows Error. Done asks the onboarding wizard for the
 * success destination, Cancel awaits its exit destination, and Retry navigates back to the
 * initialize page; each target goes to the navigation service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Localization;
using Prism.Navigation;
namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeInitializeDevice
{
    public class LocalModeInitializeDeviceResultPageViewModel : PageViewModel
    {
        /// <summary>
        /// Supplies the navigation targets used by Done and Cancel.
        /// </summary>
        private readonly Onboarding.Wizard.IOnboardingWizard onboardingWizard;

   
        public ICommand DoneCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand RetryCommand { get; }

        private bool hasError;
        public bool HasError
        {
            get => hasError;
            set => SetProperty(ref hasError, value);
        }

        private string error;
        public string Error
        {
            get => error;
            set
            {
                // HasError is recomputed only when Error actually changes; null, empty or
                // whitespace text makes it false.
                if (SetProperty(ref error, value))
                {
                    HasError = !string.IsNullOrWhiteSpace(error);
                }
            } 
        }

        public LocalModeInitializeDeviceResultPageViewModel(IBaseServices baseServices, Onboarding.Wizard.IOnboardingWizard onboardingWizard) : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard;

            DoneCommand = this.CreateCommand(DoneAsync);
            CancelCommand = this.CreateCommand(CancelAsync);
            RetryCommand = this.CreateCommand(RetryAsync);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only the key's presence matters; its value is never read.
            if (parameters.ContainsKey("Exception"))
            {
                Error = Translations.AddUserFailedCaption;
            }
            else
            {
                // Resetting to null clears any earlier caption, which turns HasError off through
                // the Error setter.
                Error = default;
            }            
        }
        
        private async Task DoneAsync()
        {
            // Unlike the exit path, the success target is obtained synchronously.
            var result = onboardingWizard.OnboardingSuccess();
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        private async Task CancelAsync()
        {
            var result = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        private async Task RetryAsync()
        {
            await NavigationService.NavigateAsync("LocalModeInitializeDevicePage", null).ConfigureAwait(true);
        }
    }
}
