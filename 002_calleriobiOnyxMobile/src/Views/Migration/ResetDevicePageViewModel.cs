/*
 * Drives a two-pass device reset during migration on a single page route. On the first navigation
 * without a WasReseted flag, it resets and deletes the first device of the current system, forgets
 * the default device, cleans up the connection, marks onboarding as waiting for a factory reset,
 * and navigates to ResetDevicePage again with the device's serial number, location and system id.
 * The second pass restores the system id and location, saves the renamed location through the
 * location service, then scans for the same serial number and hands the matches to
 * SelectDevicePage. Navigation parameters are the only data carried from one pass to the next.
 */
using System;
using System.Linq;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using Prism.Common;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Reactive.Linq;
using callerio.biOnyx.Mobile.Core.DataAccess.Location;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.System;
using Xamarin.Forms;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;

namespace callerio.biOnyx.Mobile.Views.Migration
{
    public class ResetDevicePageViewModel : PageViewModel
    {
        private readonly IReconnectService reconnectService;
        private readonly IDeviceResetService deviceResetService;
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IDeviceScanService deviceScanService;
        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<ILocationServiceClient> locationService;
        /// <summary>
        /// Guard flag for the pass; nothing clears it, so it holds for the life of this view model
        /// instance.
        /// </summary>
        private bool passStarted;
        /// <summary>
        /// Evaluated on each access, so every call goes through whatever client the provider
        /// returns at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        public ResetDevicePageViewModel(IDeviceResetService deviceResetService,
                                        IAppStateService appStateService,
                                        IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                                        IDeviceScanService deviceScanService,
                                        IReconnectService reconnectService,
                                        IKnownConnectedDevicesService knownConnectedDevicesClient,
                                        IServiceClientProvider<ILocationServiceClient> locationService,
                                        IBaseServices baseServices) : base(baseServices)
        {
            this.deviceResetService = deviceResetService ?? throw new ArgumentNullException(nameof(deviceResetService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.deviceScanService = deviceScanService ?? throw new ArgumentNullException(nameof(deviceScanService));
            this.appStateService = appStateService;
            this.reconnectService = reconnectService;
            this.locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient;
        }

        /// <summary>
        /// Being async void, nothing awaits this handler, so errors inside the try are reported
        /// only through the catch below.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Each page instance runs its pass once; returning to it later does not repeat it.
            if (this.passStarted)
            {
                return;
            }
            this.passStarted = true;

            var wasReseted = false;
            // With null parameters or no WasReseted entry the flag stays false, and the reset
            // branch runs.
            parameters?.TryGetValue("WasReseted", out wasReseted);

            try
            {
                if (wasReseted)
                {
                    // These keys match the ones the reset branch puts into navParams, so both
                    // passes must keep the same names and value types.
                    var serialNumber = parameters.GetValue<string>("SerialNumber");

                    this.appStateService.Migrate = false;
                    var location = parameters.GetValue<LocationDTO>("Location");
                    this.appStateService.CurrentSystemId = parameters.GetValue<Guid>("CurrentSystemId");

                    // The same renamed location object is set as current in app state and sent to
                    // CreateOrUpdateLocationAsync.
                    location.Name = Translations.LocationNameSuggestion;
                    this.appStateService.CurrentLocation = location;
                    await locationService.ServiceClient.CreateOrUpdateLocationAsync(location).ConfigureAwait(true);

                    int foundCount = 0;
                    // Up to 15 scans run, and foundCount counts scans that contain the serial
                    // number, not necessarily in a row. Example: matches on scans 4 and 6 give
                    // foundCount 2 at scan 6 and trigger navigation. With fewer than two matching
                    // scans the loop ends and the method returns without navigating.
                    for (int i = 0; i < 15; i++)
                    {
                        var devices = await this.deviceScanService.ScanDevicesAsync().ConfigureAwait(true);
                        devices = devices.Where(x => x.SerialNumber == serialNumber);

                        if (devices.Any())
                        {
                            if (++foundCount > 1)
                            {
                                var navParams = new NavigationParameters();
                                // devices is the filtered LINQ query over this scan's result, not
                                // a materialized list, and DeviceList receives that query.
                                navParams.Add("IDeviceConnection", devices.First());
                                navParams.Add("DeviceList", devices);
                                await this.NavigationService.NavigateAsync("SelectDevicePage", navParams).ConfigureAwait(true);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Only the first device of the current system is reset. An empty overview makes
                    // the index throw, which the catch below shows as an error.
                    var deviceOverview = (await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync(true).ConfigureAwait(true)).ToArray();
                    var deviceDetails = await this.DeviceClient.GetDeviceDetailsAsync(deviceOverview[0].Id).ConfigureAwait(true);

                    await this.deviceResetService.ResetAndDeleteDeviceAsync(deviceDetails, false).ConfigureAwait(true);
                    // Runs only after the reset and delete call returns; a throw there skips this,
                    // the cleanup and the navigation.
                    this.knownConnectedDevicesClient.RemoveDefaultDevice();

                    // Location and system id are read from app state here so the second pass can
                    // put them back after the reset.
                    var navParams = new NavigationParameters();
                    navParams.Add("WasReseted", true);
                    navParams.Add("SerialNumber", deviceDetails.SerialNumber);
                    navParams.Add("Location", this.appStateService.CurrentLocation);
                    navParams.Add("CurrentSystemId", this.appStateService.CurrentSystemId);

                    await this.reconnectService.CleanupConnectionAsync().ConfigureAwait(true);

                    // The onboarding mode is set after the connection cleanup and just before
                    // navigation.
                    this.appStateService.OnboardingMode = SetOnboardingMode.OnboardingMode.WaitingForwardFactoryReset;
                    // The WasReseted entry sends the target page into the scan branch instead of
                    // another reset.
                    await this.NavigationService.NavigateAsync("ResetDevicePage", navParams).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                // A system without devices, or a failed service call, is shown to the user
                // instead of escaping this async void handler.
                await BaseServices.UserInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }
        }
    }
}
