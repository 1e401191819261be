/*
 * Backs a page that offers two ways on: go back, or pick another network. Retry goes back one page
 * and, when a device id arrived with the navigation parameters, sends that id back along with it.
 * The other command navigates two levels up and then on to AvailableNetworksPage.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ScanWifi
{
    public class NoInternetConnectionPageViewModel : PageViewModel
    {
        /// <summary>
        /// Set only in OnNavigatedTo. It stays null if no "DeviceId" parameter ever arrived, and
        /// then going back carries no parameters.
        /// </summary>
        private string deviceId;

        public ICommand RetryCommand { get; }

        public ICommand ChooseDifferentCommand { get; set; }

        public NoInternetConnectionPageViewModel(
            IBaseServices baseServices,
            ILogger<NoInternetConnectionPageViewModel> logger)
            : base(baseServices)
        {
            this.RetryCommand = this.CreateCommand(this.NavigateBackAsync);

            // The "../../" prefix pops two pages before AvailableNetworksPage is pushed.
            this.ChooseDifferentCommand = this.CreateCommand(async () =>
                await this.NavigationService.NavigateAsync("../../AvailableNetworksPage", null).ConfigureAwait(true));
        }

        #region Methods

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A later arrival without "DeviceId" leaves any earlier value in place.
            if (parameters.TryGetValue("DeviceId", out string deviceId))
            {
                this.deviceId = deviceId;
            }
        }

        private async Task NavigateBackAsync()
        {
            if (this.deviceId != null)
            {
                var navigationParameters = new NavigationParameters
                {
                    { "DeviceId", this.deviceId },
                };

                await this.NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
            }
            else
            {
                await this.NavigationService.GoBackAsync(null).ConfigureAwait(true);
            }
        }

        #endregion
    }
}
