/*
 * View model for an onboarding page that offers four actions through commands: exit to the welcome
 * page, open an FAQ page in the browser, search for the device again, or connect a different
 * device. While the page is shown, the app resume event is subscribed, and resuming the app
 * triggers the same search-again action. The ConnectionLost flag read on arrival is passed on when
 * searching again.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppLifecycle;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.Views.Onboarding.DeviceNotInRange
{
    public class DeviceNotInRangePageViewModel : PageViewModel
    {
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly IBrowser browser;
        private readonly IAppLifecycleEvents appLifecycleEvents;
        private readonly ILogger<DeviceNotInRangePageViewModel> logger;

        /// <summary>
        /// Set from the ConnectionLost navigation parameter each time the page is navigated to, and
        /// read later by SearchDeviceAgainAsync.
        /// </summary>
        private bool connectionLost;

        public DeviceNotInRangePageViewModel(
            IBrowser browser,
            IKnownConnectedDevicesService knownConnectedDevicesClient,
            IAppLifecycleEvents appLifecycleEvents,
            ILogger<DeviceNotInRangePageViewModel> logger,
            IBaseServices baseServices)
            : base(baseServices)
        {
            this.browser = browser ?? throw new ArgumentNullException(nameof(browser));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.appLifecycleEvents = appLifecycleEvents ?? throw new ArgumentNullException(nameof(appLifecycleEvents));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Expression-bodied, so CreateCommand is called on every read of this and the following
        /// command properties.
        /// </summary>
        public ICommand ExitCommand => this.CreateCommand(this.OnExitAsync);

        public ICommand FurtherInformationCommand => this.CreateCommand(this.OnFurtherInformationAsync);

        public ICommand SearchDeviceAgainCommand => this.CreateCommand(this.SearchDeviceAgainAsync);

        public ICommand ConnectDifferentDeviceCommand => this.CreateCommand(this.ConnectDifferentDeviceAsync);

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            parameters.TryGetValue("ConnectionLost", out connectionLost);
            // Paired with the unsubscribe in OnNavigatedFrom, so a resume only triggers a search
            // while this page is the one navigated to.
            this.appLifecycleEvents.Resume += this.OnAppResume;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            this.appLifecycleEvents.Resume -= this.OnAppResume;
        }

        private void OnAppResume(object sender, EventArgs e)
        {
            // Runs the command, so resuming the app behaves the same as tapping search again.
            this.SearchDeviceAgainCommand.Execute(null);
        }

        private async Task OnExitAsync()
        {
            // The flag is cleared before navigating, and the leading slash makes the navigation
            // absolute, which replaces the navigation stack with the welcome page.
            this.BaseServices.appStateService.ConnctToDefaultDevice = false;
            await this.NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
        }

        private async Task OnFurtherInformationAsync()
        {
            try
            {
                var url = new Uri("https://www.vendor.example/dline-faq/");
                await this.browser.OpenAsync(url).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so a failed browser open leaves the page
                // as it was.
                this.logger.LogError(e, "ShowFAQError: Error can not open browser");
            }
        }

        private async Task SearchDeviceAgainAsync()
        {
            var navigationParameter = new NavigationParameters();
            // The key is added only when true; otherwise the next page gets an empty parameter
            // set.
            if (connectionLost)
            {
                navigationParameter.Add("ConnectionLost", true);
            }

            await this.NavigationService.NavigateAsync("SearchDeviceForReconnectPage", navigationParameter).ConfigureAwait(true);
        }

        private async Task ConnectDifferentDeviceAsync()
        {
            // This path never forwards ConnectionLost, only the flag for reconnecting to a
            // different device.
            var navigationParameter = new NavigationParameters { { "ReconnectToDifferentDevice", true } };
            await this.NavigationService.NavigateAsync("SearchDeviceForReconnectPage", navigationParameter).ConfigureAwait(true);
        }
    }
}
