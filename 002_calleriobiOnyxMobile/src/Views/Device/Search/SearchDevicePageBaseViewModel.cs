/*
 * Runs a device search page. On arrival it reads the navigation parameters and builds a device ID
 * filter. It then lets the subclass set the title texts and BLE service type, scans over BLE, and
 * hands the filtered result to the subclass to navigate on. OnNavigatedTo fixes that order, and
 * DeviceScanCTS is the state the steps share: a new one is made for each scan, and cleanup on exit
 * cancels it. Cleanup also resets the onboarding mode, disconnects the current device and resets
 * app state. A scan failure leads to a Bluetooth-off page, to an error dialog followed by exit, or
 * to a quiet return once the page has been left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared.Device;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Device.Search
{
    /// <summary>
    /// Base class for two device search scenarios.
    /// 1. The search for a device, to which the app should connect, after the device was selected in a different scan page.
    /// 2. The BLE Update device search.
    /// Both of the different user occurrences should be handled in the specific view models. / Differentiate
    /// </summary>
    /// <seealso cref="callerio.biOnyx.Mobile.Common.PageViewModels.PageViewModel" />
    public abstract class SearchDevicePageBaseViewModel : PageViewModel
    {
        private string title;
        private string subTitle;

        /// <summary>
        /// Rejects null services. The exit command runs cleanup first and then the redirect.
        /// </summary>
        protected SearchDevicePageBaseViewModel(IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IPreferenceStorageService preferenceStorageService,
            ILogger<SearchDevicePageBaseViewModel> logger)
            : base(baseServices)
        {
            DeviceScanService = deviceScanService ?? throw new ArgumentNullException(nameof(deviceScanService));
            PreferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));

            IsDeviceSearchPageActive = true;
            ExitCommand = this.CreateCommand(OnExitAsync);
        }

        public bool IsDeviceSearchPageActive { get; set; }

        protected IDeviceScanService DeviceScanService { get; }

        protected IPreferenceStorageService PreferenceStorageService { get; }

        protected ILogger<SearchDevicePageBaseViewModel> Logger { get; }

        public ICommand ExitCommand { get; set; }

        /// <summary>
        /// Taken from the navigation parameter of the same name. When true, a Bluetooth-disabled
        /// scan error goes back a page instead of opening the no-adapter page.
        /// </summary>
        private bool SearchFromBluetooth { get; set; }

        /// <summary>
        /// When true, OnNavigatedTo goes back at once and never scans.
        /// </summary>
        private bool BackFromBluetooth { get; set; }

        protected bool FilterForController { get; set; }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public string SubTitle
        {
            get => subTitle;
            set => SetProperty(ref subTitle, value);
        }

        /// <summary>
        /// Is used if we want to connect to a specific device from a backup. If a BLE Update is needed, we want to prevent search for other devices.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// If this property is set from the navigation parameter, only certain device types are displayed during the scan.
        /// </summary>
        public IEnumerable<OnboardingDeviceType> FilterForDevices { get; set; }

        /// <summary>
        /// Rebuilt empty on each navigation and filled by CreateFilterListBeforeDeviceSearch. In
        /// the base flow, FilterForDeviceIds then refers to this same list.
        /// </summary>
        public List<string> DeviceIds { get; set; }

        public List<string> FilterForDeviceIds { get; set; }

        /// <summary>
        /// Set by the subclass in SetServiceType before the scan, and passed to every scan call.
        /// </summary>
        public BleServiceType ServiceType { get; set; }

        /// <summary>
        /// Replaced on each scan. CleanupAsync cancels it so that a late scan result is dropped
        /// instead of navigating.
        /// </summary>
        protected CancellationTokenSource DeviceScanCTS { get; set; }

        /// <inheritdoc />
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Missing keys keep the defaults: false for the flags, and null for the type array, ID
            // list and ID.
            parameters.TryGetValue("BackFromBluetooth", out bool backFromBluetooth);
            parameters.TryGetValue("SearchFromBluetooth", out bool searchFromBluetooth);
            parameters.TryGetValue("FilterForController", out bool filterForController);
            parameters.TryGetValue("FilterForDeviceType", out OnboardingDeviceType[] filterForDeviceType);
            parameters.TryGetValue("DeviceIds", out List<string> filterForDeviceIds);
            parameters.TryGetValue("DeviceId", out string deviceId);

            BackFromBluetooth = backFromBluetooth;
            SearchFromBluetooth = searchFromBluetooth;
            FilterForController = filterForController;
            FilterForDevices = filterForDeviceType;
            FilterForDeviceIds = filterForDeviceIds;
            DeviceId = deviceId;

            // Skip this page if the bluetooth adapter got activated
            if (BackFromBluetooth)
            {
                await NavigationService.GoBackAsync().ConfigureAwait(true);
                return;
            }

            // A fresh list on each visit, so IDs from an earlier navigation do not carry over.
            DeviceIds = new List<string>();

            // Must run before the scan, because ScanLogicAsync picks a single-device or a full
            // scan from the count of FilterForDeviceIds.
            CreateFilterListBeforeDeviceSearch();

            ChangeViewElements();

            SetServiceType();

            await HandleScanAndNavigationAsync().ConfigureAwait(true);
        }

        protected abstract Task NavigateAsync(IEnumerable<IDeviceConnection> devices);

        protected abstract void ChangeViewElements();

        /// <summary>
        /// Merges DeviceId and the passed ID list into DeviceIds without duplicates. For example,
        /// DeviceId "A" with the list ["A","B"] gives ["A","B"]. With neither given the list stays
        /// empty, and the ID filter is later skipped.
        /// </summary>
        protected virtual void CreateFilterListBeforeDeviceSearch()
        {
            // Add given device ID from navigation parameter.
            if (!string.IsNullOrEmpty(DeviceId))
            {
                DeviceIds.Add(DeviceId);
            }

            if (FilterForDeviceIds != null && FilterForDeviceIds.Any())
            {
                // Prevent double entries into the device id list.
                foreach (string deviceId in FilterForDeviceIds)
                {
                    if (!DeviceIds.Contains(deviceId))
                    {
                        DeviceIds.Add(deviceId);
                    }
                }
            }

            // From here FilterForDeviceIds is not null; an empty list means no ID filtering.
            FilterForDeviceIds = DeviceIds;
        }

        /// <summary>
        /// Runs one scan-and-navigate cycle. Failures are caught by type and turned into navigation
        /// or an error dialog, not passed on to the async void caller.
        /// </summary>
        internal async Task HandleScanAndNavigationAsync()
        {
            DeviceScanCTS = new CancellationTokenSource();
            try
            {
                IEnumerable<IDeviceConnection> devices = await GetAvailableDevicesAsync().ConfigureAwait(true);
                // If the page was left during the scan, the result is discarded instead of
                // navigating away from a page that is no longer shown.
                if (DeviceScanCTS == null || DeviceScanCTS.IsCancellationRequested)
                {
                    return;
                }

                await NavigateAsync(devices).ConfigureAwait(true);
            }
            catch (InvalidOperationException exception) when (exception.Message.Contains("Bluetooth must be enabled in order to search devices!", StringComparison.OrdinalIgnoreCase))
            {
                if (SearchFromBluetooth)
                {
                    // Goes back to the scanning device list, if the user took the detour to the system settings and then back to the app.
                    await NavigationService.GoBackAsync().ConfigureAwait(true);
                    return;
                }

                // All Search Device Views without DeviceTypeSelectionFilterSwitch
                // Invitation Mode
                // BLE Update
                NavigationParameters returnNavigation = new NavigationParameters() { { "BackNavigationPath", ReturnToThisPageAfterError() } };
                await NavigationService.NavigateAsync("NoBluetoothAdapterAvailablePage", returnNavigation).ConfigureAwait(true);
            }
            catch (InvalidOperationException exception)
            {
                // Any other invalid-operation failure is shown as a location-activation error,
                // then the page exits through cleanup and redirect.
                await BaseServices.UserInteractionService.DisplayErrorAsync(
                    Translations.DeviceSearchFailedTitle,
                    Translations.ActivateLocationMessage,
                    exception).ConfigureAwait(true);
                await OnExitAsync().ConfigureAwait(true);
            }
            catch (TaskCanceledException cancelException)
            {
                Logger.LogDebug(cancelException, "Scan canceled");
                // The scan is cancelled only where the page is left (the exit command, another
                // way on); as with a result arriving after the cancel, nothing more is done.
                if (DeviceScanCTS.IsCancellationRequested)
                {
                    return;
                }

                // A cancellation that DeviceScanCTS did not request is treated as a failed search,
                // and the page is exited.
                await OnExitAsync().ConfigureAwait(true);
            }
            catch (JsonRPCException ex)
            {
                await JsonRpcExceptionAsync(ex).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await DefaultExceptionAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Scans, applies the post-scan filters, then logs the count that remains after filtering,
        /// together with the controller flag.
        /// </summary>
        private async Task<IEnumerable<IDeviceConnection>> GetAvailableDevicesAsync()
        {
            // Device search and filtering
            IEnumerable<IDeviceConnection> devices = await ScanLogicAsync().ConfigureAwait(true);
            devices = FilteringAfterDeviceSearch(devices);
            Logger.LogInformation(TrackableEvent.ScanForDevices.ToString(),
                new Dictionary<string, string>
                {
                    { "Step", "SearchDevices" },
                    { "Devices Found", $"{devices?.Count()}" },
                    { "Filter For Controllers", FilterForController.ToString() }
                });

            return devices;
        }

        /// <summary>
        /// Filters in a fixed order: controllers only, then allowed onboarding types, then the
        /// subclass's replacement step, then article number from the ID list. Each stage narrows
        /// the one before, and ShouldNotFilter bypasses them all.
        /// </summary>
        protected IEnumerable<IDeviceConnection> FilteringAfterDeviceSearch(IEnumerable<IDeviceConnection> devices)
        {
            if (ShouldNotFilter())
            {
                return devices;
            }

            if (FilterForController)
            {
                devices = devices.Where(d => d.OnboardingType.IsController()).ToList();
            }

            if (FilterForDevices != null)
            {
                devices = devices.Where(d => FilterForDevices.Contains(d.OnboardingType)).ToList();
            }

            devices = ReplacementMode(devices);

            if (FilterForDeviceIds != null && FilterForDeviceIds.Any())
            {
                devices = FilterDevices(devices);
            }

            return devices;
        }

        /// <summary>
        /// True only when a stored background time is more than 30 minutes old and biometrics is
        /// on, which is the default. With no stored time the default is now, so it reads as not
        /// expired. A time stored 31 minutes ago with biometrics on gives true.
        /// </summary>
        protected bool CheckForSessionExpired()
        {
            DateTime appPutInBackgroundTime = PreferenceStorageService.GetPreference("AppPutInBackgroundTime", DateTime.Now);
            bool isBiometricEnabled = PreferenceStorageService.GetPreference("IsBiometricEnabled", true);
            return appPutInBackgroundTime.AddMinutes(30) < DateTime.Now && isBiometricEnabled;
        }

        /// <summary>
        /// Cleanup comes before the redirect, so the scan is cancelled and the connection closed
        /// before the next page opens.
        /// </summary>
        protected async Task OnExitAsync()
        {
            await CleanupAsync().ConfigureAwait(true);
            await RedirectAsync().ConfigureAwait(true);
        }

        protected async Task CleanupAsync()
        {
            // Cancelling first makes a running scan end in the cancel branch or in the post-scan
            // check, and both of those return quietly.
            DeviceScanCTS?.Cancel();

            // Only a granted mode is reset; other modes are left as they are.
            if (BaseServices.appStateService.OnboardingMode is SetOnboardingMode.OnboardingMode.OnboardingGranted)
            {
                // Reset app mode from invitation onboarding
                BaseServices.appStateService.OnboardingMode = SetOnboardingMode.OnboardingMode.OnboardingDenied;
            }

            // Disconnect from bluetooth as you have left the page
            if (BaseServices.appStateService.CurrentDeviceConnection != null && BaseServices.appStateService.CurrentDeviceConnection.IsConnected)
            {
                await BaseServices.appStateService.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
                // Cleared after disconnecting so that the app state holds no connection.
                BaseServices.appStateService.CurrentDeviceConnection = null;
            }

            // Reset app state
            await BaseServices.appStateService.ResetAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Matches by the article number taken from each serial, not by the full serial. A device
        /// passes when its serial parses and its article number equals that of any ID in the filter
        /// list, so two units with the same article number both pass.
        /// </summary>
        protected IEnumerable<IDeviceConnection> FilterDevices(IEnumerable<IDeviceConnection> devices)
        {
            IEnumerable<uint> articlenumbers = FilterForDeviceIds.Select(f => DeviceSerialnumber.Create(f).Articlenumber);
            // Devices whose serial number does not parse into a DeviceSerialnumber are dropped.
            devices = devices.Where(d => DeviceSerialnumber.Create(d.SerialNumber) != null && articlenumbers.Contains(DeviceSerialnumber.Create(d.SerialNumber).Articlenumber));
            return devices;
        }

        /// <summary>
        /// Shows the reconnect prompt, then exits the page; subclasses may override it.
        /// </summary>
        protected virtual async Task JsonRpcExceptionAsync(JsonRPCException ex)
        {
            await BaseServices.UserInteractionService.DisplayErrorAsync(
                Translations.ReconnectDeviceTitle,
                Translations.ReconnectDeviceMessage,
                ex).ConfigureAwait(true);
            await OnExitAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Fallback for any other failure in the cycle: a generic scan error, then exit.
        /// </summary>
        protected virtual async Task DefaultExceptionAsync(Exception ex)
        {
            await BaseServices.UserInteractionService.DisplayErrorAsync(
                Translations.ScanDeviceErrorTitle,
                Translations.ScanDeviceErrorMessage,
                ex).ConfigureAwait(true);
            await OnExitAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Hook between type filtering and ID filtering; by default it returns the input unchanged.
        /// </summary>
        protected virtual IEnumerable<IDeviceConnection> ReplacementMode(IEnumerable<IDeviceConnection> devices)
        {
            return devices;
        }

        /// <summary>
        /// Returning true skips all post-scan filters.
        /// </summary>
        protected virtual bool ShouldNotFilter()
        {
            return false;
        }

        /// <summary>
        /// Exactly one ID in the filter list selects a single-device scan for that ID. Zero or
        /// several IDs, or a null list, scan for all devices and leave the narrowing to
        /// FilteringAfterDeviceSearch.
        /// </summary>
        protected virtual async Task<IEnumerable<IDeviceConnection>> ScanLogicAsync()
        {
            IEnumerable<IDeviceConnection> devices;

            if (FilterForDeviceIds == null || FilterForDeviceIds.Count != 1)
            {
                // Try to find a suitable device or more devices
                devices = await DeviceScanService.ScanDevicesAsync(null, ServiceType, ScanPreference.LeScan, DeviceScanCTS.Token).ConfigureAwait(true);
            }
            else
            {
                // Try to find exactly 1 specific device
                devices = await DeviceScanService.ScanForOneDeviceAsync(FilterForDeviceIds.FirstOrDefault(), null, ServiceType, ScanPreference.LeScan, DeviceScanCTS.Token).ConfigureAwait(true);
            }

            return devices;
        }

        /// <summary>
        /// Exit target: the welcome page in local mode, otherwise the dashboard's device overview
        /// tab. The leading slash makes Prism navigate absolutely, replacing the navigation stack.
        /// </summary>
        protected virtual async Task RedirectAsync()
        {
            WizardNavigationResult welcomePage;
            if (IsLocalMode)
            {
                welcomePage = new WizardNavigationResult("/BionyxWelcomePage");
            }
            else
            {
                welcomePage = new WizardNavigationResult("/DashboardMainPage?selectedTab=DeviceOverviewPage");
            }

            await NavigationService.NavigateAsync(welcomePage).ConfigureAwait(true);
        }

        /// <summary>
        /// Called on every navigation before the scan, and must set ServiceType.
        /// </summary>
        protected abstract void SetServiceType();

        /// <summary>
        /// Specify in inherited classes, which exact name the command should use, if no Bluetooth adapter is available.
        /// </summary>
        protected abstract string ReturnToThisPageAfterError();
    }
}
