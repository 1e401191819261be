/*
 * View model for an info screen with two commands: one opens a further-information link in the
 * system's preferred browser, the other navigates onward. That page is the device-connection page
 * when the app state reports a migration, and the setup choice page otherwise.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using Prism.Navigation;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    public class FutureCostsInfoscreenPageViewModel : PageViewModel
    {
        private readonly IAppStateService appStateService;

        public ICommand FurtherInformationCommand { get; set; }
        public ICommand ContinueCommand { get; set; }

        public FutureCostsInfoscreenPageViewModel(IBaseServices baseServices, IAppStateService appStateService) : base(baseServices)
        {
            this.FurtherInformationCommand = this.CreateCommand(this.OnFurtherInformationAsync);
            this.ContinueCommand = this.CreateCommand(this.OnContinueAsync);

            this.appStateService = appStateService;
            this.IsBusy = false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // IsBusy is cleared on every arrival, including a return to this page, so a busy state
            // from an earlier visit does not carry over.
            this.IsBusy = false;
        }

        private async Task OnFurtherInformationAsync()
        {
            await Browser.OpenAsync(Translations.SmartLivingFurtherInfoUrl, BrowserLaunchMode.SystemPreferred).ConfigureAwait(true);
        }

        private async Task OnContinueAsync()
        {
            // Migrating users skip the setup choice and go straight to connecting a device. The
            // return keeps the second navigation from also running.
            if (this.appStateService.Migrate)
            {
                await this.NavigationService.NavigateAsync("ConnectDeviceBionyxPage").ConfigureAwait(true);
                return;
            }

            await this.NavigationService.NavigateAsync("SetupChoicePage").ConfigureAwait(true);
        }
    }
}
