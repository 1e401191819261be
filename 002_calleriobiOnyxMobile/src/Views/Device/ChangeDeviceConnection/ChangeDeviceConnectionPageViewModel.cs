/*
 * Shows the devices the app can switch to in two groups, those found in range and those known from
 * earlier couplings, and routes a tap on one to setup, unlock or reconnect. On navigation the view
 * model reads the found local-mode devices from app state and the known devices from the
 * known-devices service. It merges them into one list keyed by serial number, sorts it, and
 * rebuilds both groups' list items from it. An edit mode, toggled by EditCommand, swaps row
 * buttons to removal. Removal drops the device from the in-memory known list, the known-devices
 * service and the state synchronizer's token store, then rebuilds the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.Device.ChangeDeviceConnection
{
    /// <summary>
    /// Page view model for switching the active device connection; the list state in AllDevices,
    /// FoundDevices and KnownDevices is rebuilt together by ArrangeLists whenever it changes.
    /// </summary>
    public class ChangeDeviceConnectionPageViewModel : PageViewModel
    {
        private readonly IAppStateService appStateService;
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly IReconnectService reconnectService;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<ChangeDeviceConnectionPageViewModel> logger;

        /// <summary>
        /// Backing field for edit mode; it decides which button, command and enabled state each row
        /// gets when the lists are rebuilt.
        /// </summary>
        private bool isEditing;
        /// <summary>
        /// Becomes true only after ArrangeLists has assigned AllDevices, so the EditButtonSource
        /// getter does not rebuild rows from a null list before navigation has loaded data.
        /// </summary>
        private bool loadedDeviceList;
        private GroupedItemsOverviewViewModel groupedItems;
        private GroupedItemViewModel devicesInRangeGroup;
        private GroupedItemViewModel knownDevicesGroup;


        /// <summary>
        /// Read through the provider on every access, so each call uses whatever client the
        /// provider currently holds.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;

        #region properties
        /// <summary>
        /// Changing edit mode also raises EditButtonSource, and that getter rebuilds the rows,
        /// which is how toggling edit mode re-renders every row with its edit-mode command.
        /// </summary>
        public bool IsEditing
        {
            get => this.isEditing;
            set
            {
                SetProperty(ref isEditing, value);
                RaisePropertyChanged(nameof(EditButtonSource));
            }
        }

        /// <summary>
        /// Besides returning the image key, the getter rebuilds both list groups once data is
        /// loaded, so the row layout follows IsEditing whenever the binding re-reads this property.
        /// </summary>
        public ImageSource EditButtonSource
        {
            get
            {
                if (loadedDeviceList)
                {
                    UpdateListViews();
                }

                if (IsEditing)
                {
                    return "listitem_check";
                }

                return "edit";
            }
        }

        /// <summary>
        /// Merged, sorted view of found and known devices. After SortAllDevices this is a deferred
        /// LINQ query, so each enumeration sorts again.
        /// </summary>
        private IEnumerable<ChangeDeviceViewModel> AllDevices { get; set; }
        /// <summary>
        /// Devices discovered nearby, taken from app state; ContinueCommandAsync looks up the
        /// connection object here by serial number.
        /// </summary>
        private IEnumerable<IDeviceConnection> FoundDevices { get; set; }
        /// <summary>
        /// Devices the known-devices service remembers. Replaced by a filtered copy whenever a
        /// device is removed.
        /// </summary>
        private IEnumerable<callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Device> KnownDevices { get; set; }

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get => groupedItems;
            set => SetProperty(ref groupedItems, value);
        }

        public GroupedItemViewModel DevicesInRangeGroup
        {
            get => devicesInRangeGroup;
            set => SetProperty(ref devicesInRangeGroup, value);
        }
        public GroupedItemViewModel KnownDevicesGroup
        {
            get => knownDevicesGroup;
            set => SetProperty(ref knownDevicesGroup, value);
        }
        #endregion

        /// <summary>
        /// Every dependency is required, so a null argument throws at construction rather than
        /// later inside a command.
        /// </summary>
        public ChangeDeviceConnectionPageViewModel(IBaseServices baseServices, IAppStateService appStateService,
                IKnownConnectedDevicesService knownConnectedDevicesClient,
                IReconnectService reconnectService, IOnboardingWizard onboardingWizard,
                IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
                IUserInteractionService userInteractionService, ILogger<ChangeDeviceConnectionPageViewModel> logger) : base(baseServices)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            BackCommand = this.CreateCommand(BackAsync);
            EditCommand = this.CreateCommand(Edit);
            ContinueCommand = this.CreateCommand<string>(ContinueCommandAsync);
            NotInRangeCommand = this.CreateCommand(NotInRangeCommandAsync);
            RemoveKnownDeviceCommand = this.CreateCommand<string>(RemoveKnownDeviceCommandAsync);

            // The groups are created empty here, so the page can bind to them before navigation
            // supplies any devices.
            GenerateGroupItems();

            // Raised explicitly so bindings read the initial edit state, and with it the
            // EditButtonSource image, right after construction.
            RaisePropertyChanged(nameof(IsEditing));
        }

        public ICommand BackCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand ContinueCommand { get; }
        public ICommand NotInRangeCommand { get; }
        public ICommand RemoveKnownDeviceCommand { get; }

        /// <summary>
        /// Builds the two empty groups and wraps them in the overview in a fixed order: in-range
        /// devices first, then coupled devices.
        /// </summary>
        private void GenerateGroupItems()
        {
            var title = Translations.DevicesInRange;
            DevicesInRangeGroup = new GroupedItemViewModel(new System.Collections.ObjectModel.ObservableCollection<ListItemViewModel>(), title);

            title = Translations.CoupledDevices;
            KnownDevicesGroup = new GroupedItemViewModel(new System.Collections.ObjectModel.ObservableCollection<ListItemViewModel>(), title);

            GroupedItems = new GroupedItemsOverviewViewModel(new System.Collections.ObjectModel.ObservableCollection<GroupedItemViewModel>
            {
                DevicesInRangeGroup,
                KnownDevicesGroup
            });
        }

        /// <summary>
        /// Both groups are cleared and refilled from AllDevices, so the rows always reflect the
        /// current IsEditing value and device list.
        /// </summary>
        private void UpdateListViews()
        {
            UpdateDevicesInRangeGroupList();
            UpdateKnownDevicesGroupList();
        }

        /// <summary>
        /// In-range rows are those with InRange true, which only ArrangeFoundDevicesList sets.
        /// </summary>
        private void UpdateDevicesInRangeGroupList()
        {
            DevicesInRangeGroup.ListItems.Clear();
            AllDevices
                .Where(d => d.InRange == true)
                .Select(d =>
                {
                    string buttonImage;
                    ICommand command;
                    string commandParameter;
                    bool isEnabled;
                    double opacity;

                    var header = d.Name;
                    // The header combines the name with the formatted serial. For example, a
                    // 16-character id becomes a name followed by ": " and a grouped serial such as
                    // 012345-67-89AB-CDEF.
                    header = header + ": " + FormatSerial(d.Id);

                    // In edit mode only Connectable devices, which are those already known, can be
                    // removed. Other in-range devices are shown disabled at half opacity, and
                    // outside edit mode every row continues to ContinueCommandAsync.
                    if (IsEditing && d.ConnectionChangeState == ConnectionChangeStateEnum.Connectable)
                    {
                        buttonImage = "cross_yellow";
                        command = RemoveKnownDeviceCommand;
                        isEnabled = true;
                        opacity = 1;
                    }
                    else if (IsEditing)
                    {
                        buttonImage = "arrow_right";
                        command = ContinueCommand;
                        isEnabled = false;
                        opacity = 0.5;
                    }
                    else
                    {
                        buttonImage = "arrow_right";
                        command = ContinueCommand;
                        isEnabled = true;
                        opacity = 1;
                    }

                    // The serial number is the parameter for both ContinueCommand and
                    // RemoveKnownDeviceCommand; both handlers look the device up by it.
                    commandParameter = d.Id;

                    return
                    new ListItemViewModel
                    {
                        Type = typeof(Controls.Cards.ExpandingClickCard),
                        Header = header,

                        Command = command,
                        CommandParameter = commandParameter,
                        NavigationImageKey = buttonImage,

                        ImageKey = new Converters.DeviceTypeToCombiImageConverter().Convert(d.DeviceType, typeof(ImageSource), null, System.Globalization.CultureInfo.CurrentCulture) as string,

                        BadgeImageKey = new Converters.ConnectionChangeStateToBadgeImageConverter().Convert(d.ConnectionChangeState, typeof(ImageSource), true, System.Globalization.CultureInfo.CurrentCulture) as string,
                        HasDeviceBadge = true,

                        Opacity = opacity,
                        IsEnabled = isEnabled,
                        IsImageFromAssets = true,
                        IsBadgeImageFromAssets = true,
                        IsNavigationImageFromAssets = true,

                        InnerMargin = new Thickness(8),
                        MaxLines = 3
                    };
                })
                .ForEach(DevicesInRangeGroup.ListItems.Add);
        }

        /// <summary>
        /// Known-device rows are those not in range: known devices that were not also found nearby.
        /// </summary>
        private void UpdateKnownDevicesGroupList()
        {
            KnownDevicesGroup.ListItems.Clear();
            AllDevices
                .Where(d => d.InRange == false)
                .Select(d =>
                {
                    string buttonImage;
                    ICommand command;
                    string commandParameter;

                    var header = d.Name;
                    header = header + ": " + FormatSerial(d.Id);
                    // In edit mode these rows remove the device by serial. Otherwise they only
                    // open the not-in-range dialog, which needs no parameter.
                    if (IsEditing)
                    {
                        buttonImage = "cross_yellow";
                        command = RemoveKnownDeviceCommand;
                        commandParameter = d.Id;
                    }
                    else
                    {
                        buttonImage = "arrow_right";
                        command = NotInRangeCommand;
                        commandParameter = null;
                    }

                    return
                    new ListItemViewModel
                    {
                        Type = typeof(Controls.Cards.ExpandingClickCard),
                        Header = header,

                        Command = command,
                        CommandParameter = commandParameter,
                        NavigationImageKey = buttonImage,

                        ImageKey = new Converters.DeviceTypeToCombiImageConverter().Convert(d.DeviceType, typeof(ImageSource), null, System.Globalization.CultureInfo.CurrentCulture) as string,

                        BadgeImageKey = new Converters.ConnectionChangeStateToBadgeImageConverter().Convert(d.ConnectionChangeState, typeof(ImageSource), false, System.Globalization.CultureInfo.CurrentCulture) as string,
                        HasDeviceBadge = true,
                        IsImageFromAssets = true,
                        IsBadgeImageFromAssets = true,
                        IsNavigationImageFromAssets = true,

                        InnerMargin = new Thickness(8),
                        MaxLines = 3
                    };
                })
                .ForEach(KnownDevicesGroup.ListItems.Add);
        }

        /// <summary>
        /// Clears the onboarding wizard state and the app state before navigating, so the welcome
        /// page starts fresh. The leading slash in the Prism URI makes the navigation absolute,
        /// replacing the stack.
        /// </summary>
        private async Task BackAsync()
        {
            onboardingWizard.StateService.Reset();
            await BaseServices.appStateService.ResetAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
        }

        /// <summary>
        /// The setter of IsEditing raises EditButtonSource, which triggers the row rebuild.
        /// </summary>
        private void Edit()
        {
            IsEditing = !IsEditing;
        }

        private async Task NotInRangeCommandAsync()
        {
            await userInteractionService.DisplayDialogAsync(Translations.Information, Translations.DeviceNotInRange, Translations.Ok).ConfigureAwait(true);
        }

        /// <summary>
        /// Handles a tap on an in-range device and branches on its connection-change state. It
        /// needs both the merged view model, which holds the state, and the discovered connection,
        /// which the next pages receive.
        /// </summary>
        private async Task ContinueCommandAsync(string serialNumber)
        {
            IsBusy = true;
            var deviceViewModel = AllDevices
                .SingleOrDefault(d => d.Id == serialNumber);

            var deviceConnection = FoundDevices
                .SingleOrDefault(d => d.SerialNumber == serialNumber);

            // Logs the failure and returns when the serial is missing from either list.
            if (deviceViewModel == null || deviceConnection == null)
            {
                logger.LogError("Device or DeviceConnection is null. Can't continue.");
                return;
            }

            // Cleared before any branch runs, so the flag is already false by the time the next
            // page is reached.
            appStateService.ReconnectRequired = false;

            try
            {
                switch (deviceViewModel.ConnectionChangeState)
                {
                    // A new device goes through the onboarding wizard's device step with only this
                    // connection, and the wizard returns the navigation target.
                    case ConnectionChangeStateEnum.New:
                        var navigationResult = onboardingWizard.Device.FinishSearchDevices(new List<IDeviceConnection> { deviceConnection }, false, false);
                        await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
                        break;
                    // A locked device is handed to the invitation scan page as the SelectedDevice
                    // parameter.
                    case ConnectionChangeStateEnum.Locked:
                        var setWlanNavigationParameters = new NavigationParameters()
                        {
                            { "SelectedDevice", deviceConnection }
                        };
                        await NavigationService.NavigateAsync("EnterInvitationScanPage", setWlanNavigationParameters).ConfigureAwait(true);
                        break;
                    // Known devices are reconnected directly through ConnectToDeviceAsync.
                    case ConnectionChangeStateEnum.Connectable:
                        await ConnectToDeviceAsync(deviceConnection).ConfigureAwait(true);
                        break;
                    default:
                        logger.LogError("Connection not established. Can't continue.");
                        break;
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "ConnectionChangeState is not defined. Can't continue.");
            }
            IsBusy = false;
        }

        /// <summary>
        /// Reconnects to a known device and picks the next page from the result. Devices that
        /// report they are not connectable go to a dedicated page with a Reconnect flag. After a
        /// successful reconnect, the current user's role decides between the dashboard and the
        /// function overview.
        /// </summary>
        private async Task ConnectToDeviceAsync(IDeviceConnection deviceConnection)
        {
            if (!deviceConnection.IsConnectable)
            {
                var navigationParameters = new NavigationParameters()
                {
                    { "DeviceConnection", deviceConnection },
                    { "Reconnect", true }
                };
                await NavigationService.NavigateAsync("DeviceNotConnectablePage",
                    navigationParameters)
                .ConfigureAwait(true);
                return;
            }

            try
            {
                if (await this.reconnectService.ReconnectAsync(deviceConnection).ConfigureAwait(true))
                {
                    // Setup-role users go to the dashboard as an absolute navigation; every other
                    // role gets the function overview marked active.
                    if ((await StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(true)).Item1.Role == UserRole.Setup)
                    {
                        await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                        return;
                    }

                    NavigationParameters navigationParameters = new NavigationParameters()
                    {
                        { "IsActive", true }
                    };

                    await NavigationService.NavigateAsync("FunctionOverviewPage", navigationParameters).ConfigureAwait(true);
                    return;
                }
                // A false result from ReconnectAsync sends the user back to the welcome page.
                await this.NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
            }
            catch (JsonRPCException jsonRcpEx) when (jsonRcpEx.Message.Contains("Jwt-Auth:"))
            {
                logger.LogError(jsonRcpEx, "LM access token is not valid any more.");
                await NavigationService.NavigateAsync("ProhibitedSystemPage").ConfigureAwait(true);
            }
            catch (JsonRPCException jsonRcpEx)
            {
                logger.LogError(jsonRcpEx, "LM data model could not loaded.");
                await BaseServices.UserInteractionService.DisplayDialogAsync(Translations.DataNotLoadedTitle, Translations.DataNotLoadedInfo, Translations.Ok).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "LM data model could not loaded.");
                await BaseServices.UserInteractionService.DisplayDialogAsync(Translations.DataNotLoadedTitle, Translations.DataNotLoadedInfo, Translations.Ok).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Removes only after the user confirms the dialog. ArrangeLists then re-merges the lists
        /// so the device disappears or moves to its found-only form.
        /// </summary>
        private async Task RemoveKnownDeviceCommandAsync(string serialNumber)
        {
            if (await userInteractionService.DisplayDialogAsync(Translations.RemoveCoupledDevice, Translations.RemoveCoupledDeviceText,
                Translations.RemoveDevice, Translations.Cancel).ConfigureAwait(true))
            {
                RemoveDeviceFromKnownDevices(serialNumber);
                ArrangeLists();
            }
        }

        /// <summary>
        /// Prism calls this as async void, so HandleOnNavigatedToAsync catches its own exceptions
        /// to keep them from escaping here.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Loads the found and known devices and builds the lists. The page is only usable when app
        /// state holds at least one found local-mode device and the known-device query returned a
        /// list; otherwise it navigates to the welcome page.
        /// </summary>
        public async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            // The busy indicator is requested with a 1000 delay argument and released in the
            // finally block on every path, including early returns and exceptions.
            ActivateBusyDelayed(1000);
            try
            {
                IEnumerable<IDeviceConnection> potentiallyFoundDevices = null;
                var knownDevices = knownConnectedDevicesClient.GetKnownConnectedDevices();

                // A null or empty found-device collection both leave potentiallyFoundDevices null,
                // so the check below treats them the same.
                if (BaseServices.appStateService.FoundLocalModeDevices != null && BaseServices.appStateService.FoundLocalModeDevices.Any())
                {
                    potentiallyFoundDevices = BaseServices.appStateService.FoundLocalModeDevices;
                }

                FoundDevices = potentiallyFoundDevices;
                KnownDevices = knownDevices;

                if (FoundDevices != null && FoundDevices.Any() && KnownDevices != null)
                {
                    ArrangeLists();
                    return;
                }
                else
                {
                    logger.LogDebug("Parsing parameter went wrong!");
                    await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
                    return;
                }
            }
            catch (Exception e)
            {
                logger.LogDebug(e, "Change device connection failed.");
            }
            finally
            {
                DeactivateBusyDelayed(0);
            }
        }

        /// <summary>
        /// Found devices are merged first, so a serial present in both lists keeps its found state
        /// and InRange true. The known pass adds only devices not seen nearby.
        /// </summary>
        private void ArrangeLists()
        {
            var allDevicesList = new List<ChangeDeviceViewModel>();

            ArrangeFoundDevicesList(allDevicesList);
            ArrangeKnownDevicesList(allDevicesList);
            AllDevices = allDevicesList;

            SortAllDevices();
            loadedDeviceList = true;
            UpdateListViews();
        }

        /// <summary>
        /// Adds one entry per distinct serial, so duplicate discoveries are skipped. The display
        /// name is the localized resource for the device's onboarding type, and the state comes
        /// from its advertised services.
        /// </summary>
        private void ArrangeFoundDevicesList(List<ChangeDeviceViewModel> allDevicesList)
        {
            foreach (var foundDevice in FoundDevices)
            {
                if (!allDevicesList.Exists(d => d.Id == foundDevice.SerialNumber))
                {
                    // Computing the state can remove the device from KnownDevices, so this must
                    // run before ArrangeKnownDevicesList reads that list.
                    var connectionChangeState = GetConnectionStateEnum(foundDevice);

                    allDevicesList.Add(new ChangeDeviceViewModel(foundDevice.SerialNumber,
                                                                    Translations.ResourceManager.GetString(foundDevice.OnboardingType.ToString(), System.Globalization.CultureInfo.CurrentUICulture),
                                                                    foundDevice.OnboardingType.ToDeviceType(),
                                                                    connectionChangeState,
                                                                    true));
                }
            }
        }

        /// <summary>
        /// Known devices not found nearby are added as Connectable but not in range. Devices
        /// already added from the found list keep their entry.
        /// </summary>
        private void ArrangeKnownDevicesList(List<ChangeDeviceViewModel> allDevicesList)
        {
            foreach (var knownDevice in KnownDevices)
            {
                if (!allDevicesList.Exists(d => d.Id == knownDevice.Id))
                {
                    allDevicesList.Add(new ChangeDeviceViewModel(knownDevice.Id,
                                                                    knownDevice.Name,
                                                                    knownDevice.DeviceType,
                                                                    ConnectionChangeStateEnum.Connectable,
                                                                    false));
                }
                else
                {
                    var existingDevice = allDevicesList.SingleOrDefault(d => d.Id == knownDevice.Id);
                    // The existing entry takes the stored name only when its current name is not
                    // empty.
                    if (existingDevice != null && !string.IsNullOrEmpty(existingDevice.Name))
                    {
                        existingDevice.Name = knownDevice.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Derives the state from the advertised service UUIDs. One UUID marks a device that is
        /// Connectable when its serial is known and Locked otherwise. Either of two other UUIDs
        /// marks a New device. No service list also means New, and any other list stays Undefined.
        /// </summary>
        private ConnectionChangeStateEnum GetConnectionStateEnum(IDeviceConnection foundDevice)
        {
            ConnectionChangeStateEnum connectionChangeState = ConnectionChangeStateEnum.Undefined;
            if (foundDevice.ServiceUuids != null)
            {
                if (foundDevice.ServiceUuids.Contains("3ed1bb00-c0c9-4674-91f9-c2f0afce273c"))
                {
                    // Known
                    if (KnownDevices.Any(d => d.Id == foundDevice.SerialNumber))
                    {
                        connectionChangeState = ConnectionChangeStateEnum.Connectable;
                    }
                    // Locked
                    else
                    {
                        connectionChangeState = ConnectionChangeStateEnum.Locked;
                    }
                }
                else if (foundDevice.ServiceUuids.Contains("3ed1b500-c0c9-4674-91f9-c2f0afce273c") ||
                         foundDevice.ServiceUuids.Contains("3ed1b400-c0c9-4674-91f9-c2f0afce273c"))
                {
                    // New
                    connectionChangeState = ConnectionChangeStateEnum.New;
                    // A device advertising as new is dropped from the known devices here, so it
                    // will not show up again as coupled or connectable.
                    if (KnownDevices.Any(d => d.Id == foundDevice.SerialNumber))
                    {
                        RemoveDeviceFromKnownDevices(foundDevice.SerialNumber);
                    }
                }
            }
            else
            {
                // New without service.
                connectionChangeState = ConnectionChangeStateEnum.New;
            }

            return connectionChangeState;
        }

        /// <summary>
        /// Orders by the numeric enum value of ConnectionChangeState, highest first, then by Id, so
        /// devices with the same state appear in serial order.
        /// </summary>
        private void SortAllDevices()
        {
            AllDevices = AllDevices
                .OrderByDescending(d => d.ConnectionChangeState)
                .ThenBy(d => d.Id);
        }

        /// <summary>
        /// Removes the serial from the in-memory known list, the known-devices service and the
        /// synchronizer's access tokens. It returns true only when a list entry was removed and
        /// both external removals reported success.
        /// </summary>
        private bool RemoveDeviceFromKnownDevices(string serialNumber)
        {
            var knownDevicesList = KnownDevices.ToList();
            var oldSize = KnownDevices.Count();

            var count = knownDevicesList.RemoveAll(d => d.Id == serialNumber);
            KnownDevices = knownDevicesList;

            int newSize = KnownDevices.Count();

            // Called on every removal, before and regardless of the specific device removal
            // result.
            knownConnectedDevicesClient.RemoveDefaultDevice();

            var result1 = knownConnectedDevicesClient.RemoveKnownConnectedDevice(serialNumber);

            // A failed token removal is only logged; the other removals have already taken effect.
            var result2 = this.StateSynchronizer.RemoveAccessToken(serialNumber);
            if (!result2)
            {
                logger.LogDebug("AccessToken was not removed, but should have.");
            }

            var result = count > 0 && oldSize != newSize && result1 && result2;
            return result;
        }

        /// <summary>
        /// Only 16-character serials are grouped; any other length is returned unchanged.
        /// </summary>
        private string FormatSerial(string serial)
        {
            if (serial.Length != 16)
            {
                return serial;
            }

            // Inserts from the right so earlier indexes are not shifted: 0123456789ABCDEF becomes
            // 0123456789AB-CDEF, then 01234567-89AB-CDEF, then 012345-67-89AB-CDEF.
            return serial.Insert(12, "-").Insert(8, "-").Insert(6, "-");
        }
    }
}
