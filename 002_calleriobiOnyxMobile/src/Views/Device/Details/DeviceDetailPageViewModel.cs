/*
 * Drives the detail page for one device. It loads the device's details through the device service
 * client, derives visibility flags for the page's groups of list items (logs, functions, settings,
 * smart home and a comfort upgrade block), and exposes commands that open related pages or start
 * reset, firmware update, synchronization and emergency update. InitializeAsync must run before
 * anything else: it sets the Torredex flag, builds the list items, and then assigns details and
 * flags whose setters write into those items. Each arrival on the page refetches the details and
 * starts online-status monitoring, and leaving the page stops it. A status change for this device
 * re-runs initialization, and synchronization state arriving from parameters, from a sync call or
 * from the sync service's event is mapped to a UI state that gates item visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.UserInteraction.UserDialog;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.FormsServices.DeviceReset;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization;
using callerio.biOnyx.Mobile.Views.Device.Signaling;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Extensions;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview;
using callerio.biOnyx.Mobile.Views.AppIntro;
using callerio.biOnyx.Mobile.Views.Dashboard;
using callerio.biOnyx.Mobile.Views.Device.DeviceFunction;
using callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail;
using callerio.biOnyx.Mobile.Views.Device.Edit;
using callerio.biOnyx.Mobile.Views.Device.Information;
using callerio.biOnyx.Mobile.Views.Device.Search;
using callerio.biOnyx.Mobile.Views.Device.WifiSettings;
using callerio.biOnyx.Mobile.Views.Logs;
using callerio.biOnyx.Mobile.Views.Onboarding.MoveNearXLine;
using callerio.biOnyx.Mobile.Views.Replace;
using callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.Commands;

namespace callerio.biOnyx.Mobile.Views.Device.Details
{
    /// <summary>
    /// Implements IInitializeAsync so that InitializeAsync receives the first navigation
    /// parameters, while OnNavigatedTo handles every later arrival on the page.
    /// </summary>
    public class DeviceDetailPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<DeviceDetailPageViewModel> logger;
        private readonly IDeviceResetService deviceResetService;
        private readonly IIotDeviceStatusService iotDeviceStatusService;
        private readonly IDeviceSynchronizationService deviceSynchronizationService;
        private readonly IBackupNeededDialogService backupNeededDialogService;
        private readonly IDeviceCommunicationFailureService deviceCommunicationFailureService;
        private readonly IAppStateService appStateService;

        /// <summary>
        /// Read from the "BackNavigationPath" parameter. When it is null or empty, GoBackAsync
        /// falls back to the device overview tab of the dashboard.
        /// </summary>
        private string backNavigationPath;
        /// <summary>
        /// Handed back to the overview page by GoBackAsync on its default path. Null means no
        /// filter parameter is sent.
        /// </summary>
        private DeviceOverviewSegmentControl? selectedDeviceFilter;
        private DeviceDetailsDTO currentDeviceDetails;
        private bool isUpdating;
        private bool isOnline;
        private bool isController;
        private bool isDeviceWithWlan;
        /// <summary>
        /// These three backing fields stay false until a visibility recompute runs, which first
        /// happens when InitializeAsync assigns CurrentDeviceDetails.
        /// </summary>
        private bool isControllerItemsVisible = false;
        private bool isWifiItemVisible = false;
        private bool isSignalingItemVisible = false;
        private bool isEmergencyUpdateVisible;
        /// <summary>
        /// Holds the latest synchronization state for this device. SynchronizeDeviceAsync reads its
        /// DeviceId directly, so a sync needs a non-null state here.
        /// </summary>
        private DeviceSynchronizationStateDTO deviceSynchronizationState;
        private UiSynchronizationState currentUiSynchronizationState;
        private AlexaComponentViewModel alexaComponentViewModel;
        private GroupedItemsOverviewViewModel groupedItems;
        private GroupedItemViewModel logsGroup;
        private GroupedItemViewModel functionsGroup;
        private GroupedItemViewModel settingsGroup;
        private GroupedItemViewModel alexaGroup;
        private ListItemViewModel functionsItem;
        private ListItemViewModel signalingItem;
        private ListItemViewModel wifiItem;
        private ListItemViewModel deviceInfoItem;
        private ListItemViewModel alexaItem;
        private bool isTorredex;
        private string deviceImage;
        /// <summary>
        /// Fetched only when the connection type is WifiSetup. Its strength is copied into the
        /// connection overview.
        /// </summary>
        private WifiConnectionInfoDTO wifiInfo;

        /// <summary>
        /// The client is read from the provider on every access and is never stored in the view
        /// model.
        /// </summary>
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;
        private IFunctionServiceClient FunctionClient => this.functionClientProvider.ServiceClient;

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");

        /// <summary>
        /// Besides storing the value, the setter re-raises the properties derived from the details
        /// and recomputes three visibility flags. Those recomputes write into the generated items,
        /// so the groups must exist before this setter is used.
        /// </summary>
        public DeviceDetailsDTO CurrentDeviceDetails
        {
            get => currentDeviceDetails;
            set
            {
                SetProperty(ref currentDeviceDetails, value);
                RaisePropertyChanged(nameof(IsUpdateRequired));
                RaisePropertyChanged(nameof(DeviceSynchronizationStatusText));
                RaisePropertyChanged(nameof(ConnectionOverviewDTO));
                ControllerItemsVisibilityChanged();
                WifiItemVisibilityChanged();
                SignalingItemVisibilityChanged();
            }
        }


        public string DeviceImage
        {
            get => deviceImage;
            set
            {
                SetProperty(ref deviceImage, value);
            }
        }

        /// <summary>
        /// While a periodic update is running, the Alexa group and the Wi-Fi item are disabled.
        /// This writes into generated items, so GenerateGroupItems must have run first.
        /// </summary>
        public bool IsUpdating
        {
            get => isUpdating;
            set
            {
                SetProperty(ref isUpdating, value);
                AlexaGroup.IsEnabled = !IsUpdating;
                WifiItem.IsEnabled = !IsUpdating;
                RaisePropertyChanged(nameof(IsUpdating));
                // The connection overview shown to the user depends on IsUpdating, so it is
                // refreshed as well.
                RaisePropertyChanged(nameof(ConnectionOverviewDTO));
            }
        }

        /// <summary>
        /// True only for BlockingUpdateInProgress. With no details loaded, the comparison on null
        /// yields false.
        /// </summary>
        public bool IsUpdateRequired
        {
            get => CurrentDeviceDetails?.SystemStatus == DeviceSystemStatus.BlockingUpdateInProgress;
        }

        /// <summary>
        /// There is no null check here, so the details must be set before this is read. For
        /// example, a firmware app API version of 5 gives false and 6 gives true.
        /// </summary>
        public bool CanFirmwareSignaling => CurrentDeviceDetails.FirmwareAppApiVersion >= 6;

        /// <summary>
        /// The setter raises ConnectionOverviewDTO so that the newly fetched signal strength
        /// reaches the view.
        /// </summary>
        private WifiConnectionInfoDTO WifiInfo
        {
            get => this.wifiInfo;
            set
            {
                this.wifiInfo = value;
                RaisePropertyChanged(nameof(ConnectionOverviewDTO));
            }
        }

        /// <summary>
        /// The getter has a side effect: for WifiSetup connections with Wi-Fi info loaded, it
        /// overwrites ConnectionStrength on the details' own ConnectionStatus and returns that same
        /// object. When no details are loaded it returns null.
        /// </summary>
        public ConnectionOverviewDTO ConnectionOverviewDTO
        {
            get
            {
                if (WifiInfo != null && CurrentDeviceDetails?.ConnectionStatus.Type == ConnectionTypeEnum.WifiSetup)
                {
                    CurrentDeviceDetails.ConnectionStatus.ConnectionStrength = this.WifiInfo.ConnectionStrength;
                }

                return CurrentDeviceDetails?.ConnectionStatus;
            }
        }

        /// <summary>
        /// Besides storing the flag, the setter decides whether the logs group is visible and
        /// recomputes controller and signaling visibility.
        /// </summary>
        public bool IsController
        {
            get => isController;
            set
            {
                SetProperty(ref isController, value);
                // Logs are shown only for controllers, and only when the app is not in local mode
                // or a current connection exists that is not in chargeable-plus mode. For example,
                // a controller in local mode with no current connection has its logs hidden.
                LogsGroup.IsVisible = IsController && (!IsLocalMode || (this.appStateService.CurrentDeviceConnection != null && !this.appStateService.CurrentDeviceConnection.IsChargeablePlusMode));
                ControllerItemsVisibilityChanged();
                SignalingItemVisibilityChanged();
            }
        }

        /// <summary>
        /// The functions group follows this flag directly. The Alexa group also requires Bionyx
        /// mode.
        /// </summary>
        public bool IsControllerItemsVisible
        {
            get => isControllerItemsVisible;
            set
            {
                SetProperty(ref isControllerItemsVisible, value);
                FunctionsGroup.IsVisible = IsControllerItemsVisible;
                AlexaGroup.IsVisible = IsControllerItemsVisible && IsBionyxMode;
                
            }
        }

        public bool IsWifiItemVisible
        {
            get => isWifiItemVisible;
            set
            {
                SetProperty(ref isWifiItemVisible, value);
                WifiItem.IsVisible = IsWifiItemVisible;
            }
        }

        public bool IsSignalingItemVisible
        {
            get => isSignalingItemVisible;
            set
            {
                SetProperty(ref isSignalingItemVisible, value);
                SignalingItem.IsVisible = IsSignalingItemVisible;
            }
        }

        public bool IsEmergencyUpdateVisible
        {
            get => isEmergencyUpdateVisible;
            set
            {
                SetProperty(ref isEmergencyUpdateVisible, value);
            }
        }

        /// <summary>
        /// Only Synchronizing and FailedRetryAllowed count as unsynchronized. Every other state,
        /// including the enum's default, counts as synchronized.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                if (CurrentUiSynchronizationState == UiSynchronizationState.Synchronizing ||
                    CurrentUiSynchronizationState == UiSynchronizationState.FailedRetryAllowed)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsDeviceWithWlan
        {
            get => isDeviceWithWlan;
            set
            {
                SetProperty(ref isDeviceWithWlan, value);
                WifiItemVisibilityChanged();
            }
        }

        /// <summary>
        /// Formats the last heartbeat in local time into the translated template. If any link in
        /// the chain is null, the argument is null and String.Format renders it as empty text.
        /// </summary>
        public string DeviceSynchronizationStatusText => String.Format(CultureInfo.CurrentCulture, Translations.LastSynchronization,
            CurrentDeviceDetails?.OnlineStatus?.LastHeartbeatReceivedUtc?.ToLocalTime().ToString(CultureInfo.CurrentCulture));
        
        /// <summary>
        /// The setter also pushes the online state into the Alexa component and refreshes the text
        /// that depends on it. SynchronizeDeviceCommand observes this property to re-evaluate
        /// whether it can execute.
        /// </summary>
        public bool IsOnline
        {
            get => isOnline;
            set
            {
                SetProperty(ref isOnline, value);
                RaisePropertyChanged(nameof(this.IsOnlineText));
                this.AlexaComponentViewModel.IsDeviceOnline = value;
            }
        }

        /// <summary>
        /// Asks the user to update while online, or to connect to the internet while offline.
        /// </summary>
        public string IsOnlineText
        {
            get => this.IsOnline
                ? Translations.UpdateDeviceToContinueUse
                : Translations.UpdateDeviceConnectToInternet;
        }

        public DeviceSystemStatus DeviceSystemStatus { get; set; }

        /// <summary>
        /// Prism's SetProperty calls OnDeviceSynchronizationStateChanged only when the value
        /// actually changes, so assigning an equal state leaves the UI state as it is.
        /// </summary>
        public DeviceSynchronizationStateDTO DeviceSynchronizationState
        {
            get => deviceSynchronizationState;
            set
            {
                SetProperty(
                    ref deviceSynchronizationState,
                    value,
                    OnDeviceSynchronizationStateChanged);
            }
        }

        /// <summary>
        /// True only while a synchronization started from this page, or reported by the service, is
        /// in the Synchronizing state.
        /// </summary>
        public bool SynchronizeDeviceContainerIsBusy => CurrentUiSynchronizationState == UiSynchronizationState.Synchronizing;

        /// <summary>
        /// IsSynchronized derives from this state, so every change recomputes the three visibility
        /// flags and the busy flag.
        /// </summary>
        public UiSynchronizationState CurrentUiSynchronizationState
        {
            get => currentUiSynchronizationState;
            set {
                SetProperty(ref currentUiSynchronizationState, value);
                ControllerItemsVisibilityChanged();
                WifiItemVisibilityChanged();
                SignalingItemVisibilityChanged();
                RaisePropertyChanged(nameof(SynchronizeDeviceContainerIsBusy));
            }
        }

        /// <summary>
        /// Raising DeviceImage here does not recompute the image. The image is only set in
        /// InitializeAsync, which uses this flag as the converter parameter.
        /// </summary>
        public bool IsTorredex
        {
            get => isTorredex;
            set
            {
                this.SetProperty(ref isTorredex, value);
                RaisePropertyChanged(nameof(DeviceImage));
            }
        }

        public AlexaComponentViewModel AlexaComponentViewModel
        {
            get => alexaComponentViewModel;
            set => SetProperty(ref alexaComponentViewModel, value);
        }

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get => groupedItems;
            set => SetProperty(ref groupedItems, value);
        }

        /// <summary>
        /// The group and item properties below stay null until GenerateGroupItems assigns them.
        /// </summary>
        public GroupedItemViewModel LogsGroup
        {
            get => logsGroup;
            set => SetProperty(ref logsGroup, value);
        }

        public GroupedItemViewModel FunctionsGroup
        {
            get => functionsGroup;
            set => SetProperty(ref functionsGroup, value);
        }

        public GroupedItemViewModel SettingsGroup
        {
            get => settingsGroup;
            set => SetProperty(ref settingsGroup, value);
        }

        public GroupedItemViewModel AlexaGroup
        {
            get => alexaGroup;
            set => SetProperty(ref alexaGroup, value);
        }

        public ListItemViewModel FunctionsItem
        {
            get => functionsItem;
            set => SetProperty(ref functionsItem, value);
        }

        public ListItemViewModel SignalingItem
        {
            get => signalingItem;
            set => SetProperty(ref signalingItem, value);
        }

        public ListItemViewModel WifiItem
        {
            get => wifiItem;
            set => SetProperty(ref wifiItem, value);
        }

        public ListItemViewModel DeviceInfoItem
        {
            get => deviceInfoItem;
            set => SetProperty(ref deviceInfoItem, value);
        }

        public ListItemViewModel AlexaItem
        {
            get => alexaItem;
            set => SetProperty(ref alexaItem, value);
        }

        /// <summary>
        /// All commands are created once in the constructor through CreateCommand and are never
        /// replaced.
        /// </summary>
        public ICommand GoToDeviceInformationCommand { get; }
        public ICommand GoToLogsCommand { get; }
        public ICommand ResetAndDeleteCommand { get; }
        public ICommand ReplaceDeviceCommand { get; }
        public ICommand GoToFunctionsCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand GoToWifiSettingsCommand { get; }
        public ICommand EditDeviceCommand { get; }
        public ICommand UpdateDeviceCommand { get; }
        public ICommand SynchronizeDeviceCommand { get; }
        public ICommand GoToSignalingCommand { get; }
        public ICommand UpgradeToComfortModeCommand { get; }
        public ICommand EmergencyUpdateCommand { get; }

        /// <summary>
        /// Every dependency except appStateService is null-checked. The constructor also wires the
        /// commands and subscribes to synchronization state updates.
        /// </summary>
        public DeviceDetailPageViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IDeviceResetService deviceResetService,
            IIotDeviceStatusService iotDeviceStatusService,
            IDeviceSynchronizationService deviceSynchronizationService,
            IBackupNeededDialogService backupNeededDialogService,
            AlexaComponentViewModel alexaComponentViewModel,
            IDeviceCommunicationFailureService deviceCommunicationFailureService,
            IAppStateService appStateService,
            ILogger<DeviceDetailPageViewModel> logger) : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceResetService = deviceResetService ?? throw new ArgumentNullException(nameof(deviceResetService));
            this.iotDeviceStatusService = iotDeviceStatusService ?? throw new ArgumentNullException(nameof(iotDeviceStatusService));
            this.deviceSynchronizationService = deviceSynchronizationService ?? throw new ArgumentNullException(nameof(deviceSynchronizationService));
            this.backupNeededDialogService = backupNeededDialogService ?? throw new ArgumentNullException(nameof(backupNeededDialogService));
            this.AlexaComponentViewModel = alexaComponentViewModel ?? throw new ArgumentNullException(nameof(alexaComponentViewModel));
            this.deviceCommunicationFailureService = deviceCommunicationFailureService ?? throw new ArgumentNullException(nameof(deviceCommunicationFailureService));
            this.appStateService = appStateService;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.GoToDeviceInformationCommand = this.CreateCommand(this.GoToDeviceInformationAsync);
            this.GoToLogsCommand = this.CreateCommand(this.GoToLogsAsync);
            this.ResetAndDeleteCommand = this.CreateCommand(this.ResetAndDeleteDeviceAsync);
            this.ReplaceDeviceCommand = this.CreateCommand(this.ReplaceDeviceAsync);
            this.GoToFunctionsCommand = this.CreateCommand(this.GotToFunctionsAsync);
            this.BackCommand = this.CreateCommand(this.GoBackAsync);
            this.GoToWifiSettingsCommand = this.CreateCommand(this.GoToWifiSettingsAsync);
            this.EditDeviceCommand = this.CreateCommand(this.EditDeviceAsync);
            this.UpdateDeviceCommand = this.CreateCommand(this.UpdateDeviceAsync);
            // Synchronization can be started only while the device is online. ObservesProperty
            // re-evaluates CanExecute whenever IsOnline raises a change.
            this.SynchronizeDeviceCommand = this.CreateCommand(this.SynchronizeDeviceAsync, () => this.IsOnline)
                .ObservesProperty(() => this.IsOnline);
            this.GoToSignalingCommand = this.CreateCommand(this.GoToSignalingAsync);
            this.UpgradeToComfortModeCommand = this.CreateCommand(this.UpgradeToComfortModeAsync);
            this.EmergencyUpdateCommand = this.CreateCommand(this.EmergencyUpdateAsync);

            // The matching unsubscription is in Destroy, so the view model stops receiving updates
            // once the page is torn down.
            this.deviceSynchronizationService.OnSystemSynchronizationStateUpdated += DeviceSynchronizationService_OnSystemSynchronizationStateUpdated;
            // The emergency update entry starts out visible until InitializeAsync recomputes it
            // from mode, firmware and device type.
            IsEmergencyUpdateVisible = true;
        }

        /// <summary>
        /// Builds all list items and groups. The Torredex flag must already be set, because icon
        /// keys are chosen here and are not re-evaluated later.
        /// </summary>
        private void GenerateGroupItems()
        {
            this.FunctionsItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = GoToFunctionsCommand,
                Header = Translations.FunctionRelais,
                ImageKey = this.IsTorredex ? "WifiIconTorredex" : "FunctionIcon",
            };

            this.SignalingItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = GoToSignalingCommand,
                Header = Translations.Signaling,
                ImageKey = this.IsTorredex ? "SignalIconTorredex" : "Signaling",
            };

            this.WifiItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = GoToWifiSettingsCommand,
                Header = Translations.WifiSettings,
                ImageKey = IsTorredex ? "WifiIconTorredex" : "WifiCanConnectStrong"
            };

            this.DeviceInfoItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = GoToDeviceInformationCommand,
                Header = Translations.DeviceInformation,
                ImageKey = IsTorredex ? "InfoIconTorredex" : "InfoYellowIcon"
            };

            // This item hosts the Alexa component view model directly and has no command or
            // header.
            this.AlexaItem = new ListItemViewModel()
            {
                Type = typeof(AlexaComponent),
               AlexaComponent = this.AlexaComponentViewModel
            };

            this.LogsGroup = new GroupedItemViewModel(
                new ObservableCollection<ListItemViewModel>
                {
                    new ListItemViewModel
                    {
                        // In local mode the logs card shows a comfort mode chip, and GoToLogsAsync
                        // redirects to the upgrade flow instead.
                        Type = typeof(ClickCard),
                        Command = GoToLogsCommand,
                        Header = Translations.Logs,
                        ImageKey = IsTorredex ? "LogsIconTorredex" : "LogsIcon",
                        HasComfortModeChip = IsLocalMode
                    }
                },
                Translations.Logs);

            this.FunctionsGroup = new GroupedItemViewModel(
                 new ObservableCollection<ListItemViewModel>
                 {
                     FunctionsItem
                 },
                Translations.Functions);

            this.SettingsGroup = new GroupedItemViewModel(
                new ObservableCollection<ListItemViewModel>
                {
                    this.SignalingItem,
                    this.WifiItem,
                    this.DeviceInfoItem
                },
                Translations.Settings);

            this.AlexaGroup = new GroupedItemViewModel(
               new ObservableCollection<ListItemViewModel>
               {
                    this.AlexaItem
               },
               Translations.Smarthome);

            // This group has no header (null). It holds the upgrade button and its explanatory
            // label.
            GroupedItemViewModel comfortChangeItem = new GroupedItemViewModel(
                   new ObservableCollection<ListItemViewModel>
                   {
                        new ListItemViewModel()
                        {
                            // The top margin of 96 sets the button apart from the groups above it.
                            Margin = new Thickness(0, 96, 0, 0),
                            Type = typeof(Button),
                            Command = UpgradeToComfortModeCommand,
                            Header = Translations.UpgradeToComfortMode,
                            StyleKey = "ChangeButtonStyle",
                        },
                        new ListItemViewModel()
                        {
                            Type = typeof(Label),
                            Header = Translations.UpgradeToComfortModeInfo,
                            StyleKey = "MediumBoldTextStyle",
                        },
                   },
                   null);
            // The visibility is computed once, when the items are built. It is shown only in local
            // mode with a current connection that is not in chargeable-plus mode.
            comfortChangeItem.IsVisible = IsLocalMode && (this.appStateService.CurrentDeviceConnection != null && !this.appStateService.CurrentDeviceConnection.IsChargeablePlusMode);

            // The overview holds the groups in this order: logs, functions, settings, smart home
            // and the comfort upgrade block.
            this.GroupedItems = new GroupedItemsOverviewViewModel(
                new ObservableCollection<GroupedItemViewModel>
                {
                    LogsGroup,
                    FunctionsGroup,
                    SettingsGroup,
                    this.AlexaGroup,
                    comfortChangeItem
                });
        }

        /// <summary>
        /// Picks out this device's entry by matching DeviceId against the current details' Id. A
        /// null anywhere in the chain, or no match, leaves the stored state unchanged.
        /// </summary>
        private void DeviceSynchronizationService_OnSystemSynchronizationStateUpdated(object sender, SystemSynchronizationStateUpdatedEventArgs e)
        {
            var d = e?.SystemSynchronizationState
                ?.DeviceSynchronizationStates
                ?.FirstOrDefault(x => x?.DeviceId == CurrentDeviceDetails?.Id);

            if (d != null)
            {
                DeviceSynchronizationState = d;
            }

        }

        /// <summary>
        /// Removes the handler added in the constructor so that the sync service no longer calls
        /// into this view model.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            this.deviceSynchronizationService.OnSystemSynchronizationStateUpdated -= DeviceSynchronizationService_OnSystemSynchronizationStateUpdated;
        }

        /// <summary>
        /// Order matters here. The Torredex flag must come before GenerateGroupItems, and
        /// GenerateGroupItems must come before CurrentDeviceDetails, because that setter and the
        /// IsController setter write into the generated groups and items.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // The device id comes from the "SelectedDeviceId" parameter. If that is missing,
                // the already loaded details supply it.
                string deviceId = RetrieveDeviceDetailsFromParameters(parameters);

                // ConfigureAwait(true) keeps the continuation on the UI context, which the
                // property setters that raise change notifications rely on.
                var isTorredex = await this.DeviceClient.IsTorredexAsync(deviceId).ConfigureAwait(true);
                this.IsTorredex = isTorredex;

                GenerateGroupItems();

                var deviceDetailsDTO = await GetDeviceDetailsAsync(deviceId).ConfigureAwait(true);
                CurrentDeviceDetails = deviceDetailsDTO;
                // The Torredex flag is passed as the converter parameter so the image matches the
                // icon set.
                DeviceImage = new DeviceTypeToImageConverter().Convert(CurrentDeviceDetails.DeviceType, null, IsTorredex, CultureInfo.InvariantCulture).ToString();
                // The status read here has already been merged with the live IoT status by
                // GetDeviceDetailsAsync.
                IsOnline = CurrentDeviceDetails.OnlineStatus.Status == DeviceOnlineStatus.Online;
                // Both Wi-Fi setup and plain Wi-Fi connections count as devices with WLAN for the
                // Wi-Fi settings item.
                IsDeviceWithWlan = CurrentDeviceDetails.ConnectionStatus.Type == ConnectionTypeEnum.WifiSetup || CurrentDeviceDetails.ConnectionStatus.Type == ConnectionTypeEnum.Wifi;

                // This is set after the details so that the visibility recompute in its setter
                // sees the device's update status and firmware version.
                IsController = DeviceTypeHelper.IsController(CurrentDeviceDetails.DeviceType);
                
                // After the Alexa component initializes, it is reassigned to its list item so the
                // item refers to the component's current state.
                await this.AlexaComponentViewModel.InitializeAsync(this.CurrentDeviceDetails).ConfigureAwait(true);
                this.AlexaItem.AlexaComponent = this.AlexaComponentViewModel;
                // This may be null when the parameter is absent. The setter's change callback then
                // maps it to a UI state.
                DeviceSynchronizationState = RetrieveDeviceSynchronizationStateFromParameters(parameters);
                backNavigationPath = RetrieveBackNavigationPathFromParameters(parameters);
                selectedDeviceFilter = RetrieveSelectedDeviceFilterFromParameters(parameters);
                // This must run after IsController is set, because the emergency update visibility
                // depends on it.
                EmergencyUpdateVisibilityChanged();
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync($"{nameof(UserLoggedOutPage)}").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The method is async void, so every failure is caught here. It refetches the details on
        /// each arrival and marks the page as updating while a periodic update is in progress.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                string deviceId = RetrieveDeviceDetailsFromParameters(parameters);
                var deviceDetailsDTO = await GetDeviceDetailsAsync(deviceId).ConfigureAwait(true);
                CurrentDeviceDetails = deviceDetailsDTO;
                IsOnline = CurrentDeviceDetails.OnlineStatus.Status == DeviceOnlineStatus.Online;
                IsUpdating = CurrentDeviceDetails.SystemStatus == DeviceSystemStatus.PeriodicUpdateInProgress;
                await HandleOnNavigatedToAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync($"{nameof(UserLoggedOutPage)}").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Starts status monitoring, then loads Wi-Fi info and refreshes the Alexa component. A
        /// failure in any step skips the steps after it.
        /// </summary>
        public async Task HandleOnNavigatedToAsync()
        {
            try
            {
                StartOnlineStatusMonitoring();
                await GetWifiInfoAsync().ConfigureAwait(true);
                await this.AlexaComponentViewModel.HandleOnNavigatedToAsync().ConfigureAwait(true);
                this.AlexaItem.AlexaComponent = this.AlexaComponentViewModel;
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync($"{nameof(UserLoggedOutPage)}").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Stops monitoring so that status updates no longer reach a page that is not shown.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            StopOnlineStateMonitoring();
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps the handler registered only once, even if
        /// monitoring is started repeatedly.
        /// </summary>
        private void StartOnlineStatusMonitoring()
        {
            iotDeviceStatusService.OnDeviceStatusUpdate -= IotDeviceStatusService_DeviceStatusUpdate;
            iotDeviceStatusService.OnDeviceStatusUpdate += IotDeviceStatusService_DeviceStatusUpdate;
            // Each call here is paired with RemovePeriodicUpdateRequest in
            // StopOnlineStateMonitoring.
            iotDeviceStatusService.AddPeriodicUpdateRequest();
        }

        private void StopOnlineStateMonitoring()
        {
            iotDeviceStatusService.OnDeviceStatusUpdate -= IotDeviceStatusService_DeviceStatusUpdate;
            iotDeviceStatusService.RemovePeriodicUpdateRequest();
        }

        /// <summary>
        /// Status events can arrive off the UI thread, so the work is moved to the main thread
        /// before any properties are touched.
        /// </summary>
        private void IotDeviceStatusService_DeviceStatusUpdate(object sender, DeviceStatusUpdatedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Only an online-status change for this device triggers a reload. Updates for
                // other devices, or with an unchanged status, are ignored.
                if (e.DeviceStatusUpdate.DeviceId == CurrentDeviceDetails.Id && e.DeviceStatusUpdate.OnlineStatus != CurrentDeviceDetails.OnlineStatus.Status)
                {
                    DeviceClient.InvalidateDetailsCacheForDevices(new[] {CurrentDeviceDetails.Id});

                    // use navigation parameters to simulate that we navigate back to overview page. so leaving the page doesn't cause troubles
                    var parameters = new NavigationParameters { { "SelectedDeviceId", CurrentDeviceDetails.Id }, { "DeviceSynchronizationState", DeviceSynchronizationState } };
                    // These parameters carry no back path or filter. The re-initialization
                    // therefore resets backNavigationPath and selectedDeviceFilter to null.
                    await InitializeAsync(parameters).ConfigureAwait(true);
                }
            });
        }

        /// <summary>
        /// The live IoT status wins unless it is Unknown. For example, Unknown from the service
        /// with Online in the DTO yields Online.
        /// </summary>
        private DeviceOnlineStatus GetDeviceOnlineStatus(DeviceDetailsDTO deviceDetailsDTO)
        {
            var status = iotDeviceStatusService.GetDeviceOnlineStatus(deviceDetailsDTO.Id);
            return status != DeviceOnlineStatus.Unknown ? status : deviceDetailsDTO.OnlineStatus.Status;
        }

        /// <summary>
        /// The parameter takes priority over the loaded details. When neither is available, the
        /// helper raises an argument-null error naming "SelectedDeviceId".
        /// </summary>
        private string RetrieveDeviceDetailsFromParameters(INavigationParameters parameters)
        {
            var deviceId = string.Empty;
            if (parameters.TryGetValue("SelectedDeviceId", out string id))
            {
                deviceId = id;
            }
            else if (CurrentDeviceDetails != null)
            {
                deviceId = CurrentDeviceDetails.Id;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedDeviceId");
            }

            return deviceId;
        }

        /// <summary>
        /// Returns null when the "DeviceSynchronizationState" parameter is absent.
        /// </summary>
        private static DeviceSynchronizationStateDTO RetrieveDeviceSynchronizationStateFromParameters(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("DeviceSynchronizationState", out DeviceSynchronizationStateDTO deviceSync))
            {
                return deviceSync;
            }

            return null;
        }

        private static string RetrieveBackNavigationPathFromParameters(INavigationParameters parameters)
        {
            if(parameters.TryGetValue("BackNavigationPath", out string backNavigationPath))
            {
                return backNavigationPath;
            }

            return null;
        }

        /// <summary>
        /// Returns null when no filter was passed, which GoBackAsync treats as "send no filter".
        /// </summary>
        private static DeviceOverviewSegmentControl? RetrieveSelectedDeviceFilterFromParameters(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("SelectedDeviceFilter", out DeviceOverviewSegmentControl selectedDeviceFilter))
            {
                return selectedDeviceFilter;
            }

            return null;
        }

        /// <summary>
        /// The online status in the returned DTO is overwritten with the merged status before
        /// callers see it.
        /// </summary>
        private async Task<DeviceDetailsDTO> GetDeviceDetailsAsync(string deviceId)
        {
            var deviceDetails = await DeviceClient.GetDeviceDetailsAsync(deviceId).ConfigureAwait(true);
            deviceDetails.OnlineStatus.Status = GetDeviceOnlineStatus(deviceDetails);
            return deviceDetails;
        }

        /// <summary>
        /// Wi-Fi info is requested only for WifiSetup connections. For other types, WifiInfo keeps
        /// whatever value it had.
        /// </summary>
        private async Task GetWifiInfoAsync()
        {
            try
            {
                if (CurrentDeviceDetails.ConnectionStatus.Type == ConnectionTypeEnum.WifiSetup)
                {
                    var wifiInfo = await DeviceClient.GetWifiConnectionInfoAsync(CurrentDeviceDetails.Id).ConfigureAwait(true);
                    WifiInfo = wifiInfo;
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                // HTTP failures go to the communication failure service with the device id, and
                // the flag passed is false.
                await deviceCommunicationFailureService.HandleDeviceCommunicationTimedOutAsync(CurrentDeviceDetails?.Id, false, httpRequestException).ConfigureAwait(true);
            }
            catch (callerio.biOnyx.Shared.Exceptions.NotFoundException)
            {
                // device has no wifi connection
            }
        }
        /// <summary>
        /// Passes both the device id and its connection status to the information page.
        /// </summary>
        private async Task GoToDeviceInformationAsync()
        {
            var parameters = new NavigationParameters();
            parameters.Add("SelectedDeviceId", CurrentDeviceDetails.Id);
            parameters.Add("DeviceConnectionState", CurrentDeviceDetails.ConnectionStatus);

            await NavigationService.NavigateAsync($"{nameof(DeviceInformationPage)}", parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// In local mode, the logs entry starts the comfort mode upgrade instead of opening the
        /// logs.
        /// </summary>
        private Task GoToLogsAsync()
        {
            if (IsLocalMode)
            {
                return UpgradeToComfortModeAsync();
            }

            var parameters = new NavigationParameters
            {
                { "SelectedDeviceId", CurrentDeviceDetails.Id }
            };

            return NavigationService.NavigateAsync($"{nameof(LogsPage)}", parameters);
        }

        /// <summary>
        /// The replace flow receives the device's id, name and type.
        /// </summary>
        private async Task ReplaceDeviceAsync()
        {
            var parameters = new NavigationParameters();
            parameters.Add("SelectedDeviceId", CurrentDeviceDetails.Id);
            parameters.Add("SelectedDeviceName", CurrentDeviceDetails.Name);
            parameters.Add("DeviceType", CurrentDeviceDetails.DeviceType);

            await NavigationService.NavigateAsync(nameof(ReplaceDeviceStartPage), parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs only if the user picks the destroy button, which is detected by comparing the
        /// returned label with its translation.
        /// </summary>
        private async Task ResetAndDeleteDeviceAsync()
        {
            var resetConfirmed = await userInteractionService.DisplayDialogAsync(
                title: Translations.DeleteAndResetDeviceConfirmationTitle,
                message: Translations.DeleteAndResetDeviceConfirmationText,
                cancelButton: Translations.Cancel,
                destroyButton: Translations.DeleteAndResetDevice).ConfigureAwait(true);

            if (resetConfirmed != Translations.DeleteAndResetDevice)
            {
                return;
            }

            string msgErr = Translations.DeleteAndResetDeviceFailed;
            try
            {
                IsBusy = true;
                // Monitoring is paused so that a status change during the reset does not trigger a
                // re-initialization.
                StopOnlineStateMonitoring();

                var resetResult = await deviceResetService.ResetAndDeleteDeviceAsync(CurrentDeviceDetails, true).ConfigureAwait(true);

                // When the backup key is missing, the backup dialog is shown and the method
                // returns. The finally block clears the busy flag, and monitoring stays stopped.
                if (resetResult == DeviceResetResultEnum.BackupKeyMissing)
                {
                    await GoToAskForBackupKeyAsync(CurrentDeviceDetails.Id).ConfigureAwait(true);
                    return;
                }

                if (IsLocalMode)
                {
                    // In local mode, navigation goes to the welcome page as a new root.
                    await NavigationService.NavigateAsync($"/{nameof(BionyxWelcomePage)}").ConfigureAwait(true);
                }
                else
                {
                    var parameters = new NavigationParameters
                                     {
                                         { "ForceReload", true },
                                     };

                    // The deleted device took its functions with it, so the cached lists are dropped.
                    FunctionClient.InvalidateCache();

                    // ForceReload asks the overview to reload, and the absolute path resets the
                    // navigation stack.
                    await NavigationService.NavigateAsync($"/{nameof(DashboardMainPage)}?selectedTab={nameof(DeviceOverviewPage)}", parameters).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // On failure, the busy flag is cleared and monitoring is resumed before the error
                // is shown, because the page stays open.
                IsBusy = false;
                StartOnlineStatusMonitoring();
                await userInteractionService.DisplayErrorAsync(msgErr, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task GoToAskForBackupKeyAsync(string deviceId)
        {
            await this.backupNeededDialogService.DisplayAsync(deviceId, true).ConfigureAwait(true);
        }

        /// <summary>
        /// A TripleCard opens the detail page of its first function directly. FirstOrDefault yields
        /// null if the device has no functions.
        /// </summary>
        private async Task GotToFunctionsAsync()
        {
            var parameters = new NavigationParameters();
            parameters.Add("SelectedDeviceId", CurrentDeviceDetails.Id);

            if (CurrentDeviceDetails.DeviceType == DeviceTypeEnum.TripleCard)
            {
                var allFunctions = await FunctionClient.GetFunctionsForDeviceAsync(CurrentDeviceDetails.Id).ConfigureAwait(true);
                parameters.Add("SelectedFunction", allFunctions.FirstOrDefault());
                await NavigationService.NavigateAsync($"{nameof(DeviceFunctionDetailPage)}", parameters).ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync($"{nameof(DeviceFunctionsPage)}", parameters).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Without a stored back path, the app returns to the overview tab as a new root and passes
        /// the saved filter if one exists.
        /// </summary>
        private async Task GoBackAsync()
        {
            if(string.IsNullOrEmpty(backNavigationPath))
            {
                NavigationParameters parameters = null;
                if (this.selectedDeviceFilter != null)
                {
                    parameters = new NavigationParameters();
                    parameters.Add("SelectedDeviceFilter", this.selectedDeviceFilter);
                }

                await NavigationService.NavigateAsync($"/{nameof(DashboardMainPage)}?selectedTab={nameof(DeviceOverviewPage)}", parameters).ConfigureAwait(true);
                return;
            }

            await NavigationService.NavigateAsync(backNavigationPath).ConfigureAwait(true);
        }

        private async Task GoToWifiSettingsAsync()
        {
            var parameters = new NavigationParameters();
            parameters.Add("SelectedDeviceId", CurrentDeviceDetails.Id);

            await NavigationService.NavigateAsync($"{nameof(WifiSettingsPage)}", parameters).ConfigureAwait(true);
        }

        private async Task EditDeviceAsync()
        {
            var parameters = new NavigationParameters();
            parameters.Add("DeviceDetails", this.CurrentDeviceDetails);

            await NavigationService.NavigateAsync($"{nameof(EditDevicePage)}", parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// The firmware update is treated as not possible when there is no release group and no
        /// device was initiated. Otherwise the overview cache is dropped and the app returns to the
        /// overview. The finally block clears the busy flag on every path.
        /// </summary>
        private async Task UpdateDeviceAsync()
        {
            IsBusy = true;

            try
            {
                var operationStatus = await DeviceClient.StartFirmwareUpdateOperationAsync(CurrentDeviceDetails.Id).ConfigureAwait(true);

                if (operationStatus.ReleaseGroup == null && !operationStatus.UpdateInitiatedFor.Any())
                {
                    await userInteractionService.DisplayDialogAsync(Translations.DeviceUpdateCurrentlyNotPossible, Translations.PleaseTryAgainLater, Translations.Ok).ConfigureAwait(true);
                    return;
                }
                
                DeviceClient.InvalidateOverviewCache();
                await NavigationService.NavigateAsync($"/{nameof(DashboardMainPage)}?selectedTab={nameof(DeviceOverviewPage)}").ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync($"{nameof(UserLoggedOutPage)}").ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error while starting firmware update.");
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Setting Synchronizing first hides controller and signaling items and marks the container
        /// as busy while the call runs.
        /// </summary>
        private async Task SynchronizeDeviceAsync()
        {
            this.CurrentUiSynchronizationState = UiSynchronizationState.Synchronizing;
            try
            {
                var newState = await this.deviceSynchronizationService.SynchronizeAsync(this.deviceSynchronizationState.DeviceId).ConfigureAwait(true);
                DeviceSynchronizationState = newState;
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync($"{nameof(UserLoggedOutPage)}").ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                this.logger.LogWarning(ex, "Error while starting device synchronization for ");
                await userInteractionService.DisplayErrorAsync(Translations.DeviceSynchronizationFailed, Translations.MakeSureDeviceConnectedToInternet, ex).ConfigureAwait(true);
                return;
            }
            finally
            {
                // This is needed because the setter's callback does not run when the new state
                // equals the old one or when the call fails. Without it, the UI would stay in
                // Synchronizing. On failure, the previous state is restored.
                this.CurrentUiSynchronizationState = DeviceSynchronizationState.ToUiSynchronizationState();
            }
        }

        /// <summary>
        /// Keeps the UI state in step with every real change of the synchronization DTO, whatever
        /// its source.
        /// </summary>
        private void OnDeviceSynchronizationStateChanged()
        {
            this.CurrentUiSynchronizationState = DeviceSynchronizationState.ToUiSynchronizationState();
        }

        private async Task GoToSignalingAsync()
        {
            var parameters = new NavigationParameters();
            parameters.Add("DeviceDetails", this.CurrentDeviceDetails);

            await NavigationService.NavigateAsync($"{nameof(SignalingPage)}", parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Records the current system as the one to migrate before the upgrade page opens.
        /// </summary>
        private async Task UpgradeToComfortModeAsync()
        {
            this.appStateService.Migrate = true;
            this.appStateService.MigrateSystemId = this.appStateService.CurrentSystemId;
            await NavigationService.NavigateAsync(nameof(UpgradeToComfortModePage)).ConfigureAwait(true);
        }

        /// <summary>
        /// An emergency update needs firmware app API version 8 or higher. For example, version 7
        /// only shows the not-possible dialog.
        /// </summary>
        private async Task EmergencyUpdateAsync()
        {
            if (this.CurrentDeviceDetails.FirmwareAppApiVersion >= 8)
            {
                // The BLE update flag is set in app state before searching for the device.
                this.appStateService.BleUpdateInProgress = true;
                var url = nameof(SearchDeviceForBleUpdatePage);

                var parameters = new NavigationParameters
                {
                    { "DeviceIds", new List<string>() { this.CurrentDeviceDetails.Id } }
                };

                // XLine controllers go to the move-near page instead, with the same device id
                // list.
                var navUrl = HandleUpdateViaBleForXlineController(url);

                await NavigationService.NavigateAsync(navUrl, parameters).ConfigureAwait(true);
            }
            else
            {
                await userInteractionService.DisplayDialogAsync(Translations.EmergencyUpdateNotPossibleTitle, Translations.EmergencyUpdateNotPossibleInfo, Translations.Ok).ConfigureAwait(true);
                return;
            }
        }

        private string HandleUpdateViaBleForXlineController(string navigationUrl)
        {
            if(this.CurrentDeviceDetails.DeviceType != DeviceTypeEnum.XLineController)
            {
                return navigationUrl;
            }

            return nameof(MoveNearXLinePage); 
        }

        /// <summary>
        /// Signaling is offered only for non-controllers that need no blocking update, are
        /// synchronized, have API version 6 or higher, and are in Bionyx mode. For example, the
        /// same device with version 5 hides it.
        /// </summary>
        private void SignalingItemVisibilityChanged()
        {
            this.IsSignalingItemVisible = !this.IsController && !this.IsUpdateRequired && this.IsSynchronized && this.CanFirmwareSignaling && IsBionyxMode;
        }

        private void ControllerItemsVisibilityChanged()
        {
            // A controller that is mid-synchronization, or whose sync failed with retry allowed,
            // hides its functions and Alexa groups.
            this.IsControllerItemsVisible = this.IsController && !this.IsUpdateRequired && this.IsSynchronized;
        }

        private void WifiItemVisibilityChanged()
        {
            // The Wi-Fi item needs a WLAN connection type and no blocking update.
            this.IsWifiItemVisible = this.IsDeviceWithWlan && !this.IsUpdateRequired;
        }

        private void EmergencyUpdateVisibilityChanged()
        {
            // Shown only outside local mode, for controllers whose firmware API version supports
            // BLE update. The integer version is cast to the FirmwareAppApiVersion enum for the
            // check.
            this.IsEmergencyUpdateVisible = !this.IsLocalMode && DeviceVersionHelper.SupportsBleUpdate((FirmwareAppApiVersion)this.CurrentDeviceDetails.FirmwareAppApiVersion) && this.IsController;
        }
    }
}
