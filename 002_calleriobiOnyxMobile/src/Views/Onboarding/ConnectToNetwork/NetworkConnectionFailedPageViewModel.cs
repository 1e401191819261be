/*
 * Backs the page shown when joining a network fails, with two commands: go back, or open
 * AvailableNetworksPage. A string "DeviceId" received on arrival is kept in a field. When it is
 * present, the id is passed along on either navigation, so it travels on to whichever page comes
 * next.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    public class NetworkConnectionFailedPageViewModel : PageViewModel
    {
        /// <summary>
        /// Stays null unless OnNavigatedTo received a "DeviceId" value. While it is null,
        /// IsWifiSettingsRequest is false and no id is forwarded.
        /// </summary>
        private string deviceId;

        public NetworkConnectionFailedPageViewModel(IBaseServices baseServices, ILogger<NetworkConnectionFailedPageViewModel> logger)
            : base(baseServices)
        {
            RetryCommand = this.CreateCommand(NavigateBackAsync);
            ChooseDifferentNetworkCommand = this.CreateCommand(NavigatedToSelectWifiAsync);
        }

        public ICommand RetryCommand { get; set; }

        public ICommand ChooseDifferentNetworkCommand { get; }

        private bool IsWifiSettingsRequest => deviceId != null;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // When the key is absent the field is not reset, so a value from an earlier arrival on
            // this same instance would still be forwarded.
            if (parameters.TryGetValue("DeviceId", out string deviceIdFromWifi))
            {
                deviceId = deviceIdFromWifi;
            }
        }

        private async Task NavigateBackAsync()
        {
            var parameters = new NavigationParameters();

            // The id is added only when one exists; otherwise the previous page receives an empty
            // parameter set.
            if (IsWifiSettingsRequest)
            {
                parameters.Add("DeviceId", deviceId);
            }

            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }

        private async Task NavigatedToSelectWifiAsync()
        {
            var parameters = new NavigationParameters();

            // Uses the same rule as NavigateBackAsync, so both commands forward the id
            // identically.
            if (IsWifiSettingsRequest)
            {
                parameters.Add("DeviceId", deviceId);
            }

            await NavigationService.NavigateAsync("AvailableNetworksPage", parameters).ConfigureAwait(true);
        }
    }
}
