/*
 * Searches for a device to reconnect to after the connection was lost, or to pick a different
 * device. On arrival it reads the lost-connection state, the device id filters and the
 * different-device flag from the navigation parameters. From these flags it derives which image
 * and whether the start button are shown. Without id filters it adds the ids of the known
 * connected devices, or switches to different-device mode when there are none. The scan uses the
 * Local or Reconnect service type, and NavigateAsync routes by outcome. A different device goes to
 * a connection change page, no device goes to a not-in-range page, and an expired session goes to
 * sign-out. Otherwise the app reconnects and routes by user role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;

namespace callerio.biOnyx.Mobile.Views.Device.Search
{
    /// <summary>
    /// Search device page for reconnection view model.
    /// </summary>
    /// <seealso cref="SearchDevicePageBaseViewModel" />
    public sealed class SearchDevicePageReconnectViewModel : SearchDevicePageBaseViewModel
    {
        // Interface for the quick and dirty reconnect search functionaillty.
        private readonly IReconnectService reconnectService;
        // A interface to the state synchronizer.
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        // The logger.
        private readonly ILogger<SearchDevicePageReconnectViewModel> logger;
        // Is the application in a reconnection state.
        private bool connectionLost;
        /// <summary>
        /// Backing field for ReconnectToDifferentDevice, which ShouldNotFilter, SetServiceType,
        /// ScanLogicAsync and NavigateAsync all read.
        /// </summary>
        private bool reconnectToDifferentDevice;
        /// <summary>
        /// Backing field for DeviceFound. NavigateAsync sets it to true just before a reconnect
        /// attempt.
        /// </summary>
        private bool devicefound;

        /// <summary>
        /// Gets the state synchronizer.
        /// </summary>
        /// <value>
        /// The state synchronizer.
        /// </value>
        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;
        /// <summary>
        /// The connect image is shown only while the connection is lost.
        /// </summary>
        public bool HasConnectImage => this.ConnectionLost;

        /// <summary>
        /// The BLE image is shown in a normal search, or whenever a different device is wanted,
        /// even after a lost connection.
        /// </summary>
        public bool HasBleImage => !this.ConnectionLost || this.ReconnectToDifferentDevice;

        /// <summary>
        /// The button needs all three flags false. For example, a fresh search with no lost
        /// connection shows it, and setting DeviceFound to true hides it.
        /// </summary>
        public bool HasButton => !this.ConnectionLost && !this.ReconnectToDifferentDevice && !this.DeviceFound;

        private bool ReconnectToDifferentDevice
        {
            get => this.reconnectToDifferentDevice;
            set
            {
                // The dependent visibility properties are notified after SetProperty, even when
                // the value did not change, so the bound images and button re-evaluate.
                _ = this.SetProperty(ref this.reconnectToDifferentDevice, value);
                this.RaisePropertyChanged(nameof(this.HasBleImage));
                this.RaisePropertyChanged(nameof(this.HasButton));
            }
        }

        public bool DeviceFound
        {
            get => this.devicefound;
            set
            {
                _ = this.SetProperty(ref this.devicefound, value);
                // Only HasButton depends on DeviceFound, so only it is re-notified.
                this.RaisePropertyChanged(nameof(this.HasButton));
            }
        }

        /// <summary>
        /// Is the application in a reconnection state.
        /// </summary>
        public bool ConnectionLost
        {
            get => this.connectionLost;
            set
            {
                // ConnectionLost feeds all three visibility properties, so each is notified after
                // the value is stored.
                _ = this.SetProperty(ref this.connectionLost, value);
                this.RaisePropertyChanged(nameof(this.HasBleImage));
                this.RaisePropertyChanged(nameof(this.HasButton));
                this.RaisePropertyChanged(nameof(this.HasConnectImage));
                this.RaisePropertyChanged(nameof(this.ConnectionLost));
            }
        }
        /// <summary>
        /// The known devices.
        /// </summary>
        public IEnumerable<Core.LocalMode.DataModel.Device> KnownDevices { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchDevicePageReconnectViewModel"/> class.
        /// </summary>
        /// <param name="baseServices">The base services.</param>
        /// <param name="deviceScanService">The device scan service.</param>
        /// <param name="reconnectService">The reconnect service.</param>
        /// <param name="stateSynchronizerProvider">The state synchronizer provider.</param>
        /// <param name="preferenceStorageService">The preference storage services.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// reconnectService
        /// or
        /// stateSynchronizerProvider
        /// or
        /// logger
        /// </exception>
        public SearchDevicePageReconnectViewModel(
            IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IReconnectService reconnectService,
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            IPreferenceStorageService preferenceStorageService,
            ILogger<SearchDevicePageReconnectViewModel> logger) : base(baseServices, deviceScanService, preferenceStorageService, logger)
        {
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Setting DeviceFound through its setter also raises HasButton, so the button starts
            // out visible unless another flag hides it.
            this.IsDeviceSearchPageActive = true;
            this.DeviceFound = false;
        }

        /// <inheritdoc />
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The keys are the property names. A missing entry leaves the booleans false and the
            // id values null.
            _ = parameters.TryGetValue<bool>(nameof(this.ConnectionLost), out var connectionLost);
            _ = parameters.TryGetValue<List<string>>("DeviceIds", out var deviceIds);
            _ = parameters.TryGetValue<string>(nameof(this.DeviceId), out var deviceId);
            _ = parameters.TryGetValue<bool>(nameof(this.ReconnectToDifferentDevice), out var reconnectToDifferentDevice);

            // Assigning through the setters raises the visibility notifications. All four values
            // are in place before the base navigation handling runs.
            this.ConnectionLost = connectionLost;
            this.FilterForDeviceIds = deviceIds;
            this.DeviceId = deviceId;
            this.ReconnectToDifferentDevice = reconnectToDifferentDevice;
            base.OnNavigatedTo(parameters);
        }

        /// <inheritdoc />
        protected override void CreateFilterListBeforeDeviceSearch()
        {
            // Known devices are added, and the base filter list is built, only when no ids were
            // passed in. With explicit ids, both steps are skipped and the given ids serve as the
            // filter.
            if (this.FilterForDeviceIds is null || this.FilterForDeviceIds.Count == 0)
            {
                this.AddKnownDevices();
                base.CreateFilterListBeforeDeviceSearch();
            }
        }

        /// <inheritdoc />
        protected override void SetServiceType()
        {
            if (this.ReconnectToDifferentDevice)
            {
                this.ServiceType = BleServiceType.Local;
            }
            else
            {
                this.ServiceType = BleServiceType.Reconnect;
            }

            this.logger.LogInformation(string.Format("Selected BLE Service Type for scan: {0}", this.ServiceType));
        }

        /// <inheritdoc />
        protected override void ChangeViewElements()
        {
            // set placholders
            this.Title = Core.Localization.Translations.SearchDeviceTitle;
            this.SubTitle = Core.Localization.Translations.SearchDeviceGuideText;
            this.RaisePropertyChanged(nameof(this.Title));
            this.RaisePropertyChanged(nameof(this.SubTitle));
            this.RaisePropertyChanged(nameof(this.HasBleImage));
        }

        /// <summary>
        /// Adds all the known devices.
        /// </summary>
        private void AddKnownDevices()
        {
            this.logger.LogTrace("Search for existing Device Logic.");
            // The known connected devices come from the base services client and are kept in
            // KnownDevices.
            this.KnownDevices = this.BaseServices.KnownConnectedDevicesClient.GetKnownConnectedDevices();
            if (this.KnownDevices.Any())
            {
                // The known device ids are appended to the base DeviceIds list, so the scan looks
                // for devices the app already knows.
                this.DeviceIds.AddRange(this.KnownDevices.Select(kd => kd.Id));
            }
            else
            {
                // With no known devices there is nothing to reconnect to. The view model therefore
                // switches to different-device mode, which ShouldNotFilter and SetServiceType then
                // read.
                this.ReconnectToDifferentDevice = true;
            }
        }

        private async Task OnReconnectToDifferentDeviceAsync(IEnumerable<IDeviceConnection> devices)
        {
            // The existing reconnect connection is cleaned up first. Then the found devices are
            // handed on through app state, because the change page is opened without navigation
            // parameters.
            await this.reconnectService.CleanupConnectionAsync().ConfigureAwait(true);

            this.BaseServices.appStateService.FoundLocalModeDevices = devices;

            await this.NavigationService.NavigateAsync(
                "ChangeDeviceConnectionPage")
                .ConfigureAwait(true);
        }

        /// <inheritdoc />
        protected override async Task NavigateAsync(IEnumerable<IDeviceConnection> devices)
        {
            // The different-device branch needs at least one found device. With none, the
            // not-in-range branch below handles it.
            if (this.ReconnectToDifferentDevice && devices.Any())
            {
                await this.OnReconnectToDifferentDeviceAsync(devices).ConfigureAwait(true);
                return;
            }

            if (devices is null || !devices.Any())
            {
                var parameters = new NavigationParameters();

                // Reads the backing field directly. The ConnectionLost flag is passed on only when
                // it is true; otherwise the not-in-range page gets an empty parameter set.
                if (this.connectionLost)
                {
                    parameters = new NavigationParameters
                    {
                        { nameof(this.ConnectionLost), true }
                    };
                }

                await this.NavigationService.NavigateAsync(
                    "DeviceNotInRangePage",
                    parameters)
                        .ConfigureAwait(true);

                return;
            }

            // check for session expired.
            if (this.CheckForSessionExpired())
            {
                // With an expired session the reconnect still runs, but its result is discarded
                // and the user is sent to automatic sign-out.
                _ = await this.reconnectService.ReconnectAsync(devices).ConfigureAwait(true);

                await this.NavigationService.NavigateAsync(
                        "AutomaticSignoutPage")
                    .ConfigureAwait(true);
            }
            else
            {
                // Setting DeviceFound hides the button before the reconnect attempt starts.
                this.DeviceFound = true;
               
                var reconnected = await this.reconnectService.ReconnectAsync(devices).ConfigureAwait(true);

                if (reconnected)
                {
                    // The role comes from the first item of the tuple that the state synchronizer
                    // returns for the current user.
                    var role = (await this.StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(true)).Item1.Role;

                    // An anonymous user goes to the dashboard. The leading slash makes this an
                    // absolute Prism navigation, which replaces the navigation stack.
                    if (role == Shared.Models.DTO.User.UserRole.anonymous)
                    {
                        await this.NavigationService.NavigateAsync(
                                "/DashboardMainPage")
                            .ConfigureAwait(true);
                    }
                    else
                    {
                        // A signed-in user goes to the function overview with "IsActive" set to
                        // true.
                        var paramters = new NavigationParameters
                        {
                            { "IsActive", true }
                        };

                        await this.NavigationService.NavigateAsync(
                                "FunctionOverviewPage",
                               paramters)
                            .ConfigureAwait(true);
                    }
                }
                else
                {
                    // A failed reconnect goes back to the welcome page as an absolute navigation,
                    // which resets the stack.
                    await this.NavigationService.NavigateAsync(
                          "/BionyxWelcomePage")
                      .ConfigureAwait(true);
                }
            }
        }

        /// <inheritdoc />
        protected override string ReturnToThisPageAfterError()
        {
            // Route name the base class uses to come back to this search page after an error.
            return "SearchDeviceForReconnectPage";
        }

        /// <inheritdoc />
        protected override async Task JsonRpcExceptionAsync(global::callerio.biOnyx.Device.DeviceCommunication.Clients.JsonRPCException ex)
        {
            // The default-device flag is cleared before the base JSON-RPC error handling runs.
            this.BaseServices.appStateService.ConnctToDefaultDevice = false;
            await base.JsonRpcExceptionAsync(ex).ConfigureAwait(true);
        }

        /// <inheritdoc />
        protected override async Task DefaultExceptionAsync(Exception ex)
        {
            // Any other exception leads straight to the not-in-range page, without calling the
            // base handler.
            await this.NavigationService.NavigateAsync(
                    "DeviceNotInRangePage")
                .ConfigureAwait(true);
        }

        protected override bool ShouldNotFilter()
        {
            // In different-device mode the base class is told not to filter the found devices.
            return this.ReconnectToDifferentDevice;
        }

        protected override async Task<IEnumerable<IDeviceConnection>> ScanLogicAsync()
        {
            // The associated devices are fetched with the scan's cancellation token, so cancelling
            // the scan also stops this lookup.
            var associatedDevices = await this.reconnectService.GetAssociatedDevicesAsync(this.DeviceScanCTS.Token).ConfigureAwait(true);

            IEnumerable<IDeviceConnection> devices;
            // The general scan is used in different-device mode, with no filter, or with other
            // than exactly one filter id. For example, two ids give the general scan, while
            // exactly one id outside different-device mode gives a targeted scan for that id.
            if (this.ReconnectToDifferentDevice || this.FilterForDeviceIds is null || this.FilterForDeviceIds.Count != 1)
            {
                devices = await this.DeviceScanService.ScanDevicesAsync(
                    associatedDevices,
                    this.ServiceType,
                    ScanPreference.ConnectedFirst,
                    this.DeviceScanCTS.Token)
                    .ConfigureAwait(true);
            }
            else
            {
                // The targeted scan looks only for the single filtered id. It still prefers
                // devices that are already connected.
                devices = await this.DeviceScanService.ScanForOneDeviceAsync(
                    this.FilterForDeviceIds.FirstOrDefault(),
                    associatedDevices,
                    this.ServiceType,
                    ScanPreference.ConnectedFirst,
                    this.DeviceScanCTS.Token)
                    .ConfigureAwait(true);
            }

            return devices;
        }

        protected override async Task RedirectAsync()
        {
            // Leaving the search clears the default-device flag and returns to the welcome page
            // with an absolute navigation, which resets the stack.
            this.BaseServices.appStateService.ConnctToDefaultDevice = false;

            await this.NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
        }
    }
}
