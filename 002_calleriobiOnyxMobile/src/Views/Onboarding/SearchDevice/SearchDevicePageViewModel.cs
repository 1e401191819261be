/*
 * Scans for devices in an onboarding step and moves the wizard on to the next page. On navigation
 * the page either pops itself, when it returns from a failed Bluetooth search, or starts a scan
 * under a fresh cancellation source. Results are narrowed by the controller flag, by allowed
 * device types and, in replacement mode, by the article number of the replaced device. The wizard
 * turns the filtered list into a navigation result, which is followed directly only when the
 * backend integrity check passes; otherwise the target is stored on the integrity service and a
 * warning page is shown. Exiting cancels the scan and leaves onboarding through the wizard.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SearchDevice
{
    public class SearchDevicePageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceScanService deviceScanService;
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        private readonly ILogger<SearchDevicePageViewModel> logger;
        /// <summary>
        /// A new source is created for each scan in HandleOnNavigatedToAsync and cancelled by
        /// OnExitAsync; a cancelled token makes ScanDevicesAndNavigateNextPageAsync stop before it
        /// navigates.
        /// </summary>
        private CancellationTokenSource deviceScanCTS;

        public ICommand ExitCommand { get; set; }

        /// <summary>
        /// Decides whether a failure caused by disabled Bluetooth sends the user back to the
        /// previous page or on to the no-adapter page.
        /// </summary>
        private bool SearchFromBluetooth { get; set; }

        public SearchDevicePageViewModel(
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IOnboardingWizard onboardingWizard,
            IIntegrityEvaluationService integrityEvaluationService,
            ILogger<SearchDevicePageViewModel> logger) : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceScanService = deviceScanService ?? throw new ArgumentNullException(nameof(deviceScanService));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Exit cancels any running scan before it leaves onboarding.
            ExitCommand = this.CreateCommand(OnExitAsync);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            //base.OnNavigatedTo() is needed because of PAIR_BLE-433!
            base.OnNavigatedTo(parameters);

            // This should only be true if there was an error on the search page that was opened by the ChooseConnectionMethodViewModel
            parameters.TryGetValue("BackFromBluetooth", out bool backFromBluetooth);
            // Stored before the back-navigation check, so the catch block in
            // HandleOnNavigatedToAsync can read it later.
            SearchFromBluetooth = parameters.GetValue<bool>("SearchFromBluetooth");

            // When returning from a failed Bluetooth search this page is popped, and the scan
            // below is not started.
            if (backFromBluetooth)
            {
                await NavigationService.GoBackAsync().ConfigureAwait(true);
                return;
            }

            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// The cancellation source is created before the try block, so OnExitAsync, which either
        /// catch block may call, has a scan to cancel. An InvalidOperationException is routed by
        /// its message; any other exception shows a generic scan error and exits onboarding.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            deviceScanCTS = new CancellationTokenSource();

            try
            {
                bool filterForController = false;
                // The parameters may be null here. The null-conditional calls then leave the
                // defaults false and null, which mean no controller filter and no device-type
                // filter.
                parameters?.TryGetValue("FilterForController", out filterForController);
                OnboardingDeviceType[] filterForDevices = null;
                parameters?.TryGetValue("FilterForDeviceType", out filterForDevices);

                await ScanDevicesAndNavigateNextPageAsync(filterForController, filterForDevices)
                    .ConfigureAwait(true);
            }
            catch (InvalidOperationException ioex)
            {
                var errorMessage = string.Empty;

                // The disabled-Bluetooth case is recognised only by this exact message text; every
                // other InvalidOperationException is treated as a location problem.
                if (ioex.Message.Contains("Bluetooth must be enabled in order to search devices!"))
                {

                    if (SearchFromBluetooth)
                    {
                        // User clicked on Bluetooth but didn't turn it on or doesn't have a Bluetooth adapter.
                        // Navigate back to ChooseConnectionMethodPage
                        await NavigationService.GoBackAsync().ConfigureAwait(true);
                    }
                    else
                    {
                        // Show "no bluetooth adapter available" if we should scan via "nearby" search
                        await NavigationService.NavigateAsync("NoBluetoothAdapterAvailablePage").ConfigureAwait(true);
                    }
                }
                else
                {
                    // this exception was thrown by Android when trying to sort devices by signal strength (when location is deactivated)
                    errorMessage = Translations.ActivateLocationMessage;

                    // The error is shown first, then onboarding is exited, so the user is not left
                    // on a page with no scan running.
                    await userInteractionService.DisplayErrorAsync(Translations.DeviceSearchFailedTitle, errorMessage, ioex).ConfigureAwait(true);
                    await OnExitAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayErrorAsync(Translations.ScanDeviceErrorTitle, Translations.ScanDeviceErrorMessage, ex).ConfigureAwait(true);
                await OnExitAsync().ConfigureAwait(true);
            }
        }

        private async Task ScanDevicesAndNavigateNextPageAsync(bool filterForController, OnboardingDeviceType[] filterForDevices)
        {
            var availableDevices = await GetAvailableDevicesAsync(filterForController, filterForDevices).ConfigureAwait(true);

            // If the user exited while the scan was running, OnExitAsync has already navigated
            // away, so this result is dropped instead of opening another page.
            if (deviceScanCTS?.IsCancellationRequested == true)
            {
                return;
            }

            var stepResult = onboardingWizard.Device.FinishSearchDevices(availableDevices);
            if (filterForDevices != null)
            {
                // The type filter is added to the wizard's navigation parameters so that it
                // travels with the next navigation.
                stepResult.Parameters.Add("FilterForDeviceType", filterForDevices);
            }

            // When the backend reports a failed check, the planned page and its parameters are
            // stored on the integrity service and the warning page is opened instead of the next
            // step.
            if (!await integrityEvaluationService.GetIntegrityFromBackendAsync().ConfigureAwait(true))
            {
                logger.LogError($"device does not meet integrity policy.");

                integrityEvaluationService.NextPageUrl = stepResult.NavigationUrl;
                integrityEvaluationService.NextPageNavigationParameters = stepResult.Parameters;

                await NavigationService.NavigateAsync(integrityEvaluationService.GetIntegrityWarningPagePath()).ConfigureAwait(true);

                return;
            }

            await NavigationService.NavigateAsync(stepResult).ConfigureAwait(true);
        }

        private async Task<IEnumerable<IDeviceConnection>> GetAvailableDevicesAsync(bool filterForController, OnboardingDeviceType[] filterForDevices)
        {
            // The scan uses deviceScanCTS, so HandleOnNavigatedToAsync must create it before this
            // method is called.
            var availableDevices = await deviceScanService.ScanDevicesAsync(cancellationToken: deviceScanCTS.Token).ConfigureAwait(true);

            if (filterForController)
            {
                // The filters run in sequence, each one narrowing the list left by the one before,
                // and ToList materialises every step.
                availableDevices = availableDevices.Where(d => DeviceTypeHelper.IsController(d.OnboardingType)).ToList();
            }

            if (filterForDevices != null)
            {
                availableDevices = availableDevices.Where(d => filterForDevices.Contains(d.OnboardingType)).ToList();
            }

            if (onboardingWizard.StateService.ReplacementMode)
            {
                // In replacement mode only devices whose serial number parses and whose article
                // number matches the replaced primary device are kept. A scanned device whose
                // serial gives null from Create is dropped before its article number is read.
                DeviceSerialnumber snPrimaryDevice = DeviceSerialnumber.Create(
                    onboardingWizard.StateService.PrimaryReplacedDevice.SerialNumber,
                    false);

                availableDevices = availableDevices.Where(d =>
                        DeviceSerialnumber.Create(d.SerialNumber, false) != null
                        && snPrimaryDevice.Articlenumber == DeviceSerialnumber.Create(d.SerialNumber, false).Articlenumber)
                    .ToList();
            }

            // The count is taken after all filters, so "Devices Found" reports what the wizard
            // receives, not the raw scan result.
            logger.LogInformation(TrackableEvent.DeviceScanned.ToString(), new object[]
            {
                new Dictionary<string, string>
                {
                    { "Step", $"SearchDevices" },
                    { "Devices Found", $"{availableDevices?.Count()}" },
                    { "Filter For Controllers", $"{filterForController}"}
                }
            });

            return availableDevices;
        }

        private async Task OnExitAsync()
        {
            // Cancelling first makes a scan still in progress return early in
            // ScanDevicesAndNavigateNextPageAsync, so it does not navigate after this exit.
            deviceScanCTS?.Cancel();
            var navResult = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync(navResult).ConfigureAwait(true);
        }
    }
}
