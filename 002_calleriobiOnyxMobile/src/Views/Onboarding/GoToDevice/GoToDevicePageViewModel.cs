/*
 * View model for the onboarding step that gets the user to their device. If the wizard's shared
 * state already holds a selected device, continuing hands that single device to the wizard.
 * Otherwise a timed scan collects nearby devices, keeps only the controllers, and passes them to
 * the wizard. In both paths the wizard returns the navigation result that is then followed. Two
 * further commands lead back to the dashboard or to the contact-electrician page.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;

namespace callerio.biOnyx.Mobile.Views.Onboarding.GoToDevice
{
    public class GoToDevicePageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IDeviceScanService deviceScanService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<GoToDevicePageViewModel> logger;

        /// <summary>
        /// Recomputed on every read from the wizard state, so it reflects any device selected after
        /// this view model was created.
        /// </summary>
        public bool IsSearchNecessary => onboardingWizard.StateService.SelectedDevice == null;

        public ICommand BackCommand { get; }
        public ICommand StartSearchCommand { get; }
        public ICommand ContinueCommand { get; }
        public ICommand DontKnowCommand { get; }

        public GoToDevicePageViewModel(
            IOnboardingWizard onboardingWizard,
            IDeviceScanService deviceScanService,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<GoToDevicePageViewModel> logger)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.deviceScanService = deviceScanService ?? throw new ArgumentNullException(nameof(deviceScanService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            BackCommand = this.CreateCommand(OnBackAsync);
            StartSearchCommand = this.CreateCommand(SearchDevicesAsync);
            ContinueCommand = this.CreateCommand(ContinueAsync);
            DontKnowCommand = this.CreateCommand(OnDontKnowAsync);
        }

        private async Task ContinueAsync()
        {
            var navigationParams = new IDeviceConnection[]
            {
                onboardingWizard.StateService.SelectedDevice
            };

            // The single selected device is passed with false here, while the scan path passes the
            // scan result with true. The wizard decides the next page from these.
            WizardNavigationResult navigation = onboardingWizard.Device.FinishSearchDevices(navigationParams, false);
            await NavigationService.NavigateAsync(navigation).ConfigureAwait(true);
        }

        private async Task SearchDevicesAsync()
        {
            IsBusy = true;

            try
            {
                // The token cancels the scan once Timeouts.BleScanTimeout elapses. The `using`
                // disposes the source when the try block ends.
                using var deviceScanCTS = new CancellationTokenSource(Timeouts.BleScanTimeout);
                var devices = await deviceScanService
                    .ScanDevicesAsync(cancellationToken: deviceScanCTS.Token)
                    .ConfigureAwait(true);

                // Where is lazy, so the controller filter runs again each time the sequence is
                // enumerated: once by Count() for the log and again by the wizard.
                var controllers = devices
                    .Where(device => device.OnboardingType.ToDeviceType().IsController());

                // Logs the devices-found event name with the step and the number of controllers.
                // Zero is logged as "0".
                logger.LogInformation(TrackableEvent.DevicesFound.ToString(), new[]
                {
                    new Dictionary<string, string>()
                    {
                        { "Step", "GoToDeviceAsync" },
                        { "Devices Found", $"{controllers?.Count()}" }
                    }
                });

                WizardNavigationResult navigation = onboardingWizard.Device.FinishSearchDevices(controllers, true);
                await NavigationService.NavigateAsync(navigation).ConfigureAwait(true);
                // The busy flag is cleared only after navigation completes. Each catch clears it
                // as well, so a throw from the scan, the wizard or the navigation does not leave
                // the page busy.
                IsBusy = false;
            }
            catch (ForbiddenException)
            {
                // Being forbidden sends the user to the logged-out page with no error dialog or
                // log entry.
                IsBusy = false;
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                // Any other failure logs only the message, shows a data-access error with the
                // exception, and leaves the user on this page to retry.
                IsBusy = false;
                logger.LogError(exception.Message);

                await userInteractionService
                    .DisplayErrorAsync(
                        Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage,
                        exception)
                    .ConfigureAwait(true);
            }
        }

        private async Task OnDontKnowAsync()
        {
            // Offered to users who cannot identify their device, instead of searching.
            await NavigationService.NavigateAsync("ContactElectricianPage").ConfigureAwait(true);
        }

        /// <summary>
        /// The query parameter opens the dashboard with its device overview tab selected.
        /// </summary>
        private async Task OnBackAsync()
        {
            // dashboard page
            await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
        }
    }
}
