/*
 * View model for the device overview tab. It loads the current user, the system limits and the
 * device overview list through the service clients, then shows the devices in one of two ways: as
 * a grouped list of click cards followed by two disconnect buttons in local mode, or otherwise as
 * a filterable collection narrowed by checked device categories and name text. First activation
 * checks the backup key and builds the category list. After that, each tab activation or
 * navigation goes through HandleOnNavigatedToAsync, which subscribes to category changes and calls
 * CheckPermissionAsync, which in turn calls LoadDevicesAsync. The allDevices snapshot, the
 * IsBackupNeeded flag that picks each card's edit command, and the default segment set before the
 * categories exist are shared across these paths. IoT status events rebuild the collection on the
 * main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Device.DeviceCommunication.Exceptions;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.UserInteraction.UserDialog;
using callerio.biOnyx.Mobile.FormsServices.DeviceReset;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.GlobalCommands;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.Views.AppIntro;
using callerio.biOnyx.Mobile.Views.Dashboard.Components;
using callerio.biOnyx.Mobile.Views.Device.Details;
using callerio.biOnyx.Mobile.Views.Device.Search;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Helper;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview
{
    public class DeviceOverviewPageViewModel : TabViewModel
    {
        /// <summary>
        /// Height of one local-mode click card row; LoadLocalModeDeviceListAsync multiplies it by
        /// the device count, so three devices give a RowHeigth of 243.
        /// </summary>
        private const int ClickCardEntryHeight = 81;

        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAppStateService appStateService;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly ILogger<DeviceOverviewPageViewModel> logger;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;
        private readonly IDeviceResetService deviceResetService;
        private readonly IDeviceUpdateService deviceUpdateService;
        private readonly IIotDeviceStatusService iotDeviceStatusService;
        private readonly IBackupNeededDialogService backupNeededDialogService;

        private UserDTO currentUser;
        private bool isAddDeviceAllowed;
        private bool displayDeviceFilters;
        private bool isEditingDeviceAllowed;
        private SystemLimitsDto systemLimits;
        /// <summary>
        /// Array snapshot of the last loaded overview DTOs. LoadDevicesAsync replaces it, while the
        /// IoT status handler writes OnlineStatus into these same objects and rebuilds the view
        /// models from them.
        /// </summary>
        private IReadOnlyList<DeviceOverviewDTO> allDevices;
        private IList<DeviceCategoryViewModel> deviceCategories;
        private FilterableCollectionComponentViewModel<DeviceOverviewViewModel> filteredDevicesViewModel;
        private GroupedItemsOverviewViewModel localModeGroupedItems;
        private GroupedItemViewModel devicesGroup;
        private IEnumerable<DeviceOverviewViewModel> localModeDevicesViewModel;
        /// <summary>
        /// Holds a DeviceOverviewSegmentControl value as an int; SelectedIndex casts to and from
        /// the enum.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Segment to preselect when the category list is built. It is set by the
        /// "SelectedDeviceFilter" navigation parameter or by SelectSegment before the tab is
        /// initialized, and otherwise keeps the enum's default value.
        /// </summary>
        private DeviceOverviewSegmentControl defaultSelectedSegmentedControl;

        /// <summary>
        /// These properties read the provider on every access, so each call uses whichever client
        /// the provider exposes at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        public int SelectedIndex
        {
            // Changing the segment re-runs the filter on the current collection; before any
            // collection exists the value is only stored.
            get => selectedIndex; set
            {
                SetProperty(ref selectedIndex, value);
                if (FilteredDevicesViewModel == null)
                {
                    return;
                }

                FilteredDevicesViewModel.FilterCommand.Execute(null);
            }
        }

        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);
                // Keeps the tab header's user in step with this page.
                TabHeaderViewModel.CurrentUser = CurrentUser;
            }
        }

        public FilterableCollectionComponentViewModel<DeviceOverviewViewModel> FilteredDevicesViewModel
        {
            get => filteredDevicesViewModel;
            set
            {
                // Several properties below are derived from the collection, so replacing it must
                // raise change notifications for all of them.
                SetProperty(ref filteredDevicesViewModel, value);

                RaisePropertyChanged(nameof(NoControllers));
                RaisePropertyChanged(nameof(NoDevices));
                RaisePropertyChanged(nameof(DeviceLimitReached));
                RaisePropertyChanged(nameof(AddDeviceCommand));
            }
        }

        public IList<DeviceCategoryViewModel> DeviceCategories
        {
            get => deviceCategories;
            set
            {
                SetProperty(ref deviceCategories, value);
            }
        }

        /// <summary>
        /// True only when a collection exists, is non-empty, adding is allowed, and no entry is a
        /// placeholder or a controller. For example, two fingerprint devices with add permission
        /// give true; adding one controller makes it false. While the busy placeholders are shown
        /// it stays false because they are marked IsDummy.
        /// </summary>
        public bool NoControllers => FilteredDevicesViewModel?.Collection != null && this.IsAddDeviceAllowed && FilteredDevicesViewModel.Collection.Count > 0
                                     && !FilteredDevicesViewModel.Collection.Any(device => device.IsDummy || DeviceTypeHelper.IsController(device.DeviceOverview.DeviceType));

        /// <summary>
        /// A null collection makes the lifted comparison null == 0, which is false, so only a
        /// loaded but empty collection counts as having no devices.
        /// </summary>
        public bool NoDevices => FilteredDevicesViewModel?.Collection?.Count == 0;

        /// <summary>
        /// Shown only outside comfort mode while a device connection exists that is not in
        /// chargeable plus mode.
        /// </summary>
        public bool IsUpgradeToPlusModeVisible => !TabHeaderViewModel.IsComfortMode && this.appStateService.CurrentDeviceConnection != null && !this.appStateService.CurrentDeviceConnection.IsChargeablePlusMode;

        /// <summary>
        /// Compares the number of fingerprint devices with MaxFingerprintDeviceCount. With 2
        /// fingerprint devices and a maximum of 2 the result is true. Without limits the maximum
        /// becomes 0, so any loaded collection counts as full; with no collection the lifted
        /// comparison yields false.
        /// </summary>
        public bool DeviceLimitReached => FilteredDevicesViewModel?.Collection?.Count(d => DeviceTypeHelper.IsFingerprint(d.DeviceOverview.DeviceType))
                                          >= (this.SystemLimits?.MaxFingerprintDeviceCount ?? 0);

        public SystemLimitsDto SystemLimits
        {
            get => systemLimits;
            set
            {
                SetProperty(ref systemLimits, value);
                // The limit check depends on these limits, so bound views must re-read it.
                RaisePropertyChanged(nameof(DeviceLimitReached));
            }
        }

        public GroupedItemsOverviewViewModel LocalModeGroupedItems
        {
            get => localModeGroupedItems;
            set
            {
                SetProperty(ref localModeGroupedItems, value);
            }
        }

        public GroupedItemViewModel LocalModeDevicesGroup
        {
            get => devicesGroup;
            set
            {
                SetProperty(ref devicesGroup, value);
            }
        }

        public IEnumerable<DeviceOverviewViewModel> LocalModeDevicesViewModel
        {
            get => localModeDevicesViewModel;
            set
            {
                SetProperty(ref localModeDevicesViewModel, value);
                // Assigning the list rebuilds the grouped list items, which relies on
                // LocalModeDevicesGroup already existing; the constructor creates it.
                UpdateLocalModeDeviceList();
            }
        }

        /// <summary>
        /// Set by LoadLocalModeDeviceListAsync as the device count times ClickCardEntryHeight.
        /// </summary>
        public int RowHeigth { get; set; }

        public bool IsAddDeviceAllowed
        {
            get => isAddDeviceAllowed;
            set
            {
                SetProperty(ref isAddDeviceAllowed, value);
                // NoControllers includes this permission, so it must be re-evaluated.
                RaisePropertyChanged(nameof(NoControllers));
            }
        }

        public bool DisplayDeviceFilters
        {
            get => displayDeviceFilters;
            set => SetProperty(ref displayDeviceFilters, value);
        }

        /// <summary>
        /// Set once during first activation and read by CreateEditDeviceCommand when each card is
        /// built, so only commands created after a change see the new value.
        /// </summary>
        public bool IsBackupNeeded { get; set; }

        public ICommand AddActorCommand { get; }

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// The getter creates a new command on every read, which is why the
        /// FilteredDevicesViewModel setter raises a change for it.
        /// </summary>
        public ICommand AddDeviceCommand => this.CreateCommand(this.AddDeviceAsync);

        public ICommand ShowDeviceFiltersCommand { get; }

        public ICommand HideDeviceFiltersCommand { get; }

        public ICommand UpgradeComfortmodeCommand { get; }

        public ICommand PairDifferentDeviceCommand { get; }

        public ICommand DisconnectLocalModeDeviceCommand { get; }

        /// <summary>
        /// Every dependency kept in a field is null-checked and stored; baseServices,
        /// tabHeaderViewModel and runtimePlatform go to the base class.
        /// </summary>
        public DeviceOverviewPageViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            IOnboardingWizard onboardingWizard,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            TabHeaderComponentViewModel tabHeaderViewModel,
            IBaseServices baseServices,
            ILogger<DeviceOverviewPageViewModel> logger,
            IBackupKeyHandlingService backupKeyHandlingService,
            IDeviceResetService deviceResetService,
            IDeviceUpdateService deviceUpdateService,
            IIotDeviceStatusService iotDeviceStatusService,
            IRuntimePlatform runtimePlatform,
            IBackupNeededDialogService backupNeededDialogService,
            IGlobalCommands globalCommands)
            : base(baseServices, tabHeaderViewModel, runtimePlatform)
        {
            this.backupKeyHandlingService =
                backupKeyHandlingService ?? throw new ArgumentNullException(nameof(backupKeyHandlingService));

            this.deviceClientProvider =
                deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userClientProvider =
                userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.systemClientProvider =
                systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));

            this.onboardingWizard =
                onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.userInteractionService =
                userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appStateService =
                appStateService ?? throw new ArgumentNullException(nameof(appStateService));

            this.deviceResetService =
                deviceResetService ?? throw new ArgumentNullException(nameof(deviceResetService));

            this.deviceUpdateService =
                deviceUpdateService ?? throw new ArgumentNullException(nameof(deviceUpdateService));

            this.iotDeviceStatusService =
                iotDeviceStatusService ?? throw new ArgumentNullException(nameof(iotDeviceStatusService));

            this.logger =
                logger ?? throw new ArgumentNullException(nameof(logger));

            this.backupNeededDialogService =
                backupNeededDialogService ?? throw new ArgumentNullException(nameof(backupNeededDialogService));

            this.AddActorCommand = this.CreateCommand(this.AddActorAsync);

            // Refresh passes true, so the user, the overview list and the per-device details are
            // fetched again with caches invalidated.
            this.RefreshCommand = this.CreateCommand(async () =>
            {
                await this.CheckPermissionAsync(true).ConfigureAwait(true);
            });

            this.ShowDeviceFiltersCommand = this.CreateCommand(this.ShowDeviceFilterChips);
            this.HideDeviceFiltersCommand = this.CreateCommand(this.HideDeviceFilterChips);

            // Publishes segment selection through the shared global commands so code outside this
            // page can choose the segment this tab shows.
            globalCommands.DeviceOverviewSelectDeviceTypeSegmentCommand = this.CreateCommand<DeviceOverviewSegmentControl>(this.SelectSegment);

            this.DisconnectLocalModeDeviceCommand = this.CreateCommand<bool>(this.OnDisconnectLocalModeDeviceAsync);
            this.UpgradeComfortmodeCommand = this.CreateCommand(this.UpgradeToComfortModeAsync);
            // The group exists from construction on, so UpdateLocalModeDeviceList always has a
            // list to clear and fill.
            this.GenerateGroupItems();
        }

        /// <summary>
        /// Builds a single group, titled with the connected-devices text, that holds the device
        /// cards and the two buttons appended after them.
        /// </summary>
        private void GenerateGroupItems()
        {
            string devicesGroupName = Translations.ConnectedDevices;
            this.LocalModeDevicesGroup = new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>(), devicesGroupName);
            this.LocalModeGroupedItems = new GroupedItemsOverviewViewModel(new ObservableCollection<GroupedItemViewModel>()
            {
                    this.LocalModeDevicesGroup
            });
        }

        /// <summary>
        /// Creates one category entry for each DeviceCategoryEnum value except None and MotionBles,
        /// checked according to the default segment, then loads the current user. A
        /// ForbiddenException leads to the logged-out page; any other error is logged and shown as
        /// a connection error.
        /// </summary>
        private async Task SetupDeviceCategoriesAndSetCurrentUserAsync()
        {
            this.DeviceCategories = Enum.GetValues(typeof(DeviceCategoryEnum))
                                        .OfType<DeviceCategoryEnum>()
                                        .Except(new[] { DeviceCategoryEnum.None, DeviceCategoryEnum.MotionBles })
                                        .Select(deviceCategory => this.GetDeviceCategoryForSegmentedControl(deviceCategory, this.defaultSelectedSegmentedControl)).ToList();
            // The setter only re-runs the filter if a collection already exists, so on first
            // activation this just records the index.
            this.SelectedIndex = (int)this.defaultSelectedSegmentedControl;

            try
            {
                var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
                this.CurrentUser = currentUser;
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync(nameof(UserLoggedOutPage)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "DeviceOverviewPage catch an exception");
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The parameter is a segment value despite its name. Fingerprint and Controller get their
        /// own header and are checked only for their matching segment; any other category gets the
        /// "All" header and is checked only when the segment is All. For example, the Fingerprint
        /// segment checks just the Fingerprint entry.
        /// </summary>
        private DeviceCategoryViewModel GetDeviceCategoryForSegmentedControl(DeviceCategoryEnum deviceCategory, DeviceOverviewSegmentControl selectedIndex)
        {
            string headerText = Translations.All;
            bool isChecked = selectedIndex == DeviceOverviewSegmentControl.All;

            switch (deviceCategory)
            {
                case DeviceCategoryEnum.Fingerprint:
                    headerText = Translations.FingerprintDeviceCategory;
                    isChecked = selectedIndex == DeviceOverviewSegmentControl.Fingerprint;
                    break;
                case DeviceCategoryEnum.Controller:
                    // The controller header is looked up in the resources by the enum member's
                    // name in the current culture.
                    headerText = Translations.ResourceManager.GetString(deviceCategory.ToString(), CultureInfo.CurrentCulture);
                    isChecked = selectedIndex == DeviceOverviewSegmentControl.Controller;
                    break;
            }

            return new DeviceCategoryViewModel(headerText, deviceCategory) { IsChecked = isChecked };
        }

        /// <summary>
        /// The backup key check runs before the categories and user are set up, so IsBackupNeeded
        /// is known before any card commands are built.
        /// </summary>
        public override async Task InitializeOnFirstActivationAsync()
        {
            await base.InitializeOnFirstActivationAsync().ConfigureAwait(true);
            var isBackupkeyPresent = await this.backupKeyHandlingService.IsValidBackupKeyOnDeviceAsync().ConfigureAwait(true);
            this.IsBackupNeeded = !isBackupkeyPresent;
            await this.SetupDeviceCategoriesAndSetCurrentUserAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Tab activation reloads without forcing a refresh, so cached data may be reused.
        /// </summary>
        public override async void TabActivated()
        {
            base.TabActivated();
            await this.HandleOnNavigatedToAsync(false).ConfigureAwait(true);
        }

        /// <summary>
        /// Removes the handlers that HandleOnNavigatedToAsync adds each time it runs, so
        /// re-activating the tab does not add a second handler to each category.
        /// </summary>
        public override void TabLeaving()
        {
            base.TabLeaving();

            foreach (var deviceCategory in this.DeviceCategories ?? Enumerable.Empty<DeviceCategoryViewModel>())
            {
                deviceCategory.PropertyChanged -= this.DeviceCategory_PropertyChanged;
            }
        }

        /// <summary>
        /// Reads two optional parameters: "ForceReload" decides whether caches are bypassed, and
        /// "SelectedDeviceFilter" is only stored as the default segment, which is read when the
        /// category list is built.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var forceReload = false;
            if (parameters != null && parameters.TryGetValue("ForceReload", out bool parameterForceReload))
            {
                forceReload = parameterForceReload;
            }

            if (parameters != null && parameters.TryGetValue("SelectedDeviceFilter", out DeviceOverviewSegmentControl deviceFilter))
            {
                this.defaultSelectedSegmentedControl = deviceFilter;
            }

            await this.HandleOnNavigatedToAsync(forceReload).ConfigureAwait(true);
        }

        /// <summary>
        /// Returns without doing anything until first activation has built the categories. After
        /// that it subscribes to category changes, loads everything, and finally checks header
        /// integrity.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(bool refresh = false)
        {
            logger.LogDebug("enter DeviceOverviewPage");

            if (this.DeviceCategories == null)
            {
                return;
            }

            foreach (var deviceCategory in this.DeviceCategories)
            {
                deviceCategory.PropertyChanged += this.DeviceCategory_PropertyChanged;
            }

            // Loading must finish before the integrity check, which runs afterwards on the tab
            // header.
            await this.CheckPermissionAsync(refresh).ConfigureAwait(true);

            await TabHeaderViewModel.CheckIntegrityAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// The sequence is user, limits, devices, then permissions, all with the same refresh flag.
        /// On any failure the busy state is still cleared. A ForbiddenException leads to the
        /// logged-out page; other errors are shown as connection errors.
        /// </summary>
        private async Task CheckPermissionAsync(bool refresh = false)
        {
            try
            {
                // Adding is disabled while loading, so it is never offered based on permissions
                // from an earlier user or system.
                this.IsAddDeviceAllowed = false;

                this.CurrentUser = await UserClient.GetCurrentUserAsync(refresh).ConfigureAwait(true);
                this.SystemLimits = await SystemClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);

                await this.LoadDevicesAsync(refresh).ConfigureAwait(true);

                // Create permission in system management for the current system allows adding
                // devices, and Modify permission allows editing. The editing flag is written to
                // the field directly and is only read when a card is tapped.
                this.IsAddDeviceAllowed =
                    PermissionHelper.CheckPermissionForUser(this.CurrentUser.SystemRoles, this.appStateService.CurrentSystemId, PermissionGroupEnum.SystemManagement, PermissionTypeEnum.Create);

                this.isEditingDeviceAllowed =
                    PermissionHelper.CheckPermissionForUser(this.CurrentUser.SystemRoles, this.appStateService.CurrentSystemId, PermissionGroupEnum.SystemManagement, PermissionTypeEnum.Modify);

                // Starts the header's synchronization status update without waiting for it, so
                // loading completes independently of that call.
                this.TabHeaderViewModel.UpdateDeviceSynchronizationStatusAsync().SafeFireAndForget();

                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync(nameof(UserLoggedOutPage)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();

                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Asks the onboarding wizard where controller search starts and navigates there.
        /// </summary>
        private async Task AddActorAsync()
        {
            var result = this.onboardingWizard.Device.GoToSearchControllers();
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        /// <summary>
        /// Checks run in a fixed order, and each can stop the flow: first the fingerprint limit
        /// dialog, then the update service's check for updating or required updates, then a
        /// required firmware check with the arguments 3, 0, 0. Only when all pass does it navigate
        /// to the wizard's choose-device step.
        /// </summary>
        private async Task AddDeviceAsync()
        {
            if (this.DeviceLimitReached)
            {
                await this.userInteractionService.DisplayDialogAsync(Translations.DeviceLimitReached, Translations.DeviceLimitReachedDetail, Translations.Ok).ConfigureAwait(true);
                return;
            }

            if (await this.deviceUpdateService.HandleDeviceUpdatingOrRequiredAsync().ConfigureAwait(true))
            {
                return;
            }

            // The firmware check is skipped when the system has no devices yet.
            if (this.allDevices.Any()
                && await this.deviceUpdateService.HandleRequiredFirmwareVersionAsync(3, 0, 0).ConfigureAwait(true))
            {
                return;
            }

            var result = await this.onboardingWizard.Device.GoToChooseDeviceAsync().ConfigureAwait(true);
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        /// <summary>
        /// When refreshing, the overview cache is cleared before fetching, and the refresh flag is
        /// also passed to the fetch. The result is copied into an array so later passes and status
        /// events iterate one fixed snapshot.
        /// </summary>
        private async Task LoadDevicesAsync(bool refresh)
        {
            if (refresh)
            {
                DeviceClient.InvalidateOverviewCache();
            }

            var devices = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(refresh).ConfigureAwait(true);
            this.allDevices = devices.ToArray();

            if (this.IsLocalMode)
            {
                await LoadLocalModeDeviceListAsync().ConfigureAwait(true);
            }
            else
            {
                await LoadComfortModeDeviceListAsync(refresh).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Builds local-mode view models one device at a time, orders them, and assigns them, which
        /// also fills the grouped list.
        /// </summary>
        private async Task LoadLocalModeDeviceListAsync()
        {
            var allDeviceViewModels = new List<DeviceOverviewViewModel>();
            foreach (var device in allDevices)
            {
                // Local mode does not use the IoT status service and writes Online into every DTO,
                // which are the same objects held in allDevices.
                device.OnlineStatus = DeviceOnlineStatus.Online;
                // The Torredex check runs one sequential call per device. A failed call counts as
                // false (see IsTorredexAsync).
                var isTorredex = await this.IsTorredexAsync(device.Id).ConfigureAwait(true);
                allDeviceViewModels.Add(new DeviceOverviewViewModel(device, CreateEditDeviceCommand(device), false, isTorredex));
            }

            // This assignment runs UpdateLocalModeDeviceList through the property setter.
            this.LocalModeDevicesViewModel = this.OrderDevices(allDeviceViewModels);
            // Row height is recomputed from the ordered count, for example 5 devices give 405.
            this.RowHeigth = this.LocalModeDevicesViewModel.Count() * ClickCardEntryHeight;
        }

        /// <summary>
        /// Clears and rebuilds the group, so the two buttons always end up after the device cards.
        /// Both buttons use the same disconnect command: false returns to the welcome page, true
        /// searches for another device.
        /// </summary>
        private void UpdateLocalModeDeviceList()
        {
            this.LocalModeDevicesGroup.ListItems.Clear();

            // Each card reads CurrentDeviceConnection, so a connection must be set when this list
            // is built. A card gets the BLE chip when it matches the connected side. With a
            // connected controller and no inverse combi onboarding, controller cards get it; with
            // inverse combi onboarding, fingerprint cards get it, whether the connected device is
            // a controller or a fingerprint. HasIconChip is the exact negation, so every card
            // shows exactly one of the two. For example, a connected fingerprint without inverse
            // combi onboarding gives icon chips on all cards. The image key comes from the
            // converter with the Torredex flag as its parameter.
            this.LocalModeDevicesViewModel.Select(d => new ListItemViewModel
            {
                Type = typeof(ClickCard),
                Header = d.DeviceOverview.Name,
                Command = d.EditDeviceCommand,
                ImageKey = new DeviceTypeToImageConverter().Convert(d.DeviceOverview.DeviceType, typeof(ImageSource), d.IsTorredex, CultureInfo.CurrentCulture) as string,
                IsImageFromAssets = true,
                ChipImageKey = "BusConnected",
                IsChipImageFromAssets = false,
                MaxLines = 1,
                HasBleConnectedChip = DeviceTypeHelper.IsController(this.appStateService.CurrentDeviceConnection.DeviceType) && !this.appStateService.CurrentDeviceConnection.IsInverseCombiOnboarding && d.IsController ||
                                      DeviceTypeHelper.IsController(this.appStateService.CurrentDeviceConnection.DeviceType) && this.appStateService.CurrentDeviceConnection.IsInverseCombiOnboarding && d.IsFingerPrint ||
                                      DeviceTypeHelper.IsFingerprint(this.appStateService.CurrentDeviceConnection.DeviceType) && this.appStateService.CurrentDeviceConnection.IsInverseCombiOnboarding && d.IsFingerPrint,
                HasIconChip = !(DeviceTypeHelper.IsController(this.appStateService.CurrentDeviceConnection.DeviceType) && !this.appStateService.CurrentDeviceConnection.IsInverseCombiOnboarding && d.IsController ||
                                DeviceTypeHelper.IsController(this.appStateService.CurrentDeviceConnection.DeviceType) && this.appStateService.CurrentDeviceConnection.IsInverseCombiOnboarding && d.IsFingerPrint ||
                                DeviceTypeHelper.IsFingerprint(this.appStateService.CurrentDeviceConnection.DeviceType) && this.appStateService.CurrentDeviceConnection.IsInverseCombiOnboarding && d.IsFingerPrint)
            }).ForEach(this.LocalModeDevicesGroup.ListItems.Add);

            this.LocalModeDevicesGroup.ListItems.Add(new ListItemViewModel()
            {
                Type = typeof(Button),
                Command = this.DisconnectLocalModeDeviceCommand,
                CommandParameter = false,
                Header = Translations.DisconnectBleConnection,
                StyleKey = "DeleteButtonStyle"
            });
            this.LocalModeDevicesGroup.ListItems.Add(new ListItemViewModel()
            {
                Type = typeof(Button),
                Command = this.DisconnectLocalModeDeviceCommand,
                CommandParameter = true,
                Header = Translations.ConnectToOtherDevice,
                StyleKey = "SecondaryButtonStyle"
            });
        }

        /// <summary>
        /// Nothing changes unless the user confirms. Any exception is shown as a logout error.
        /// </summary>
        private async Task OnDisconnectLocalModeDeviceAsync(bool reconnectToDifferentDevice = false)
        {
            if (!await this.userInteractionService.DisplayDialogAsync(Translations.DisconnectBleConnection, Translations.DisconnectConnectionMessage, Translations.Disconnect, Translations.Cancel).ConfigureAwait(true))
            {
                return;
            }

            try
            {
                // Automatic connection to the default device is turned off before disconnecting.
                // The connection, system id and location are then cleared before navigating.
                this.appStateService.ConnctToDefaultDevice = false;
                await this.appStateService.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
                this.appStateService.CurrentDeviceConnection = null;
                this.appStateService.ClearSystemIdAndLocation();

                if (reconnectToDifferentDevice)
                {
                    NavigationParameters navigationParameters = new NavigationParameters() { { "ReconnectToDifferentDevice", true } };

                    await NavigationService.NavigateAsync(nameof(SearchDeviceForReconnectPage), navigationParameters).ConfigureAwait(true);
                }
                else
                {
                    // The leading slash makes this an absolute Prism navigation, which replaces
                    // the navigation stack with the welcome page.
                    await NavigationService.NavigateAsync($"/{nameof(BionyxWelcomePage)}").ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// In comfort mode the status comes from the IoT status service, and the view models feed a
        /// new filterable collection.
        /// </summary>
        private async Task LoadComfortModeDeviceListAsync(bool refresh)
        {
            if (refresh)
            {
                // A refresh also clears the cached details of every listed device.
                var deviceIds = this.allDevices.Select(device => device.Id);
                DeviceClient.InvalidateDetailsCacheForDevices(deviceIds);
            }

            var allDeviceViewModels = new List<DeviceOverviewViewModel>();
            foreach (var device in allDevices)
            {
                var iotDeviceOnlineStatus = this.iotDeviceStatusService.GetDeviceOnlineStatus(device.Id);
                // A default status from the IoT service leaves the DTO's own status in place; only
                // a known status overwrites it.
                if (iotDeviceOnlineStatus != default)
                {
                    device.OnlineStatus = iotDeviceOnlineStatus;
                }

                var isTorredex = await this.IsTorredexAsync(device.Id).ConfigureAwait(true);
                allDeviceViewModels.Add(new DeviceOverviewViewModel(device, CreateEditDeviceCommand(device), this.IsUserAllowedToModifyAlexaIntegration(), isTorredex));
            }

            // Replacing the collection raises the derived property notifications. The filter
            // command is executed only when at least one category is checked.
            this.FilteredDevicesViewModel = new FilterableCollectionComponentViewModel<DeviceOverviewViewModel>(this.OrderDevices(allDeviceViewModels), FilterDevice);
            if (this.DeviceCategories?.Any(deviceCategory => deviceCategory.IsChecked) == true)
            {
                this.FilteredDevicesViewModel.FilterCommand.Execute(null);
            }
        }

        /// <summary>
        /// Any exception from the lookup is logged and counts as false, so one failed call does not
        /// stop the list from loading.
        /// </summary>
        private async Task<bool> IsTorredexAsync(string deviceId)
        {
            try
            {
                return await DeviceClient.IsTorredexAsync(deviceId).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                this.logger.LogError(exception, "Cannot get device production information form the cloud.");
                return false;
            }
        }

        /// <summary>
        /// The command is chosen when the card is built. While a backup is needed, tapping opens
        /// the backup dialog for that device instead of the permission and navigation path.
        /// </summary>
        private ICommand CreateEditDeviceCommand(DeviceOverviewDTO device)
        {
            if (this.IsBackupNeeded)
            {
                return this.CreateCommand(async () =>
                {
                    await this.backupNeededDialogService.DisplayAsync(device.Id, true).ConfigureAwait(true);
                });
            }
            else
            {
                return this.CreateCommand(async () =>
                {
                    await this.CheckPermissionAndNavigateAsync(device).ConfigureAwait(true);
                });
            }
        }

        /// <summary>
        /// A device that needs a reset is handled before the edit permission check, so it is
        /// processed even for users who may not edit. Next comes the permission check, then devices
        /// with incomplete configuration go to the onboarding wizard, and the rest open the detail
        /// page.
        /// </summary>
        private async Task CheckPermissionAndNavigateAsync(DeviceOverviewDTO device)
        {
            // Setting IsBusy to true swaps the list for placeholders through OnPropertyChanged.
            // Reset errors are only logged.
            if (device.SystemStatus == DeviceSystemStatus.DeviceReset_Required)
            {
                this.IsBusy = true;
                try
                {
                    var deviceResetResult = await this.deviceResetService.HandleDeviceResetRequiredAsync().ConfigureAwait(true);

                    // When the reset reports a missing backup key with a device id, the backup
                    // dialog is shown for the tapped device.
                    if (deviceResetResult.Result == DeviceResetResultEnum.BackupKeyMissing
                        && deviceResetResult.DeviceId != null)
                    {
                        await backupNeededDialogService.DisplayAsync(device.Id, true).ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to reset required devices!");
                }

                // After the reset attempt, a full refresh replaces the placeholders with the
                // current device list.
                this.IsBusy = false;
                await this.CheckPermissionAsync(true).ConfigureAwait(true);
                return;
            }
            else if (!this.isEditingDeviceAllowed)
            {
                // Users without Modify permission get a dialog and no navigation.
                await this.userInteractionService.DisplayDialogAsync(Translations.ProhibitedTitle, Translations.ProhibitedEditDeviceMessage, Translations.Cancel).ConfigureAwait(true);
                return;
            }

            // Any configuration state other than Completed resumes onboarding for this device.
            if (device.DeviceConfigurationState != DeviceConfigurationStateEnum.Completed)
            {
                var goToWizardResult = await this.onboardingWizard.StartOnboardingWithDeviceAsync(device).ConfigureAwait(true);

                await NavigationService.NavigateAsync(goToWizardResult).ConfigureAwait(true);
                return;
            }

            // Passes the device id, the current segment so it can be restored on return, and this
            // device's synchronization state, which is null when the header has none for it.
            var parameters = new NavigationParameters { { "SelectedDeviceId", device.Id }, { "SelectedDeviceFilter", (DeviceOverviewSegmentControl)this.SelectedIndex}, { "DeviceSynchronizationState", this.TabHeaderViewModel.SystemSynchronizationState?.DeviceSynchronizationStates?.FirstOrDefault(d => d.DeviceId == device.Id) } };
            await this.NavigationService.NavigateAsync(nameof(DeviceDetailPage), parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Sorts by area name and then device name. Fingerprint combination devices come first,
        /// each directly followed by its connected devices in the order of ConnectedDevicesIds.
        /// Non-combination devices follow in sorted order. For example, a fingerprint combination F
        /// linked to controller C, plus a plain device P, gives F, C, P.
        /// </summary>
        private IEnumerable<DeviceOverviewViewModel> OrderDevices(IEnumerable<DeviceOverviewViewModel> allDevices)
        {
            var devicesOrderedByArea = allDevices.OrderBy(x => x.DeviceOverview.AreaName).ThenBy(x => x.DeviceOverview.Name).ToList();

            var orderedDevices = new List<DeviceOverviewViewModel>();

            // Combination devices that are not fingerprints are skipped here and only appear where
            // a fingerprint combination device lists their id.
            foreach (var combinationViewModel in devicesOrderedByArea.Where(x => x.DeviceOverview.IsCombinationDevice))
            {
                if (!DeviceTypeHelper.IsFingerprint(combinationViewModel.DeviceOverview.DeviceType))
                {
                    continue;
                }

                orderedDevices.Add(combinationViewModel);
                foreach (var connectedDeviceId in combinationViewModel.DeviceOverview.ConnectedDevicesIds)
                {
                    orderedDevices.Add(devicesOrderedByArea.Find(x => connectedDeviceId.Equals(x.DeviceOverview.Id, StringComparison.Ordinal)));
                }
            }

            foreach (var device in devicesOrderedByArea.Where(x => !x.DeviceOverview.IsCombinationDevice))
            {
                orderedDevices.Add(device);
            }

            return orderedDevices;
        }

        /// <summary>
        /// With no category checked, only the name filter applies. Otherwise a device passes when
        /// any checked category contains its type, or when that category is MotionBles. For
        /// example, with only Fingerprint checked, a controller fails whatever its name is.
        /// </summary>
        private bool FilterDevice(DeviceOverviewViewModel deviceOverview, string filterText)
        {
            bool deviceTypeFilterResult = true;

            if (this.DeviceCategories != null && this.DeviceCategories.Any(deviceCategory => deviceCategory.IsChecked))
            {
                deviceTypeFilterResult = this.DeviceCategories
                                                .Where(deviceCategory => deviceCategory.IsChecked)
                                                .Select(deviceCategory => deviceCategory.DeviceCategory)
                                                .Any(deviceCategory => deviceCategory.ContainsDeviceType(deviceOverview.DeviceOverview.DeviceType) || deviceCategory == DeviceCategoryEnum.MotionBles);
            }

            // The name must also contain the filter text, compared in a culture-aware way.
            return deviceTypeFilterResult && deviceOverview.DeviceOverview.Name.ContainsSubstringCultureAware(filterText);
        }

        /// <summary>
        /// Builds four placeholder entries that share one DTO and have no command. Their filter
        /// accepts everything, so they stay visible while busy.
        /// </summary>
        private void CreateBusyDummyDevices()
        {
            DeviceOverviewDTO dummy = new DeviceOverviewDTO
            {
                Id = string.Empty,
                Name = "<dummy>",
                DeviceType = DeviceTypeEnum.Unknown,
                AreaId = 0,
                AreaName = string.Empty,
                LocationId = 0,
                LocationName = string.Empty,
            };

            List<DeviceOverviewViewModel> deviceViewModels = new List<DeviceOverviewViewModel>(4);
            for (int i = 0; i < 4; i++)
            {
                deviceViewModels.Add(new DeviceOverviewViewModel(dummy, null, false, false) { IsDummy = true });
            }

            // Assigning through the property raises the derived properties too; the placeholders
            // are flagged IsDummy, so NoControllers stays false.
            this.FilteredDevicesViewModel = new FilterableCollectionComponentViewModel<DeviceOverviewViewModel>(this.OrderDevices(deviceViewModels), (vm, s) => true);
        }

        /// <summary>
        /// Whenever IsBusy turns true, the placeholders replace the current list until a later load
        /// assigns real items.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args?.PropertyName == nameof(this.IsBusy) && this.IsBusy)
            {
                CreateBusyDummyDevices();
            }
        }

        /// <summary>
        /// Reacts to any property change on a category.
        /// </summary>
        private void DeviceCategory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Hidden filters become visible when a category gets checked. In every other case the
            // handler tries to hide them, which only succeeds once nothing is checked; for
            // example, unchecking the last category hides the chips.
            if (!this.DisplayDeviceFilters)
            {
                if (sender is DeviceCategoryViewModel deviceCategory && deviceCategory.IsChecked)
                {
                    this.DisplayDeviceFilters = true;
                    return;
                }
            }
            this.HideDeviceFilterChips();
        }

        /// <summary>
        /// Filters stay visible while at least one category is checked.
        /// </summary>
        private void HideDeviceFilterChips()
        {
            if (this.DeviceCategories?.Any(deviceCategory => deviceCategory.IsChecked) == true)
            {
                return;
            }

            this.DisplayDeviceFilters = false;
        }

        private void ShowDeviceFilterChips()
        {
            this.DisplayDeviceFilters = true;
        }

        /// <summary>
        /// Once the tab is initialized the segment is applied at once, which re-runs the filter.
        /// Before that it is stored for the category build.
        /// </summary>
        private void SelectSegment(DeviceOverviewSegmentControl parameter)
        {
            if (this.TabInitialized)
            {
                this.SelectedIndex = (int)parameter;
                return;
            }
            this.defaultSelectedSegmentedControl = parameter;
        }

        /// <summary>
        /// Work is moved to the main thread because it updates bound properties.
        /// </summary>
        public override void IotDeviceStatusService_DeviceStatusUpdate(object sender, DeviceStatusUpdatedEventArgs e)
        {
            base.IotDeviceStatusService_DeviceStatusUpdate(sender, e);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (this.allDevices == null)
                {
                    return;
                }

                var deviceStatusChanged = false;

                foreach (var device in this.allDevices)
                {
                    // Only the device whose id matches the update is compared, and its DTO is
                    // changed only when the status actually differs.
                    DeviceStatusUpdatedDto update = e.DeviceStatusUpdate.DeviceId == device.Id ? e.DeviceStatusUpdate : null;
                    if (update != null && update.OnlineStatus != device.OnlineStatus)
                    {
                        deviceStatusChanged = true;
                        device.OnlineStatus = update.OnlineStatus;
                    }
                }

                if (deviceStatusChanged)
                {
                    // Rebuilds the whole filterable collection from allDevices. No lookup is made
                    // here, so every rebuilt view model carries a Torredex flag of false. The
                    // filter is re-applied when a category is checked, and then the changed
                    // device's details cache is cleared.
                    this.FilteredDevicesViewModel = new FilterableCollectionComponentViewModel<DeviceOverviewViewModel>(this.OrderDevices(this.allDevices.Select(deviceOverview =>
                        new DeviceOverviewViewModel(deviceOverview, CreateEditDeviceCommand(deviceOverview), this.IsUserAllowedToModifyAlexaIntegration(), false))), FilterDevice);
                    if (this.DeviceCategories?.Any(deviceCategory => deviceCategory.IsChecked) == true)
                    {
                        this.FilteredDevicesViewModel.FilterCommand.Execute(null);
                    }

                    this.DeviceClient.InvalidateDetailsCacheForDevices(new[] { e.DeviceStatusUpdate.DeviceId });
                }
            });
        }

        /// <summary>
        /// True only when the Alexa skill is enabled for the user and the first role entry for the
        /// current system is Administrator.
        /// </summary>
        private bool IsUserAllowedToModifyAlexaIntegration()
        {
            var currentUsersRoleInCurrentSystem = this.CurrentUser?.SystemRoles?.FirstOrDefault(x => x.SystemId == this.appStateService.CurrentSystemId)?.UserRole;
            return CurrentUser.IsAlexaSkillEnabled && currentUsersRoleInCurrentSystem != null && currentUsersRoleInCurrentSystem == UserRole.Administrator;
        }

        /// <summary>
        /// Marks a migration of the current system in the app state before opening the upgrade
        /// page, which can then read those values.
        /// </summary>
        private async Task UpgradeToComfortModeAsync()
        {
            this.appStateService.Migrate = true;
            this.appStateService.MigrateSystemId = this.appStateService.CurrentSystemId;
            await NavigationService.NavigateAsync(nameof(UpgradeToComfortModePage)).ConfigureAwait(true);
        }
    }
}
