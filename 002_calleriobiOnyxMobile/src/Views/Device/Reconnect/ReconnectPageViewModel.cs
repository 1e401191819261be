/*
 * Drives the reconnect page, which rescans for a known device and then picks the next page. On
 * arrival, navigation parameters set the lost-connection flag and an optional list of device ids.
 * If that list is empty before the search, the default known device's id is put into it.
 * ScanLogicAsync fetches the associated devices from the reconnect service and scans for the first
 * filtered id. NavigateAsync then routes on the results, the device's connectability, the session
 * state and the reconnect outcome, while the exception and redirect overrides send failures to
 * their own pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Device.Search;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Views.Device.Reconnect
{
    /// <summary>
    /// Reconnect page view model.
    /// </summary>
    public sealed class ReconnectPageViewModel : SearchDevicePageBaseViewModel
    {
        private readonly IReconnectService reconnectService;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        /// <summary>
        /// Reads the provider's ServiceClient on every access rather than keeping one instance in a
        /// field.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;
        private bool connectionLost;

        /// <summary>
        /// Gets or sets a value indicating whether the connection
        /// to the backend has been lost.
        /// </summary>
        public bool ConnectionLost
        {
            get => this.connectionLost;
            set
            {
                this.SetProperty(ref this.connectionLost, value);
                this.RaisePropertyChanged(nameof(this.ConnectionLost));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReconnectPageViewModel" /> class.
        /// </summary>
        /// <param name="baseServices">Base services.</param>
        /// <param name="deviceScanService">Device scan service.</param>
        /// <param name="reconnectService">Reconnect service.</param>
        /// <param name="stateSynchronizerProvider">State synchronizer.</param>
        /// <param name="preferenceStorageService">Preferences</param>
        /// <param name="logger">Logger</param>
        public ReconnectPageViewModel(
            IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IReconnectService reconnectService,
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            IPreferenceStorageService preferenceStorageService,
            ILogger<SearchDevicePageBaseViewModel> logger)
            : base(baseServices, deviceScanService, preferenceStorageService, logger)
        {
            this.reconnectService = reconnectService ??
                throw new ArgumentNullException(nameof(reconnectService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ??
                throw new ArgumentNullException(nameof(stateSynchronizerProvider));

            this.IsDeviceSearchPageActive = true;
        }

        /// <summary>
        /// Gets called when page is navigated to.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // TryGetValue leaves the defaults when a key is absent, so a missing "ConnectionLost"
            // gives false and a missing "DeviceIds" gives null.
            parameters.TryGetValue("ConnectionLost", out bool connectionLost);
            parameters.TryGetValue("DeviceIds", out List<string> deviceIds);

            this.ConnectionLost = connectionLost;
            this.FilterForDeviceIds = deviceIds;

            // Both values are assigned before the base call, so they are already in place for the
            // base class's navigation handling.
            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Set services Type.
        /// </summary>
        protected override void SetServiceType()
        {
            this.ServiceType = BleServiceType.ConnectBionyx;
        }

        /// <summary>
        /// Change view elements.
        /// </summary>
        protected override void ChangeViewElements()
        {
        }

        /// <summary>
        /// Create filter list of Ids, before starting device search.
        /// </summary>
        protected override void CreateFilterListBeforeDeviceSearch()
        {
            // A null filter becomes an empty list, so the null-conditional check below only ever
            // sees a list.
            this.FilterForDeviceIds ??= new List<string>();

            // With no ids passed in, the search targets the default known device: navigating
            // without "DeviceIds" leaves the filter holding just that device's id.
            if (this.FilterForDeviceIds?.Count == 0)
            {
                var device = this.BaseServices.KnownConnectedDevicesClient.GetDefaultDevice();
                this.FilterForDeviceIds.Add(device.Id);
            }
        }

        /// <summary>
        /// Called after scan succeeded, to navigate to proper page.
        /// </summary>
        /// <param name="devices">Device IDs of the found devices</param>
        /// <returns>Task</returns>
        protected override async Task NavigateAsync(IEnumerable<IDeviceConnection> devices)
        {
            // A null or empty result goes to DeviceNotInRangePage; "ConnectionLost" is passed only
            // when the flag is set, otherwise the parameters are empty.
            if (devices == null || !devices.Any())
            {
                var navigationParameters = new NavigationParameters();

                if (this.connectionLost)
                {
                    navigationParameters = new NavigationParameters
                    {
                        { "ConnectionLost", true },
                    };
                }

                await this.NavigationService.NavigateAsync("DeviceNotInRangePage", navigationParameters)
                    .ConfigureAwait(true);

                return;
            }

            // The reconnect service picks one device from the results; a null choice skips the
            // connectability check and falls through to the session check.
            IDeviceConnection device = this.reconnectService.SelectCorrectDevice(devices);

            // A device that was found but cannot be connected goes to DeviceNotConnectablePage
            // together with its connection and a Reconnect flag.
            if (device != null && !device.IsConnectable)
            {
                NavigationParameters navigationParameters = new()
                {
                        { "DeviceConnection", device },
                        { "Reconnect", true },
                };

                await this.NavigationService.NavigateAsync("DeviceNotConnectablePage", navigationParameters).ConfigureAwait(true);

                return;
            }

            // When the session has expired, the reconnect is still run but its result is ignored,
            // and the user is sent to AutomaticSignoutPage.
            if (this.CheckForSessionExpired())
            {
                await this.reconnectService.ReconnectAsync(devices).ConfigureAwait(true);
                await this.NavigationService.NavigateAsync("AutomaticSignoutPage").ConfigureAwait(true);
            }
            else if (await this.reconnectService.ReconnectAsync(devices).ConfigureAwait(true))
            {
                // After a successful reconnect, the current user's role, read from the first tuple
                // item, decides the landing page.
                var user = await this.StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(true);

                if (user.Item1.Role == UserRole.Manager)
                {
                    // The leading slash makes this an absolute Prism navigation, which replaces
                    // the navigation stack instead of pushing onto it.
                    await this.NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                }
                else
                {
                    // Non-manager users go to FunctionOverviewPage with IsActive set.
                    var navigationParameters = new NavigationParameters
                    {
                        { "IsActive", true },
                    };

                    await this.NavigationService.NavigateAsync("FunctionOverviewPage", navigationParameters)
                        .ConfigureAwait(true);
                }
            }
            else
            {
                // A failed reconnect resets the stack to the welcome page.
                await this.NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
            }
        }

        /// <summary>
        /// If an error occurs the errorfield is filled, were you can submit starting scan again.
        /// </summary>
        /// <returns>Navigation destination</returns>
        protected override string ReturnToThisPageAfterError()
        {
            // The base class uses this page name when it needs to come back here after an error so
            // the scan can be started again.
            return "ReconnectPage";
        }

        /// <summary>
        /// Called when the scan received a JSON RPC error.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <returns>Awaitable task.</returns>
        protected override async Task JsonRpcExceptionAsync(JsonRPCException ex)
        {
            // Connecting to the default device is switched off before the error is classified, so
            // it is off on both branches.
            this.BaseServices.appStateService.ConnctToDefaultDevice = false;

            // A message containing "Jwt-Auth:" is treated as an invalid local-mode access token
            // and leads to ProhibitedSystemPage; any other JSON-RPC error is logged and left to
            // the base handling.
            if (ex.Message.Contains("Jwt-Auth:"))
            {
                this.Logger.LogError(ex, "LM access token is not valid any more.");
                await this.NavigationService.NavigateAsync("ProhibitedSystemPage").ConfigureAwait(true);
            }
            else
            {
                this.Logger.LogError(ex, "LM data model could not loaded.");
                await base.JsonRpcExceptionAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Called when the scan fails.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <returns>Awaitable task.</returns>
        protected override async Task DefaultExceptionAsync(Exception ex)
        {
            // Every other scan failure goes to DeviceNotInRangePage, here without the
            // "ConnectionLost" parameter that NavigateAsync may add.
            await this.NavigationService.NavigateAsync("DeviceNotInRangePage").ConfigureAwait(true);
        }

        /// <summary>
        /// Set if filter should be used for scan.
        /// </summary>
        /// <returns>Return true if not to filer, false for filter.</returns>
        protected override bool ShouldNotFilter()
        {
            // Always false, so the scan is always filtered by device id.
            return false;
        }

        protected override async Task<IEnumerable<IDeviceConnection>> ScanLogicAsync()
        {
            this.Logger.LogDebug("Call ScanLogicAsync");
            // Associated devices are fetched with the same cancellation token as the scan, so
            // cancelling the search stops both steps.
            var associatedDevices = await this.reconnectService.GetAssociatedDevicesAsync(this.DeviceScanCTS.Token).ConfigureAwait(true);

            // Only the first filtered id is scanned for, even when several ids were passed in; the
            // default ScanPreference value is used.
            return await this.DeviceScanService.ScanForOneDeviceAsync(this.FilterForDeviceIds.FirstOrDefault(), associatedDevices, this.ServiceType, default(ScanPreference), this.DeviceScanCTS.Token).ConfigureAwait(true);
        }

        /// <summary>
        /// Redirecting also switches off connecting to the default device, then resets the stack to
        /// the welcome page.
        /// </summary>
        protected override async Task RedirectAsync()
        {
            this.BaseServices.appStateService.ConnctToDefaultDevice = false;
            await this.NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
        }
    }
}
