/*
 * Specializes the device search for joining through an invitation token. The token is read from
 * navigation before the base flow runs, the devices associated with it go to the scan, and the
 * first device found is handed with the serialized token to the token connection page. A separate
 * command cancels the running scan and moves to the reconnect search page to pick a different
 * device. As in the BLE update case, a single passed ID becomes DeviceId and selects a
 * single-device scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Device.Search
{
    public sealed class SearchDevicePageInvitationViewModel : SearchDevicePageBaseViewModel
    {
        private readonly IReconnectService reconnectService;
        private readonly ILogger<SearchDevicePageInvitationViewModel> logger;

        /// <summary>
        /// Set in OnNavigatedTo before the base call, because the scan and the navigation that the
        /// base starts both serialize it.
        /// </summary>
        public Token InvitationToken { get; set; }

        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ICommand ConnectDifferentDeviceCommand
        {
            get => this.CreateCommand(ConnectDifferentDeviceAsync);
        }

        public SearchDevicePageInvitationViewModel(IReconnectService reconnectService,
            IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IPreferenceStorageService preferenceStorageService,
            ILogger<SearchDevicePageInvitationViewModel> logger)
            : base(baseServices, deviceScanService, preferenceStorageService, logger)
        {
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            IsDeviceSearchPageActive = true;
        }

        /// <inheritdoc />
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Read before base.OnNavigatedTo, which starts the scan that needs the token.
            parameters.TryGetValue("Token", out Token token);
            InvitationToken = token;

            base.OnNavigatedTo(parameters);
        }

        protected override void SetServiceType()
        {
            ServiceType = BleServiceType.Invitation;
            logger.LogInformation($"Selected BLE Service Type for scan: {ServiceType}");
        }

        protected override void ChangeViewElements()
        {
            Title = Translations.SearchDeviceTitle;
            SubTitle = Translations.SearchDeviceGuideText;
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(SubTitle));
        }

        /// <summary>
        /// Cancelling first makes the pending scan end quietly in the base's cancel handling,
        /// instead of navigating or exiting after this page is left.
        /// </summary>
        private async Task ConnectDifferentDeviceAsync()
        {
            DeviceScanCTS?.Cancel();

            NavigationParameters navigation = new NavigationParameters() { { "ReconnectToDifferentDevice", true } };
            await NavigationService.NavigateAsync("SearchDeviceForReconnectPage", navigation).ConfigureAwait(true);
        }

        /// <summary>
        /// Takes the first device of the filtered result and passes the token in serialized form.
        /// </summary>
        protected override async Task NavigateAsync(IEnumerable<IDeviceConnection> devices)
        {
            NavigationParameters devicedetailNavigation = new NavigationParameters
            {
                { "ConnectionToken", InvitationToken.Serialize() },
                { "SelectedDevice", devices.First() },
            };
            await NavigationService.NavigateAsync("ConnectWithTokenPage", devicedetailNavigation).ConfigureAwait(true);
        }

        /// <summary>
        /// With exactly one ID, DeviceId is set and FilterForDeviceIds keeps that one entry, which
        /// selects the single-device scan below. Any other count goes through the base merge.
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

        protected override async Task<IEnumerable<IDeviceConnection>> ScanLogicAsync()
        {
            IEnumerable<IDeviceConnection> devices;

            // Serializes the invitation token and parses it back into the token used to look up
            // the associated devices.
            Token legacyToken = Token.DeserializeToken(InvitationToken.Serialize());
            var associatedDevices = reconnectService.GetAssociatedDevices(legacyToken);

            // Same switch as the base: one ID scans for DeviceId, any other count scans for all
            // devices. In both cases the associated devices are passed where the base passes null.
            if (FilterForDeviceIds == null || FilterForDeviceIds.Count != 1)
            {
                devices = await DeviceScanService.ScanDevicesAsync(associatedDevices, ServiceType, ScanPreference.LeScan, DeviceScanCTS.Token).ConfigureAwait(true);
            }
            else
            {
                // Try to find exactly 1 specific device
                devices = await DeviceScanService.ScanForOneDeviceAsync(DeviceId, associatedDevices, ServiceType, ScanPreference.LeScan, DeviceScanCTS.Token).ConfigureAwait(true);
            }

            return devices;
        }

        /// <summary>
        /// Page name that the no-adapter page leads back to.
        /// </summary>
        protected override string ReturnToThisPageAfterError()
        {
            return "SearchDeviceForInvitationPage";
        }
    }
}
