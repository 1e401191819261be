/*
 * Checks whether firmware updates can be installed over BLE on the current device and shows a
 * reader entry and a controller entry with their versions or a "no update" text. Navigation
 * parameters and the constructor set the shared fields isEmergencyUpdate, hasNoDeviceConnection,
 * deviceId and deviceConnection. HandleOnNavigatedToAsync then runs GetCurrentUpdateAsync, which
 * prepares the device, reads the BLE update information and asks the update service what is
 * available. The install command hands the connection and update type to the progress page. The
 * back command either returns to device details or tears the connection down through the reconnect
 * service.
 */
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Windows.Input;
using callerio.biOnyx.Shared.Device;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Threading;
using System.Linq;
using OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    public class BleUpdateCenterPageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IReconnectService reconnectService;

        /// <summary>
        /// Backing field for AreUpdatesAvailable; it stays false unless GetCurrentUpdateAsync finds
        /// at least one firmware update.
        /// </summary>
        private bool areUpdatesAvailable;
        /// <summary>
        /// Set from the "EmergencyUpdate" navigation parameter and false when that parameter is
        /// absent; it selects the emergency branches in checking, preparing, installing and going
        /// back.
        /// </summary>
        private bool isEmergencyUpdate;
        /// <summary>
        /// Set from "NoDeviceConnectionFound"; it is read only on the emergency path, where true
        /// skips the check before deviceConnection is touched.
        /// </summary>
        private bool hasNoDeviceConnection;
        private string noUpdatesAvailableInfo;

        private readonly IFirmwareUpdateFromMobileDeviceService firmwareUpdateFromMobileDeviceService;
        private readonly ILogger<BleUpdateCenterPageViewModel> logger;

        private GroupedItemsOverviewViewModel groupedItems;
        private ListItemViewModel fingerprintItem;
        private ListItemViewModel controllerItem;
        /// <summary>
        /// Captured once in the constructor from the app state and never refreshed, so every later
        /// step works on the connection that was current when this view model was built.
        /// </summary>
        private readonly Core.DeviceCommunication.Connection.IDeviceConnection deviceConnection;
        /// <summary>
        /// The connection's serial number when a connection existed at construction, otherwise the
        /// "SelectedDeviceId" navigation parameter.
        /// </summary>
        private string deviceId;

        /// <summary>
        /// Resolved through the provider on every access, so each call uses whatever client the
        /// provider currently holds.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get { return groupedItems; }
            set { SetProperty(ref groupedItems, value); }
        }

        public ListItemViewModel FingerprintItem
        {
            get { return fingerprintItem; }
            set { SetProperty(ref fingerprintItem, value); }
        }

        public ListItemViewModel ControllerItem
        {
            get { return controllerItem; }
            set { SetProperty(ref controllerItem, value); }
        }

        public bool AreUpdatesAvailable
        {
            get { return areUpdatesAvailable; }
            set { SetProperty(ref areUpdatesAvailable, value); }
        }

        public string NoUpdatesAvailableInfo
        {
            get { return noUpdatesAvailableInfo; }
            set { SetProperty(ref noUpdatesAvailableInfo, value); }
        }

        public ICommand InstallUpdatesCommand { get; set; }
        public ICommand BackCommand { get; }

        public BleUpdateCenterPageViewModel(IUserInteractionService userInteractionService,
            IFirmwareUpdateFromMobileDeviceService firmwareUpdateFromMobileDeviceService,
            IAppStateService appStateService,
            IBaseServices baseServices, IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            IReconnectService reconnectService, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            ILogger<BleUpdateCenterPageViewModel> logger)
            : base(baseServices)
        {
            // appStateService and baseServices are not null-checked here; the others throw
            // ArgumentNullException at construction.
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.firmwareUpdateFromMobileDeviceService = firmwareUpdateFromMobileDeviceService ?? throw new ArgumentNullException(nameof(firmwareUpdateFromMobileDeviceService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // May be null when no device is connected, so deviceId then stays null until
            // OnNavigatedTo supplies one.
            deviceConnection = appStateService.CurrentDeviceConnection;

            if (deviceConnection != null)
                deviceId = deviceConnection.SerialNumber;

            InstallUpdatesCommand = this.CreateCommand(OnInstallUpdatesCommandAsync);
            BackCommand = this.CreateCommand(GoBackAsync);
            // Shown until a check replaces it with a more specific message.
            NoUpdatesAvailableInfo = Translations.NoUpdatesFound;
        }

        /// <summary>
        /// Wraps the reader item and then the controller item into a single group, skipping any
        /// that is null; with both null the group is empty.
        /// </summary>
        private void GenerateGroupItems()
        {
            var items = new ObservableCollection<ListItemViewModel>();

            if (FingerprintItem != null)
                items.Add(FingerprintItem);

            if (ControllerItem != null)
                items.Add(ControllerItem);

            // A new instance is assigned each time so SetProperty sees a changed reference and
            // notifies bindings.
            GroupedItems = new GroupedItemsOverviewViewModel(
                new ObservableCollection<GroupedItemViewModel>
                {
                    new GroupedItemViewModel(items, null)
                });

        }

        /// <summary>
        /// Runs as async void, so no caller observes its failures; HandleOnNavigatedToAsync catches
        /// exceptions from the update check itself.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // TryGetValue leaves the out values at their defaults (false, false, null) when a key
            // is missing, so a plain navigation counts as a non-emergency update with a
            // connection.
            parameters.TryGetValue<bool>("EmergencyUpdate", out var emergencyUpdateValueResult);
            parameters.TryGetValue<bool>("NoDeviceConnectionFound", out var hasNoDeviceConnectionValueResult);
            parameters.TryGetValue<string>("SelectedDeviceId", out var deviceIdResult);

            isEmergencyUpdate = emergencyUpdateValueResult;
            hasNoDeviceConnection = hasNoDeviceConnectionValueResult;

            // A serial number taken from the connection wins over the passed SelectedDeviceId.
            if(deviceId == null)
                deviceId = deviceIdResult;

            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Clears the busy state on both paths before any error dialog appears. Errors that
        /// GetCurrentUpdateAsync does not catch itself end up in this dialog, such as a null
        /// deviceConnection on the emergency path or a failing dialog inside it.
        /// </summary>
        public async Task HandleOnNavigatedToAsync()
        {
            IsBusy = true;
            
            try
            {
                await GetCurrentUpdateAsync().ConfigureAwait(true);
                DeactivateBusyDelayed();
            }
            catch (Exception exc)
            {
                DeactivateBusyDelayed();

                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, 
                    Translations.DataAccessErrorMessage, exception: exc).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// In an emergency it goes to the device detail page with the device id and a return path
        /// to the dashboard's device tab. Otherwise it first tears down the connection, which
        /// itself navigates to ReconnectPage, and then opens LmSettingsPage.
        /// </summary>
        private async Task GoBackAsync()
        {
            IsBusy = true;
            if (isEmergencyUpdate)
            {
                var parameters = new NavigationParameters
                {
                    { "SelectedDeviceId", deviceId },
                    { "BackNavigationPath" , "/DashboardMainPage?selectedTab=DeviceOverviewPage"}
                };
                await NavigationService.NavigateAsync("DeviceDetailPage", parameters).ConfigureAwait(true);
            }
            else
            {
                await DisableBleUpdateServiceAsync().ConfigureAwait(true);
                await NavigationService.NavigateAsync("LmSettingsPage").ConfigureAwait(true);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Passes the constructor-captured connection; the emergency flag picks BleEmergencyUpdate
        /// over BleUpdate and is also passed on by itself.
        /// </summary>
        private async Task OnInstallUpdatesCommandAsync()
        {

            var parameters = new NavigationParameters
                {
                    { "DeviceConnection", deviceConnection},
                    { "FirmwareUpdateType", isEmergencyUpdate ? FirmwareUpdateType.BleEmergencyUpdate : FirmwareUpdateType.BleUpdate },
                    { "EmergencyUpdate", isEmergencyUpdate },
                };

            await NavigationService.NavigateAsync("UpdateProgressPage", parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// An emergency update with no connection, or one whose connection does not require a BLE
        /// update, stops here with the not-ready message. In that case the device is never prepared
        /// and the update service is never contacted.
        /// </summary>
        private async Task GetCurrentUpdateAsync()
        {
            if (isEmergencyUpdate)
            {
                if (hasNoDeviceConnection || !deviceConnection.IsBleUpdateRequired)
                {
                    NoUpdatesAvailableInfo = Translations.FirmwareNotReadyForBleUpdate;
                    AreUpdatesAvailable = false;
                    return;
                }
            }

            // A single 20000 ms (20 s) budget covers preparation, the BLE read and the
            // availability check together. The timer starts when the source is created, before
            // PrepareDevicesForUpdateAsync. If preparation takes 8 s, the read and the check share
            // the remaining 12 s.
            const int bleUpdateInfoWaitingTime = 20000;
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(bleUpdateInfoWaitingTime));

            try
            {
                // Preparation logs its own failures and does not rethrow them, so the BLE read is
                // still attempted afterwards.
                await PrepareDevicesForUpdateAsync().ConfigureAwait(true);

                try
                {
                    var bleFirmwareUpdateInformation = await firmwareUpdateFromMobileDeviceService
                        .ReadBleFirmwareUpdateServiceAsync(deviceConnection, cancellationTokenSource.Token).ConfigureAwait(true);

                    // Missing information, or information with no update properties, is treated as
                    // firmware not ready rather than as "no updates".
                    if (bleFirmwareUpdateInformation == null || !bleFirmwareUpdateInformation.BleFirmwareUpdateProperties.Any())
                    {
                        NoUpdatesAvailableInfo = Translations.FirmwareNotReadyForBleUpdate;
                        AreUpdatesAvailable = false;
                        return;
                    }

                    // ConfigureAwait(true) keeps the code after this await on the UI context,
                    // so the property setters below raise change notifications on the UI
                    // thread.
                    var availableUpdateInfoResult = await firmwareUpdateFromMobileDeviceService.CheckFirmwareUpdateAvailabilityAsync(
                        bleFirmwareUpdateInformation, isEmergencyUpdate ? FirmwareUpdateType.BleEmergencyUpdate : FirmwareUpdateType.BleUpdate,
                        cancellationTokenSource.Token).ConfigureAwait(true);

                    // A null availability result shows a data access error but leaves
                    // AreUpdatesAvailable and NoUpdatesAvailableInfo unchanged.
                    if (availableUpdateInfoResult == null)
                    {
                        await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle,
                            Translations.DataAccessErrorMessage).ConfigureAwait(true);
                        return;
                    }

                    // Items are built only when at least one update exists; otherwise the page
                    // falls through to the "no updates found" text further down.
                    if (availableUpdateInfoResult.IsAnyFirmwareUpdateAvailable())
                    {
                        // With an acquisition update, the reader entry shows the new version under
                        // the reader name for the device line.
                        if (availableUpdateInfoResult.IsAcquisitionFirmwareUpdateAvailable())
                        {
                            FingerprintItem = new ListItemViewModel
                            {
                                Type = typeof(ImageTextCardTwoLinesContent),
                                Header = DeviceLineToName(bleFirmwareUpdateInformation.GetDeviceLine(), false),
                                SubText = availableUpdateInfoResult.AcquisitionFirmware.Version,
                                ImageKey = "DownloadIcon"
                            };
                        }
                        else
                        {
                            // Without an acquisition update, a reader entry saying "no update" is
                            // built for every line except NFC. DeviceLineToName has no reader name
                            // for NFC, so for that line FingerprintItem keeps its previous value,
                            // which is null on a first check.
                            var deviceLine = bleFirmwareUpdateInformation.GetDeviceLine();

                            if (deviceLine != DeviceLine.DeviceLineNfc)
                            {
                                FingerprintItem = new ListItemViewModel
                                {
                                    Type = typeof(ImageTextCardTwoLinesContent),
                                    Header = DeviceLineToName(deviceLine, false),
                                    SubText = Translations.NoUpdatesFoundTitle,
                                    ImageKey = "DownloadIcon"
                                };
                            }
                        }

                         // The controller entry is always built once any update exists, showing
                         // either the new controller version or the "no update" text.
                         if (availableUpdateInfoResult.IsControllerFirmwareUpdateAvailable())
                        {
                            ControllerItem = new ListItemViewModel
                            {
                                Type = typeof(ImageTextCardTwoLinesContent),
                                Header = DeviceLineToName(bleFirmwareUpdateInformation.GetDeviceLine(), true),
                                SubText = availableUpdateInfoResult.ControllerFirmware.Version,
                                ImageKey = "DownloadIcon"
                            };
                        }
                        else
                        {
                            ControllerItem = new ListItemViewModel
                            {
                                Type = typeof(ImageTextCardTwoLinesContent),
                                Header = DeviceLineToName(bleFirmwareUpdateInformation.GetDeviceLine(), true),
                                SubText = Translations.NoUpdatesFoundTitle,
                                ImageKey = "DownloadIcon"
                            };
                        }

                        // SetProperty notifies only when a value changes, so the explicit
                        // RaisePropertyChanged calls below notify bindings even when
                        // AreUpdatesAvailable was already true.
                        AreUpdatesAvailable = true;

                        GenerateGroupItems();
                        RaisePropertyChanged(nameof(AreUpdatesAvailable));
                        RaisePropertyChanged(nameof(GroupedItems));
                        return;
                    }

                    NoUpdatesAvailableInfo = Translations.NoUpdatesFound;
                    AreUpdatesAvailable = false;
                }
                catch (Exception exc)
                {
                    logger.LogError(exc, $"Cannot get BLE Update information");
                    NoUpdatesAvailableInfo = Translations.FirmwareNotReadyForBleUpdate;
                    AreUpdatesAvailable = false;
                }
            }
            finally
            {
                cancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// On the non-emergency path it enables the BLE update service over JSON-RPC. Under inverse
        /// combi onboarding the client comes from the secondary connection. The flag is read from
        /// the captured deviceConnection, while the client itself is read from the app state's
        /// current connection.
        /// </summary>
        private async Task PrepareDevicesForUpdateAsync()
        {
            if (!isEmergencyUpdate)
            {
                try
                {
                    var jsonRpcClient = deviceConnection.IsInverseCombiOnboarding
                       ? BaseServices.appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient
                       : BaseServices.appStateService.CurrentDeviceConnection.JsonRpcClient;

                    // A missing token passes null to EnableBleUpdateServiceAsync;
                    // ReconnectRequired is cleared before the service is enabled.
                    var token = await StateSynchronizer.LoadAccessTokenAsync().ConfigureAwait(true);
                    BaseServices.appStateService.ReconnectRequired = false;
                    await jsonRpcClient.EnableBleUpdateServiceAsync(token?.Value).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the page continues and the BLE read decides the
                    // outcome.
                    logger.LogError(ex, "Cannot enable BleUpdateService!");
                }
            }

            // This step runs on both the emergency and the non-emergency path, whenever the app
            // state is in inverse combi onboarding.
            if (BaseServices.appStateService.OnboardingMode == OnboardingMode.InverseCombiOnboarding)
            {
                // unset fw update props for current device. So that backend doesn't block a reconnect to it.
                try
                {
                    await UnsetFwUpdatePropsForBleFwUpdateAsync().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Cannot unset firmware update properties im backend");
                }
            }
        }

        /// <summary>
        /// Loads device information for deviceId and, when there is any, clears the backend
        /// firmware-update properties; a null result does nothing. For a controller it passes
        /// deviceId first and the first connected device id second, which is null when none exists.
        /// For any other device with connections the first connected id comes first and deviceId
        /// second. With no connections it passes deviceId and null.
        /// </summary>
        private async Task UnsetFwUpdatePropsForBleFwUpdateAsync()
        {
            var deviceInformationDTO = await DeviceClient.GetDeviceInformationAsync(deviceId, true).ConfigureAwait(true);
            if (deviceInformationDTO != null)
            {
                if (DeviceTypeHelper.IsController(deviceInformationDTO.Type))
                {
                    await DeviceClient
                        .UnsetFwUpdatePropsForBleFwUpdateAsync(deviceId, deviceInformationDTO.ConnectedDevices?.FirstOrDefault()?.DeviceId)
                        .ConfigureAwait(true);
                    return;
                }

                if (deviceInformationDTO.ConnectedDevices != null && deviceInformationDTO.ConnectedDevices.Any())
                {
                    await DeviceClient.UnsetFwUpdatePropsForBleFwUpdateAsync(deviceInformationDTO.ConnectedDevices?.FirstOrDefault()?.DeviceId, deviceId)
                        .ConfigureAwait(true);
                }
                else
                {
                    await DeviceClient.UnsetFwUpdatePropsForBleFwUpdateAsync(deviceId, null).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Outside emergency mode it cleans up the connection through the reconnect service and
        /// then opens ReconnectPage; in emergency mode it does nothing.
        /// </summary>
        private async Task DisableBleUpdateServiceAsync()
        {
            if (!isEmergencyUpdate)
            {
                try
                {
                    await reconnectService.CleanupConnectionAsync().ConfigureAwait(true);
                    await NavigationService.NavigateAsync("ReconnectPage").ConfigureAwait(true);
                }
                catch (Exception exc)
                {
                    // Errors are logged and swallowed, so GoBackAsync still goes on to
                    // LmSettingsPage.
                    logger.LogError(exc, "Cannot disable BleUpdateService!");
                }
            }
        }

        /// <summary>
        /// Maps a device line and role to a localized name by looking up the DeviceTypeEnum member
        /// name in the translation resources. For controllers, Lite and Essential share the
        /// Essential name. For readers, Lite maps to the Coin name and Essential to the Lite name.
        /// NFC has only a controller name, and any line without a case yields Translations.Unknown.
        /// </summary>
        private string DeviceLineToName(DeviceLine deviceLine, bool isController)
        {
            if (isController)
            {
                switch (deviceLine)
                {
                    case DeviceLine.DeviceLineBeemProfessional:
                        return Translations.ResourceManager.GetString(DeviceTypeEnum.ControllerProfessional.ToString());
                    case DeviceLine.DeviceLineBeemLite:
                    case DeviceLine.DeviceLineBeemEssential:
                        return Translations.ResourceManager.GetString(DeviceTypeEnum.ControllerEssential.ToString());
                    case DeviceLine.DeviceLineNfc:
                        return Translations.ResourceManager.GetString(DeviceTypeEnum.ControllerWalli.ToString());
                    default:
                        return Translations.Unknown;
                }
            }
            else
            {
                switch (deviceLine)
                {
                    case DeviceLine.DeviceLineBeemProfessional:
                        return Translations.ResourceManager.GetString(DeviceTypeEnum.ReaderIpProfessional.ToString());
                    case DeviceLine.DeviceLineBeemLite:
                        return Translations.ResourceManager.GetString(DeviceTypeEnum.ReaderIpCoin.ToString());
                    case DeviceLine.DeviceLineBeemEssential:
                        return Translations.ResourceManager.GetString(DeviceTypeEnum.ReaderIpLite.ToString());
                    default:
                        return Translations.Unknown;
                }
            }
        }
    }
}
