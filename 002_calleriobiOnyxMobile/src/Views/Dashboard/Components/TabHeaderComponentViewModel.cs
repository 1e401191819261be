/*
 * Drives the dashboard tab header. It tracks whether the user has notifications, whether every
 * device of the current system is offline and the system's device synchronization state, and turns
 * the last two into an account information banner and a status bar colour. The constructor
 * subscribes to Prism events, device status and synchronization updates and app resume.
 * TabActivatedAsync must run when a tab becomes active: it stores that tab's navigation service,
 * refreshes online and synchronization state and starts periodic status polling, which
 * TabLeavingAsync stops. Tab view models register here so that colour and device status changes
 * reach each of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Core.AppLifecycle;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Permissions;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.FormsServices.Support;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview;
using callerio.biOnyx.Mobile.Views.Device.Details;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Extensions;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Dashboard.Components
{
    /// <summary>
    /// Implements ICommandExecutionContext so that the CreateCommand calls in the constructor can
    /// build the header's commands against this instance.
    /// </summary>
    public class TabHeaderComponentViewModel : BindableBase, ICommandExecutionContext
    {
        private const string Tag = nameof(TabHeaderComponentViewModel);

        /// <summary>
        /// The service clients are read from these providers on every access through UserClient and
        /// DeviceClient, not cached in this class.
        /// </summary>
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IAppStateService appStateService;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IUserInteractionService userInteractionService;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly ISupportActionService supportActionService;
        private readonly IDeviceSynchronizationService deviceSynchronizationService;
        private readonly IIotDeviceStatusService iotDeviceStatusService;
        private readonly ILogger<TabHeaderComponentViewModel> logger;
        private readonly IDeviceUpdateService deviceUpdateService;
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        private readonly IEventAggregator eventAggregator;
        private readonly IAppLifecycleEvents appLifecycleEvents;

        /// <summary>
        /// Registered tab view models. Loops over them iterate a ToList snapshot, so a tab that
        /// registers or unregisters inside a callback does not break the enumeration of this list.
        /// </summary>
        private readonly IList<TabViewModel> tabPageViewModels = new List<TabViewModel>();

        /// <summary>
        /// Backing field of CurrentUser, which is assigned from outside and supplies the user id
        /// for notifications and the roles for CurrentUserRole.
        /// </summary>
        private UserDTO currentUser;
        private bool allDevicesOffline;
        private string _accountInformationTabBannerText;
        private ImageSource _accountInformationTabBannerImageSource;
        private bool _accountInformationIsTabBannerVisible;
        /// <summary>
        /// Last known synchronization state, written either by
        /// UpdateDeviceSynchronizationStatusAsync or by the service's update event; both go through
        /// the property so the banner is recomputed.
        /// </summary>
        private SystemSynchronizationStateDTO systemSynchronizationState;
        /// <summary>
        /// Not readonly: TabActivatedAsync replaces it with the active tab's navigation service,
        /// and all header navigation uses whichever instance was stored last.
        /// </summary>
        private INavigationServiceExt navigationService;

        /// <summary>
        /// Every dependency except appLifecycleEvents is null-checked before use; the subscriptions
        /// below start as soon as the instance exists, before any tab is activated.
        /// </summary>
        public TabHeaderComponentViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider,
                                           IAppStateService appStateService,
                                           IRuntimePlatform runtimePlatform,
                                           IEventAggregator eventAggregator,
                                           IUserInteractionService userInteractionService,
                                           ISystemKeyHandlingService systemKeyHandlingService,
                                           ISupportActionService supportActionService,
                                           IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                                           IDeviceSynchronizationService deviceSynchronizationService,
                                           IIotDeviceStatusService iotDeviceStatusService,
                                           INavigationServiceExt navigationService,
                                           IDeviceUpdateService deviceUpdateService,
                                           IIntegrityEvaluationService integrityEvaluationService,
                                           ILogger<TabHeaderComponentViewModel> logger,
                                           IAppLifecycleEvents appLifecycleEvents)
        {
            this.eventAggregator = eventAggregator ?? throw new System.ArgumentNullException(nameof(eventAggregator));
            this.userClientProvider = userClientProvider ?? throw new System.ArgumentNullException(nameof(userClientProvider));
            this.appStateService = appStateService ?? throw new System.ArgumentNullException(nameof(appStateService));
            this.runtimePlatform = runtimePlatform ?? throw new System.ArgumentNullException(nameof(runtimePlatform));
            this.userInteractionService = userInteractionService ?? throw new System.ArgumentNullException(nameof(userInteractionService));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new System.ArgumentNullException(nameof(systemKeyHandlingService));
            this.supportActionService = supportActionService ?? throw new System.ArgumentNullException(nameof(supportActionService));
            this.deviceClientProvider = deviceClientProvider ?? throw new System.ArgumentNullException(nameof(deviceClientProvider));
            this.deviceSynchronizationService = deviceSynchronizationService ?? throw new System.ArgumentNullException(nameof(deviceSynchronizationService));
            this.iotDeviceStatusService = iotDeviceStatusService ?? throw new System.ArgumentNullException(nameof(iotDeviceStatusService));
            this.navigationService = navigationService ?? throw new System.ArgumentNullException(nameof(navigationService));
            this.deviceUpdateService = deviceUpdateService ?? throw new System.ArgumentNullException(nameof(deviceUpdateService));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new System.ArgumentNullException(nameof(integrityEvaluationService));
            this.logger = logger ?? throw new System.ArgumentException(null, nameof(logger));
            this.appLifecycleEvents = appLifecycleEvents;

            // Commands are created once here and exposed through get-only properties, so bindings
            // never see them change.
            GoToSettingsPageCommand = this.CreateCommand(GoToSettingsPageAsync);
            GoToNotificationCenterPageCommand = this.CreateCommand(GoToNotificationCenterPageAsync);
            AccountInformationBannerTappedCommand = this.CreateCommand(OnDeviceNotSynchronizedBannerTappedAsync);

            // Both Prism handlers run on the UI thread; a notification refresh event forces
            // refresh=true so the client is asked for fresh data.
            eventAggregator.GetEvent<NotificationRefreshEvent>().Subscribe(async () => await RefreshNotificationsAsync(true).ConfigureAwait(true), ThreadOption.UIThread);
            eventAggregator.GetEvent<IntegrityIssueEvent>().Subscribe(async () => await CheckIntegrityAsync().ConfigureAwait(true), ThreadOption.UIThread);

            // These service events hold delegates to this instance and are not removed anywhere in
            // this class.
            iotDeviceStatusService.OnDeviceStatusUpdate += IotDeviceStatusService_DeviceStatusUpdate;
            deviceSynchronizationService.OnSystemSynchronizationStateUpdated += DeviceSynchronizationService_OnSystemSynchronizationStateUpdated;

            // Paired with the removal in the finalizer below.
            appLifecycleEvents.Resume += OnAppResumeAsync;
        }

        /// <summary>
        /// Removes only the Resume handler added in the constructor; the device status and
        /// synchronization handlers stay attached.
        /// </summary>
        ~TabHeaderComponentViewModel()
        {
            appLifecycleEvents.Resume -= OnAppResumeAsync;
        }

        /// <summary>
        /// On resume, and only in Normal onboarding mode, the IoT service refreshes its online data
        /// first because UpdateAllDevicesOnlineStatusAsync reads per-device status from that
        /// service to recompute AllDevicesOffline.
        /// </summary>
        private async void OnAppResumeAsync(object sender, System.EventArgs e)
        {
            if (appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.Normal)
            {
                await iotDeviceStatusService.UpdateOnlineStatusAsync().ConfigureAwait(true);
                await UpdateAllDevicesOnlineStatusAsync().ConfigureAwait(true);
            }
        }

        #region public methods

        /// <summary>
        /// A null system id yields false without calling the key service.
        /// </summary>
        public async Task<bool> HasSystemKeyAsync(System.Guid? systemId)
            => systemId != null && await systemKeyHandlingService.HasSystemKeyAsync(systemId!.Value).ConfigureAwait(true);

        /// <summary>
        /// Without a user id the notification flag is cleared. Otherwise both flags are taken from
        /// the fetched list, and a null list or a failed fetch leaves them at their previous
        /// values. Change notifications are raised at the end in every case, because the two
        /// properties have plain private setters.
        /// </summary>
        public async Task RefreshNotificationsAsync(bool refresh = false)
        {
            if (CurrentUser?.UserObjectId == null || !CurrentUser.UserObjectId.HasValue)
            {
                IsNotificationAvailable = false;
            }
            else
            {
                try
                {
                    var notifications = await UserClient.GetNotificationsForUserAsync(CurrentUser.UserObjectId.Value, false, refresh).ConfigureAwait(true);
                    if (notifications != null)
                    {
                        // A support action is required whenever the support service finds a
                        // support notification, that is when HasSupportNotification returns
                        // non-null.
                        IsSuportActionRequired = supportActionService.HasSupportNotification(notifications) != null;
                        // Any() is true for a non-empty list, so an empty list turns the
                        // notification indicator off.
                        IsNotificationAvailable = notifications.Any();
                    }
                }
                catch (System.Exception ex)
                {
                    logger.LogError(ex, "Cannot fetch user's notifications.");
                }
            }
            RaisePropertyChanged(nameof(IsNotificationAvailable));
            RaisePropertyChanged(nameof(IsSuportActionRequired));
        }

        /// <summary>
        /// When the overall integrity state is false, NextPageUrl is set before navigating so that
        /// the warning page has the dashboard as its follow-up target; when it is true nothing
        /// happens.
        /// </summary>
        public async Task CheckIntegrityAsync()
        {
            if (!integrityEvaluationService.GetCurrentOverAllState())
            {
                integrityEvaluationService.NextPageUrl = "/DashboardMainPage";
                await navigationService.NavigateAsync(integrityEvaluationService.GetIntegrityWarningPagePath()).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Publishes the auto update event only in Comfort onboarding mode; in any other mode the
        /// call does nothing.
        /// </summary>
        public void AutoUpdateDevicesRules()
        {
            if (appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.Comfort)
            {
                eventAggregator.GetEvent<AutoUpdateDeviceRulesEvent>().Publish();
            }
        }

        /// <summary>
        /// Comfort mode opens LmSettingsPage; every other mode opens SettingsPage.
        /// </summary>
        async Task GoToSettingsPageAsync()
        {
            if (appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.Comfort)
            {
                await navigationService.NavigateAsync("LmSettingsPage").ConfigureAwait(true);
            }
            else
            {
                await navigationService.NavigateAsync("SettingsPage").ConfigureAwait(true);
            }
        }

        async Task GoToNotificationCenterPageAsync()
        {
            await navigationService.NavigateAsync("NotificationCenterPage").ConfigureAwait(true);
        }

        /// <summary>
        /// Runs as the SetProperty callback of AllDevicesOffline and SystemSynchronizationState, so
        /// only when one of them really changes. Branches are checked in order: IsComfortMode false
        /// (the onboarding mode is Comfort), then all devices offline, then synchronization error,
        /// else no banner. For example, in Normal mode with every device offline and a
        /// synchronization error, the offline banner wins. The first branch shows the banner but
        /// leaves its text and image as they were.
        /// </summary>
        void OnAccountInformationRelevantPropertiesChanged()
        {
            if (!IsComfortMode)
            {
                AccountInformationIsTabBannerVisible = true;
                AccountInformationTextColor = (Color)ResourceLocalizer.GetResourceByName("PrimaryColor");
                Color colorToSet = (Color)ResourceLocalizer.GetResourceByName("StatusBarLmColor");
                AccountInformationBackgroundColor = colorToSet; //Note: BackgroundColor must be set before StatusBarColor due binding.
                // Each registered tab receives the same colour as the banner background, so the
                // tab status bars and the header stay in step.
                tabPageViewModels.ToList().ForEach(t => t.SetStatusBarColor(colorToSet));
            }
            else if (AllDevicesOffline)
            {
                AccountInformationIsTabBannerVisible = true;
                // The string converts implicitly to an image source, which Xamarin.Forms treats as
                // a file image name.
                AccountInformationTabBannerImageSource = "icons_warning_ic_waring_white";
                AccountInformationTabBannerText = Translations.AllDevicesOffline;
                AccountInformationTextColor = (Color)ResourceLocalizer.GetResourceByName("PrimaryColor");
                Color colorToSet = (Color)ResourceLocalizer.GetResourceByName("StatusBarErrorColor");
                AccountInformationBackgroundColor = colorToSet; //Note: BackgroundColor must be set before StatusBarColor due binding.
                tabPageViewModels.ToList().ForEach(t => t.SetStatusBarColor(colorToSet));
            }
            else if (CurrentUiSynchronizationState == UiSynchronizationState.Error)
            {
                AccountInformationIsTabBannerVisible = true;
                AccountInformationTabBannerImageSource = "icons_warning_ic_waring_white";
                AccountInformationTabBannerText = Translations.DevicesNotSynchronized;
                AccountInformationTextColor = (Color)ResourceLocalizer.GetResourceByName("PrimaryColor");
                Color colorToSet = (Color)ResourceLocalizer.GetResourceByName("StatusBarErrorColor");
                AccountInformationBackgroundColor = colorToSet; //Note: BackgroundColor must be set before StatusBarColor due binding.
                tabPageViewModels.ToList().ForEach(t => t.SetStatusBarColor(colorToSet));
            }
            else
            {
                // Hides the banner and clears its text and image so that no stale warning content
                // remains bound.
                AccountInformationIsTabBannerVisible = false;
                AccountInformationTabBannerImageSource = null;
                AccountInformationTabBannerText = null;
                AccountInformationTextColor = (Color)ResourceLocalizer.GetResourceByName("PrimaryDarkColor");
                Color colorToSet = (Color)ResourceLocalizer.GetResourceByName("StatusBarDefaultColor");
                AccountInformationBackgroundColor = colorToSet; //Note: BackgroundColor must be set before StatusBarColor due binding.
                tabPageViewModels.ToList().ForEach(t => t.SetStatusBarColor(colorToSet));
            }
        }

        /// <summary>
        /// Taps on a hidden banner are ignored. With every device offline the device overview tab
        /// is selected; otherwise the synchronization problem is handled, which also covers a
        /// banner shown in Comfort mode.
        /// </summary>
        async Task OnDeviceNotSynchronizedBannerTappedAsync()
        {
            if (!AccountInformationIsTabBannerVisible)
            {
                return;
            }

            if (AllDevicesOffline)
            {
                await navigationService.SelectTabAsync(nameof(DeviceOverviewPage)).ConfigureAwait(true);
            }
            else
            {
                await ExecuteDevicesNotSynchronizedActionAsync(navigationService).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The parameter has the same name as the field, so this method uses the instance it is
        /// passed; the banner tap passes the field.
        /// </summary>
        async Task ExecuteDevicesNotSynchronizedActionAsync(INavigationServiceExt navigationService)
        {
            try
            {
                // Users without the Device permission get an error dialog and no navigation
                // happens.
                if (!await IsUserAllowedToAccessTabAsync(TabPage.Device).ConfigureAwait(true))
                {
                    await userInteractionService.DisplayErrorAsync(Translations.ProhibitedTitle, Translations.ProhibitedSyncDeviceMessage).ConfigureAwait(true);
                    return;
                }

                // Both Error and SessionExpired states count as devices needing attention.
                var deviceSynchronizationStatesWithError = SystemSynchronizationState.DeviceSynchronizationStates
                                                                                     .Where(d =>
                                                                                     {
                                                                                         var uiSynchronizationState = d.ToUiSynchronizationState();
                                                                                         return uiSynchronizationState == UiSynchronizationState.Error ||
                                                                                                uiSynchronizationState == UiSynchronizationState.SessionExpired;
                                                                                     });

                // Exactly one affected device opens its detail page with its id and state; zero or
                // several select the overview tab. For example, two devices in error lead to the
                // overview.
                if (deviceSynchronizationStatesWithError.Count() == 1)
                {
                    var deviceSynchronizationState = deviceSynchronizationStatesWithError.FirstOrDefault();
                    var navigationParameter = new NavigationParameters
                    {
                        { "SelectedDeviceId", deviceSynchronizationState.DeviceId },
                        { "DeviceSynchronizationState", deviceSynchronizationState }
                    };

                    await navigationService.NavigateAsync(nameof(DeviceDetailPage), navigationParameter).ConfigureAwait(true);
                }
                else
                {
                    await navigationService.SelectTabAsync(nameof(DeviceOverviewPage)).ConfigureAwait(true);
                }
            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, $"{nameof(TabHeaderComponentViewModel)}.{nameof(ExecuteDevicesNotSynchronizedActionAsync)}");
            }
        }

        /// <summary>
        /// The owner of the current system, whose OwnSystemId equals CurrentSystemId, may open
        /// every tab. Otherwise each tab maps to one permission group, with AccessPoint and Device
        /// both needing Device, and any other tab is allowed.
        /// </summary>
        async Task<bool> IsUserAllowedToAccessTabAsync(TabPage tab)
        {
            var currentUser = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
            if (currentUser.OwnSystemId == appStateService.CurrentSystemId)
            {
                return true;
            }

            var userPermissions = PermissionHelper.GetTabPermissionsForUser(currentUser, appStateService.CurrentSystemId);

            return tab switch
            {
                TabPage.Function => userPermissions.Contains(PermissionGroupEnum.Systemfunction),
                TabPage.AccessPoint => userPermissions.Contains(PermissionGroupEnum.Device),
                TabPage.Device => userPermissions.Contains(PermissionGroupEnum.Device),
                TabPage.User => userPermissions.Contains(PermissionGroupEnum.User),
                TabPage.Group => userPermissions.Contains(PermissionGroupEnum.Grouping),
                _ => true
            };
        }

        /// <summary>
        /// Stores the active tab's navigation service first so that later banner and header
        /// commands navigate within that tab.
        /// </summary>
        public async Task TabActivatedAsync(INavigationServiceExt navigationService)
        {
            this.navigationService = navigationService;
            try
            {
                // The online status is computed before polling starts, so the banner reflects the
                // current state right away instead of waiting for the first periodic update.
                await UpdateAllDevicesOnlineStatusAsync().ConfigureAwait(true);

                // Must be balanced by TabLeavingAsync, which removes one periodic update request.
                iotDeviceStatusService.AddPeriodicUpdateRequest();

                await UpdateDeviceSynchronizationStatusAsync().ConfigureAwait(true);
            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, $"{nameof(TabHeaderComponentViewModel)}.{nameof(TabActivatedAsync)} for {nameof(TabHeaderComponentViewModel)} failed");
            }
        }

        /// <summary>
        /// Finishes synchronously and returns a completed task.
        /// </summary>
        public Task TabLeavingAsync()
        {
            iotDeviceStatusService.RemovePeriodicUpdateRequest();

            return Task.CompletedTask;
        }

        /// <summary>
        /// An empty device list counts as not all offline. Live status from the IoT service
        /// overrides the DTO value unless it is Unknown. For example, with live Offline, Unknown
        /// (DTO Offline) and Offline the result is true, and any device that is Online makes it
        /// false. A failure is logged and leaves the previous value.
        /// </summary>
        async Task UpdateAllDevicesOnlineStatusAsync()
        {
            try
            {
                var deviceOverviewDTOs = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
                if (!deviceOverviewDTOs.Any())
                {
                    AllDevicesOffline = false;
                    return;
                }

                foreach (var deviceOverviewDTO in deviceOverviewDTOs)
                {
                    var deviceOnlineStatus = iotDeviceStatusService.GetDeviceOnlineStatus(deviceOverviewDTO.Id);
                    if (deviceOnlineStatus != DeviceOnlineStatus.Unknown)
                    {
                        deviceOverviewDTO.OnlineStatus = deviceOnlineStatus;
                    }
                }

                AllDevicesOffline = deviceOverviewDTOs.All(d => d.OnlineStatus == DeviceOnlineStatus.Offline);
            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, $"{nameof(TabHeaderComponentViewModel)}.{nameof(UpdateAllDevicesOnlineStatusAsync)}: Failed to update online status for all devices in system.");
            }
        }

        /// <summary>
        /// Runs as an async void event handler. Each registered tab is notified first, then the
        /// offline flag is recomputed from a fresh device list.
        /// </summary>
        private async void IotDeviceStatusService_DeviceStatusUpdate(object sender, DeviceStatusUpdatedEventArgs e)
        {
            tabPageViewModels.ToList().ForEach(t => t.IotDeviceStatusService_DeviceStatusUpdate(sender, e));

            await UpdateAllDevicesOnlineStatusAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// The list does not reject duplicates, and unregistering removes only one matching entry.
        /// </summary>
        public void RegisterTabPageViewModel(TabViewModel tabViewModel) => tabPageViewModels.Add(tabViewModel);

        public void UnregisterTabPageViewModel(TabViewModel tabViewModel) => tabPageViewModels.Remove(tabViewModel);

        /// <summary>
        /// Assigning through the property triggers the banner update. The update check is started
        /// without awaiting, and only after the state was fetched successfully; a failed fetch is
        /// logged as a warning and leaves the previous state.
        /// </summary>
        public async Task UpdateDeviceSynchronizationStatusAsync()
        {
            try
            {
                var systemSynchronizationState = await deviceSynchronizationService.GetSystemSynchronizationStateAsync().ConfigureAwait(true);
                SystemSynchronizationState = systemSynchronizationState;

                deviceUpdateService.HasRecentUpdateJustFinishedAsync().SafeFireAndForget();
            }
            catch (System.Exception ex)
            {
                logger.LogWarning(ex, "Cannot get system synchronization state!");
            }
        }

        /// <summary>
        /// Routes pushed state through the property so that the banner logic runs exactly as it
        /// does after a manual fetch.
        /// </summary>
        private void DeviceSynchronizationService_OnSystemSynchronizationStateUpdated(object sender, SystemSynchronizationStateUpdatedEventArgs e)
            => SystemSynchronizationState = e.SystemSynchronizationState;
        #endregion

        #region public properties
        /// <summary>
        /// Resolved from the provider on every access.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// The dependent role and picture notifications are raised even when SetProperty finds the
        /// same value.
        /// </summary>
        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);
                RaisePropertyChanged(nameof(CurrentUserRole));
                RaisePropertyChanged(nameof(ProfilePictureEndpoint));
            }
        }

        /// <summary>
        /// Role for the current system. It falls back to User when there is no user, no roles or no
        /// role with a matching SystemId.
        /// </summary>
        public UserRole CurrentUserRole
            => CurrentUser?.SystemRoles?.FirstOrDefault(systemRole => systemRole.SystemId == appStateService.CurrentSystemId)?.UserRole ?? UserRole.User;

        public LocationDTO Location => appStateService.CurrentLocation;

        /// <summary>
        /// Passes the user id, or null without a user, to the client, which builds the picture
        /// address.
        /// </summary>
        public string ProfilePictureEndpoint => UserClient.ConstructProfilePictureEndpoint(CurrentUser?.UserId);

        /// <summary>
        /// Has no change notification of its own; RefreshNotificationsAsync raises it explicitly.
        /// </summary>
        public bool IsNotificationAvailable { get; private set; }

        public bool IsSuportActionRequired { get; private set; }

        /// <summary>
        /// Compares the platform idiom string with the text of TargetIdiom.Phone, so location
        /// details show on every idiom except phones.
        /// </summary>
        public bool ShowLocationInformation => runtimePlatform.Idiom != TargetIdiom.Phone.ToString();

        public ICommand GoToSettingsPageCommand { get; }

        public ICommand GoToNotificationCenterPageCommand { get; }

        /// <summary>
        /// A changed value reruns the banner and status bar logic.
        /// </summary>
        public bool AllDevicesOffline
        {
            get => allDevicesOffline;
            set => SetProperty(ref allDevicesOffline, value, OnAccountInformationRelevantPropertiesChanged);
        }

        /// <summary>
        /// True whenever the onboarding mode is anything other than Comfort; the banner logic's
        /// first branch therefore applies in Comfort mode.
        /// </summary>
        public bool IsComfortMode => appStateService.OnboardingMode != SetOnboardingMode.OnboardingMode.Comfort;

        /// <summary>
        /// A changed value reruns the banner and status bar logic.
        /// </summary>
        public SystemSynchronizationStateDTO SystemSynchronizationState
        {
            get => systemSynchronizationState;
            set => SetProperty(ref systemSynchronizationState, value, OnAccountInformationRelevantPropertiesChanged);
        }

        /// <summary>
        /// Derived on every read and never raised as changed; it is consulted only inside the
        /// banner logic.
        /// </summary>
        UiSynchronizationState CurrentUiSynchronizationState => SystemSynchronizationState.ToUiSynchronizationState();

        private Color _accountInformationBackgroundColor;
        /// <summary>
        /// Set before the tab status bar colours; see the note in the banner logic.
        /// </summary>
        public Color AccountInformationBackgroundColor
        {
            get => _accountInformationBackgroundColor;
            set => SetProperty(ref _accountInformationBackgroundColor, value);
        }

        private Color _accountInformationTextColor;
        public Color AccountInformationTextColor
        {
            get => _accountInformationTextColor;
            set => SetProperty(ref _accountInformationTextColor, value);
        }

        public string AccountInformationTabBannerText
        {
            get => _accountInformationTabBannerText;
            set => SetProperty(ref _accountInformationTabBannerText, value);
        }

        public ImageSource AccountInformationTabBannerImageSource
        {
            get => _accountInformationTabBannerImageSource;
            set => SetProperty(ref _accountInformationTabBannerImageSource, value);
        }

        /// <summary>
        /// Also guards banner taps: OnDeviceNotSynchronizedBannerTappedAsync returns early while
        /// this is false.
        /// </summary>
        public bool AccountInformationIsTabBannerVisible
        {
            get => _accountInformationIsTabBannerVisible;
            set => SetProperty(ref _accountInformationIsTabBannerVisible, value);
        }

        /// <summary>
        /// Bound to banner taps and handled by OnDeviceNotSynchronizedBannerTappedAsync.
        /// </summary>
        public ICommand AccountInformationBannerTappedCommand { get; }
        #endregion
    }
}
