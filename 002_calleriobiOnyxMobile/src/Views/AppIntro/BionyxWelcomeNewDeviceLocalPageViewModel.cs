/*
 * Welcome-screen page model that offers local mode through two commands. Continue asks the startup
 * service to start local mode and navigates to the wizard result it returns. Learn more opens a
 * translated address in the system-preferred browser. IsBusy is cleared both at construction and
 * on every navigation to the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using Prism.Navigation;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    public class BionyxWelcomeNewDeviceLocalPageViewModel : PageViewModel
    {
        private readonly ApplicationStartupService applicationStartupService;
        public ICommand ContinueCommand { get; set; }

        public ICommand LearnMoreCommand { get; set; }

        public BionyxWelcomeNewDeviceLocalPageViewModel(IBaseServices baseServices, ApplicationStartupService applicationStartupService) : base(baseServices)
        {
            // Fails at construction when the startup service is missing, because the continue
            // command depends on it.
            this.applicationStartupService = applicationStartupService ?? throw new ArgumentNullException(nameof(applicationStartupService));

            ContinueCommand = this.CreateCommand(OnContinueCommandAsync);
            LearnMoreCommand = this.CreateCommand(OnLearnMoreCommandAsync);

            IsBusy = false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Clearing the flag here, not only in the constructor, means a return to this page
            // also starts with IsBusy false.
            IsBusy = false;
        }

        private async Task OnContinueCommandAsync()
        {
            // Local mode is started first, and its result decides where navigation goes.
            WizardNavigationResult navigationResult = this.applicationStartupService.StartLocalMode();
            
            await this.NavigationService.NavigateAsync(navigationResult)
                .ConfigureAwait(true);
        }

        private async Task OnLearnMoreCommandAsync()
        {
            await Browser.OpenAsync(new Uri(Translations.LocalModeFurtherInfoUrl), BrowserLaunchMode.SystemPreferred)
                .ConfigureAwait(true);
        }
    }
}
