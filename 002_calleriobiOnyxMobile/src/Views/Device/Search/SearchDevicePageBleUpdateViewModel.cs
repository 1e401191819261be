/*
 * Specializes the device search for a BLE emergency update of one known device. It scans only for
 * DeviceId with the emergency-update service type, then opens the BLE update center and passes
 * whether a connection was found. When the ID list holds exactly one ID, that ID becomes DeviceId
 * and the base filter merge is skipped. On exit it clears the update-in-progress flag and opens
 * that device's detail page in place of the base redirect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Device.Search
{
    public sealed class SearchDevicePageBleUpdateViewModel : SearchDevicePageBaseViewModel
    {
        private readonly ILogger<SearchDevicePageBleUpdateViewModel> logger;

        public SearchDevicePageBleUpdateViewModel(IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IPreferenceStorageService preferenceStorageService,
            ILogger<SearchDevicePageBleUpdateViewModel> logger)
            : base(baseServices, deviceScanService, preferenceStorageService, logger)
        {
            // Keeps its own typed logger for the service-type message.
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            IsDeviceSearchPageActive = true;
            ExitCommand = this.CreateCommand(OnExitAsync);
        }

        protected override void SetServiceType()
        {
            ServiceType = BleServiceType.EmergencyUpdate;
            logger.LogInformation($"Selected BLE Service Type for scan: {ServiceType}");
        }

        protected override void ChangeViewElements()
        {
            Title = Translations.ConnectDeviceViaBle;
            SubTitle = Translations.ConnectDeviceViaBleMessage;
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(SubTitle));
        }

        /// <summary>
        /// With exactly one ID, only DeviceId is set, and FilterForDeviceIds stays that one-entry
        /// list, so the base article-number filter still applies after the scan. Any other count
        /// goes through the base merge.
        /// </summary>
        protected override void CreateFilterListBeforeDeviceSearch()
        {
            // If the update is called from an Invitation there is a list with deviceId > 1.
            // We need to change here from this list to a property. We have a different mechanic to scan here.
            if (FilterForDeviceIds != null && FilterForDeviceIds.Count == 1)
            {
                DeviceId = FilterForDeviceIds[0];
                return;
            }

            base.CreateFilterListBeforeDeviceSearch();
        }

        /// <summary>
        /// Ignores the size of the ID list and always runs a single-device scan for DeviceId.
        /// </summary>
        protected override async Task<IEnumerable<IDeviceConnection>> ScanLogicAsync()
        {
            // Try to find exactly 1 specific device
            return await DeviceScanService.ScanForOneDeviceAsync(DeviceId, null, ServiceType, ScanPreference.LeScan, DeviceScanCTS.Token).ConfigureAwait(true);
        }

        /// <summary>
        /// Opens the update center whether or not a device was found. A null or empty result adds
        /// NoDeviceConnectionFound; otherwise the first device becomes the app's current
        /// connection.
        /// </summary>
        protected override async Task NavigateAsync(IEnumerable<IDeviceConnection> devices)
        {
            WizardNavigationResult navigation = new ("BleUpdateCenterPage");

            // WifiChange must know that BleUpdate is indirectly called
            // We need to know if BLEUpdate failed
            navigation.Parameters.Add("EmergencyUpdate", true);
            navigation.Parameters.Add("SelectedDeviceId", DeviceId);

            if (devices == null || !devices.Any())
            {
                // Indicates that the connection got only cancelled
                navigation.Parameters.Add("SelectedDeviceId", DeviceId);
                navigation.Parameters.Add("NoDeviceConnectionFound", true);
            }
            else
            {
                // Cleanup will close the connection afterwards.
                BaseServices.appStateService.CurrentDeviceConnection = devices.FirstOrDefault();
            }

            await NavigationService.NavigateAsync(navigation).ConfigureAwait(true);
        }

        /// <summary>
        /// Page name that the no-adapter page leads back to.
        /// </summary>
        protected override string ReturnToThisPageAfterError()
        {
            return "SearchDeviceForWifiChangePage";
        }

        /// <summary>
        /// Replaces the base redirect. It runs after cleanup in OnExitAsync, so the connection is
        /// closed and app state reset before the update flag is cleared and the detail page opens.
        /// </summary>
        protected override async Task RedirectAsync()
        {
            BaseServices.appStateService.BleUpdateInProgress = false;
            NavigationParameters devicedetailNavigation = new NavigationParameters() { { "SelectedDeviceId", DeviceId }, { "BackNavigationPath", "/DashboardMainPage?selectedTab=DeviceOverviewPage" } };
            await NavigationService.NavigateAsync("DeviceDetailPage", devicedetailNavigation).ConfigureAwait(true);
        }
    }
}
