/*
 * Shows the devices that the onboarding wizard hands over as selectable entries, and lets the user
 * search again, pick a device or leave the onboarding. Devices arrive either through the
 * navigation parameters in OnNavigatedTo or from a new scan in RefreshAsync, and both paths go
 * through ShowDevices. ShowDevices gives each connection its own continue command and the one
 * shared further-info command. Picking a device stores it as the app-wide connection and then asks
 * the wizard for the next page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SelectDevice
{
    /// <summary>
    /// Lists the devices a search found when the wizard could not pick one itself (several
    /// devices, an old firmware or a chargeable device). Tapping a device continues the
    /// onboarding with it; pulling down searches again.
    /// </summary>
    public class SelectDevicePageViewModel : PageViewModel
    {
        /// <summary>
        /// Height of one device card in the list, spacing included.
        /// </summary>
        private const double DeviceCardHeight = 112;

        private readonly IOnboardingWizard onboardingWizard;
        private readonly IDeviceScanService deviceScanService;
        private readonly IAppStateService appStateService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<SelectDevicePageViewModel> logger;

        /// <summary>
        /// Given to each device entry that needs comfort mode: shows what comfort mode is.
        /// </summary>
        private readonly ICommand furtherInfoCommand;

        /// <summary>
        /// Starts as an empty list, not null, so the count text reads "0 …" and the list height is
        /// 0 before any devices arrive.
        /// </summary>
        private List<SelectableDeviceViewModel> devices = new List<SelectableDeviceViewModel>();
        private bool isRefreshing;

        /// <summary>
        /// Every dependency is required: a null argument throws at construction. The commands are
        /// created once here, so every device entry shares the same further-info command instance.
        /// </summary>
        public SelectDevicePageViewModel(
            IBaseServices baseServices,
            IOnboardingWizard onboardingWizard,
            IDeviceScanService deviceScanService,
            IAppStateService appStateService,
            IUserInteractionService userInteractionService,
            ILogger<SelectDevicePageViewModel> logger)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.deviceScanService = deviceScanService ?? throw new ArgumentNullException(nameof(deviceScanService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            RefreshCommand = this.CreateCommand(RefreshAsync);
            ExitCommand = this.CreateCommand(ExitAsync);
            furtherInfoCommand = this.CreateCommand(OpenFurtherInfoAsync);
        }

        public string Header => Translations.DevicesInRange;

        public string NrOfDevicesText => $"{Devices.Count} {Translations.Devices}";

        /// <summary>
        /// The list is replaced as a whole and never edited in place. For example, assigning three
        /// devices gives a count text of "3 …" and a height of 3 × 112 = 336.
        /// </summary>
        public List<SelectableDeviceViewModel> Devices
        {
            get => devices;
            private set
            {
                // NrOfDevicesText and DevicesCollectionHeight have no setters of their own, so
                // they are raised here on every assignment. Adding to or removing from the list in
                // place would leave both of them stale.
                SetProperty(ref devices, value);
                RaisePropertyChanged(nameof(NrOfDevicesText));
                RaisePropertyChanged(nameof(DevicesCollectionHeight));
            }
        }

        /// <summary>
        /// The list is as high as its cards, so the page scrolls as a whole.
        /// </summary>
        public double DevicesCollectionHeight => Devices.Count * DeviceCardHeight;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public ICommand RefreshCommand { get; }

        public ICommand ExitCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The wizard hands over the devices it found; coming back to this page keeps the list.
            if (parameters != null && parameters.TryGetValue("DeviceList", out IEnumerable<IDeviceConnection> deviceList))
            {
                // When the parameter is missing, or parameters is null, the list shown before is
                // kept unchanged.
                ShowDevices(deviceList);
            }
        }

        private void ShowDevices(IEnumerable<IDeviceConnection> deviceConnections)
        {
            // A null sequence becomes an empty list. Each lambda captures its own
            // deviceConnection, so a tap continues with that card's device. OnboardingMode is read
            // while the entries are built, so a later change only shows after the next rebuild.
            Devices = (deviceConnections ?? Enumerable.Empty<IDeviceConnection>())
                .Select(deviceConnection => new SelectableDeviceViewModel(deviceConnection)
                {
                    OnboardingMode = appStateService.OnboardingMode,
                    ContinueOnboardingCommand = this.CreateCommand(() => ContinueOnboardingAsync(deviceConnection)),
                    FurtherInfoCommand = furtherInfoCommand,
                })
                .ToList();
        }

        private async Task RefreshAsync()
        {
            IsRefreshing = true;
            try
            {
                // The token cancels the scan once the timeout passes. The source is disposed when
                // the try block ends.
                using var scanCancellation = new CancellationTokenSource(Timeouts.BleScanTimeout);
                var foundDevices = await deviceScanService
                    .ScanDevicesAsync(cancellationToken: scanCancellation.Token)
                    .ConfigureAwait(true);

                // The scan result is copied into a list once, so building the entries does not
                // enumerate the scan result again.
                ShowDevices(foundDevices.ToList());
            }
            catch (Exception exception)
            {
                // Any exception from the scan is logged and then shown to the user, whatever its
                // cause. Because Devices is not assigned on this path, the previous list stays on
                // screen.
                logger.LogError(exception, "Searching the devices again failed");
                await userInteractionService
                    .DisplayErrorAsync(Translations.DeviceSearchFailedTitle, Translations.DataAccessErrorMessage, exception)
                    .ConfigureAwait(true);
            }
            finally
            {
                // The pull-to-refresh indicator is cleared after success and after failure alike.
                IsRefreshing = false;
            }
        }

        private async Task ContinueOnboardingAsync(IDeviceConnection deviceConnection)
        {
            // As when the search picks the only device itself, the chosen device becomes the
            // app-wide connection.
            appStateService.CurrentDeviceConnection = deviceConnection;

            // The wizard, not this page, decides where the chosen device leads.
            WizardNavigationResult navigation = onboardingWizard.Device.SelectDevice(deviceConnection);
            await NavigationService.NavigateAsync(navigation).ConfigureAwait(true);
        }

        private async Task OpenFurtherInfoAsync()
        {
            await Browser.OpenAsync(Translations.ComfortModeFurtherInfoUrl).ConfigureAwait(true);
        }

        private async Task ExitAsync()
        {
            // Leaving the onboarding is the only asynchronous wizard step used here. Its result is
            // awaited before the navigation starts.
            var navigation = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync(navigation).ConfigureAwait(true);
        }
    }
}
