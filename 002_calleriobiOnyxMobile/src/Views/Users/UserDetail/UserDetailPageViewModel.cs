/*
 * Loads one selected user's details for a detail page and turns them into flags, commands and
 * grouped list cards. Data comes from the user, access-property, system and system-key services.
 * InitializeAsync loads it and then builds the cards. OnNavigatedTo reloads when asked, stores a
 * back route and, in local mode, fills the smartphone card from cached state. The commands lead to
 * editing, fingerprints, smartphone, logs and notification pages, or remove the user after a
 * confirmation. Many computed properties read UserDetail, CurrentUser, SystemLimits and
 * HasSystemKey, so their setters raise change notifications for those dependents.
 */
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using Prism.Navigation;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.System;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.UserDetail
{
    public partial class UserDetailPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IAppStateService stateService;
        private readonly IAuthenticationService authenticationService;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;
        private readonly ILogger<UserDetailPageViewModel> logger;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider;
        private readonly IServiceClientProvider<callerio.biOnyx.Mobile.Core.LocalMode.IStateSynchronizer> stateSynchronizerProvider;
        private readonly IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider;
        /// <summary>
        /// Signed-in user, fetched before the viewed user's details so that the self-comparisons in
        /// the checks below have a value.
        /// </summary>
        private UserDTO currentUser;
        /// <summary>
        /// Raw details DTO whose AccessProperties list is replaced by the separately fetched
        /// overview. This object is what the edit pages receive.
        /// </summary>
        private callerio.biOnyx.Shared.Models.DTO.User.UserDetailsDTO userDetails;
        /// <summary>
        /// Wrapper built from userDetails. Most bound properties read through it.
        /// </summary>
        private UserDetailViewModel userDetail;
        private bool isEnabled;
        private bool isEnableStateChangeInProgress;
        private bool isModificationAllowed;
        private SystemLimitsDto systemLimits;
        private string backNavigationPath;
        private GroupedItemsOverviewViewModel groupedItems;
        private ListItemViewModel buttonItem;
        private ListItemViewModel fingerItem;
        private ListItemViewModel fingerItemLm;
        private ListItemViewModel smartphoneItemLm;
        /// <summary>
        /// False until RetrieveUserDetailsFromNavigationParametersAsync sets it. While false,
        /// SystemLimitMaxNotReached and therefore CanAddNewFingerprint stay false.
        /// </summary>
        private bool HasSystemKey = false;
        /// <summary>
        /// These accessors read ServiceClient from the provider on every use rather than keeping a
        /// client.
        /// </summary>
        private IEnrollAccessPropertyWizard EnrollAccessPropertyWizard => enrollAccessPropertyWizardProvider.ServiceClient;
        private IDeviceRulesServiceClient DeviceRulesClient => deviceRulesServiceProvider.ServiceClient;
        private callerio.biOnyx.Mobile.Core.LocalMode.IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;
        private IAccessPropertyServiceClient AccessPropertyClient => accessPropertyClientProvider.ServiceClient;
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        /// <summary>
        /// Looked up by resource name at each read and cast to Color, so the resource must exist
        /// and hold a Color.
        /// </summary>
        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");

        public UserDetailViewModel UserDetail
        {
            get => userDetail;
            set
            {
                // After storing the new wrapper, every property derived from it is re-announced so
                // bindings re-read them.
                SetProperty(ref userDetail, value);
                RaisePropertyChanged(nameof(IsRemovingFromSystemAllowed));
                RaisePropertyChanged(nameof(RemoveFromSystemText));
                RaisePropertyChanged(nameof(IsEnableSwitchVisible));
                RaisePropertyChanged(nameof(CanAddNewFingerprint));
                RaisePropertyChanged(nameof(GoToEnrollNewFingerPrintOpacity));
                RaisePropertyChanged(nameof(IsComfortMode));
                RaisePropertyChanged(nameof(UserRoleMode));
                RaisePropertyChanged(nameof(DisplayNotificationSettings));
                // Dereferences value.User, so this setter needs a non-null wrapper.
                // LoadUserDetailsAsync always passes a new instance.
                IsEnabled = !value.User.IsDisabled;
            }
        }

        public bool IsRemovingFromSystemAllowed
        {
            // Recomputed on each read. RemoveFromSystemCommand observes this name, and the
            // UserDetail and CurrentUser setters raise it.
            get => CheckIsRemovingFromSystemAllowed();
        }

        public string RemoveFromSystemText
        {
            // LockUser gets the Delete wording. Any other role, and a not-yet-loaded UserDetail,
            // gets the RemoveFromSystem wording.
            get => UserDetail?.UserDetails?.UserRole == UserRole.LockUser ? Translations.Delete : Translations.RemoveFromSystem;
        }

        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                // Stored without SetProperty, so only the two dependents are announced, not
                // CurrentUser itself.
                currentUser = value;
                RaisePropertyChanged(nameof(IsRemovingFromSystemAllowed));
                RaisePropertyChanged(nameof(RemoveFromSystemText));
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                SetProperty(ref isEnabled, value);
                // EnabledStateText is derived from IsEnabled, so it is raised alongside it.
                RaisePropertyChanged(nameof(EnabledStateText));
            }
        }

        /// <summary>
        /// Visible only when the viewed user has no UserObjectId. If UserDetail is still null the
        /// whole condition is null, so the switch is visible.
        /// </summary>
        public bool IsEnableSwitchVisible => UserDetail?.User.UserObjectId != null ? false : true;

        public bool IsEnableStateChangeInProgress
        {
            get => isEnableStateChangeInProgress;
            set => SetProperty(ref isEnableStateChangeInProgress, value);
        }
        /// <summary>
        /// Becomes true only after LoadUserDetailsAsync has finished all three of its service calls
        /// without an exception.
        /// </summary>
        public bool IsInitialized { get; set; }
        public string EnabledStateText => IsEnabled ? Translations.UserEnabled : Translations.UserDisabled;

        /// <summary>
        /// Reading this also writes the result into ButtonItem.IsEnabled. It therefore needs
        /// GenerateGroupItems to have created ButtonItem, and any binding read keeps the plus
        /// button's state in step.
        /// </summary>
        public bool CanAddNewFingerprint => ButtonItem.IsEnabled = SystemLimitMaxNotReached && IsModificationAllowed;

        public bool SystemLimitMaxNotReached
        {
            get
            {
                // Missing limits count as a maximum of 0, so no non-negative count can be below
                // it.
                int maxNumberFingerprints = SystemLimits != null ? SystemLimits.MaxFpCountPerUser : 0;
                // Without a system key, adding fingerprints is never offered, whatever the count.
                if (!HasSystemKey) return false;
                // Lifted comparison on a nullable count: a null UserDetail or null count yields
                // false. For example, a maximum of 10 with 3 fingerprints gives true, and 10 of 10
                // gives false.
                return this.UserDetail?.FingerAccessPropertyCount < maxNumberFingerprints;
            }
        }
        public bool IsModificationAllowed
        {
            get => isModificationAllowed;
            set
            {
                // CanAddNewFingerprint and its opacity both depend on this flag, so they are
                // re-announced.
                SetProperty(ref isModificationAllowed, value);
                RaisePropertyChanged(nameof(CanAddNewFingerprint));
                RaisePropertyChanged(nameof(GoToEnrollNewFingerPrintOpacity));
            }
        }

        public SystemLimitsDto SystemLimits
        {
            get => systemLimits;
            set
            {
                // New limits change the maximum used by SystemLimitMaxNotReached, hence the
                // dependent notifications.
                SetProperty(ref systemLimits, value);
                RaisePropertyChanged(nameof(CanAddNewFingerprint));
                RaisePropertyChanged(nameof(GoToEnrollNewFingerPrintOpacity));
            }
        }

        /// <summary>
        /// 1 when adding is possible, 0.5 otherwise. Because it reads CanAddNewFingerprint,
        /// evaluating it also updates ButtonItem.IsEnabled.
        /// </summary>
        public double GoToEnrollNewFingerPrintOpacity => CanAddNewFingerprint ? 1 : 0.5;

        /// <summary>
        /// As on the dashboard's header: every mode but the local one (which the onboarding mode
        /// names Comfort).
        /// </summary>
        public bool IsComfortMode => stateService.OnboardingMode != SetOnboardingMode.OnboardingMode.ComfortMode;

        /// <summary>
        /// A new UserRoleMode is built on each read and is null before details load. When
        /// UserDetail exists it assumes UserDetail.UserDetails is non-null.
        /// </summary>
        public UserRoleMode UserRoleMode => UserDetail != null
            ? new UserRoleMode { IsComfortMode = IsComfortMode, UserRole = UserDetail.UserDetails.UserRole }
            : null;

        /// <summary>
        /// True only when details are loaded, IsComfortMode is true and the viewed user is the
        /// signed-in user. currentUser is dereferenced, which holds because it is set before
        /// UserDetail during retrieval.
        /// </summary>
        public bool DisplayNotificationSettings => UserDetail != null && IsComfortMode && UserDetail.User.UserId == currentUser.UserId;

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get => groupedItems;
            set => SetProperty(ref groupedItems, value);
        }

        public ListItemViewModel ButtonItem
        {
            get => buttonItem;
            set => SetProperty(ref buttonItem, value);
        }

        public ListItemViewModel FingerItem
        {
            get => fingerItem;
            set => SetProperty(ref fingerItem, value);
        }
        public ListItemViewModel FingerItemLm
        {
            get => fingerItemLm;
            set => SetProperty(ref fingerItemLm, value);
        }
        public ListItemViewModel SmartphoneItemLm
        {
            get => smartphoneItemLm;
            set => SetProperty(ref smartphoneItemLm, value);
        }

        public string SmartphoneName { get; set; }

        public ICommand EditUserCommand { get; }
        public ICommand RemoveFromSystemCommand { get; }
        public ICommand GoToFingerPrintsCommand { get; }
        public ICommand GoToSmartphoneCommand { get; }
        public ICommand GoToEnrollNewFingerPrintCommand { get; }
        public ICommand GoToLogsCommand { get; }
        public ICommand GoToPushNotiifcationSettingsCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand ShowEnrollNewFingerPrintErrorDialogCommand { get; }

        public UserDetailPageViewModel(
           IServiceClientProvider<IUserServiceClient> userClientProvider,
           IAuthenticationService authenticationService,
           IAppStateService stateService,
           IUserInteractionService userInteractionService,
           IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
           IBaseServices baseServices,
           IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider,
           IServiceClientProvider<ISystemServiceClient> systemClientProvider,
           IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider,
           IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
           IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider,
           IServiceClientProvider<callerio.biOnyx.Mobile.Core.LocalMode.IStateSynchronizer> stateSynchronizerProvider,
           ILogger<UserDetailPageViewModel> logger,
           ISystemKeyHandlingService systemKeyHandlingService
           ) : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.enrollAccessPropertyWizardProvider = enrollAccessPropertyWizardProvider ?? throw new ArgumentNullException(nameof(enrollAccessPropertyWizardProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.deviceRulesServiceProvider = deviceRulesServiceProvider ?? throw new ArgumentNullException(nameof(deviceRulesServiceProvider));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            // Only IsBusy is observed. CanEditUser also reads IsEnableStateChangeInProgress, but a
            // change to that alone does not re-query the command.
            EditUserCommand = this.CreateCommand(EditUserAsync, CanEditUser).ObservesProperty(() => IsBusy);
            // Can-execute reuses the same check as the IsRemovingFromSystemAllowed property, and
            // it is re-evaluated whenever that property is raised.
            RemoveFromSystemCommand = this.CreateCommand(RemoveFromSystemAsync, () => IsRemovingFromSystemAllowed).ObservesProperty(() => IsRemovingFromSystemAllowed);
            // The remaining commands have no can-execute. Their handlers do their own guarding,
            // such as the checks in GoToEnrollNewFingerprintAsync.
            GoToFingerPrintsCommand = this.CreateCommand(GoToFingerPrintsAsync);
            GoToSmartphoneCommand = this.CreateCommand(GoToSmartphoneAsync);
            GoToEnrollNewFingerPrintCommand = this.CreateCommand(GoToEnrollNewFingerprintAsync);
            GoToLogsCommand = this.CreateCommand(GoToLogsAsync);
            BackCommand = this.CreateCommand(GoBackAsync);
            ShowEnrollNewFingerPrintErrorDialogCommand = this.CreateCommand(ShowEnrollNewFingerPrintErrorDialogAsync);
            GoToPushNotiifcationSettingsCommand = this.CreateCommand(GoToPushNotificationSettingsAsync);
        }

        /// <summary>
        /// Builds the four card groups once, from the state at that moment. Counts and visibilities
        /// are copied into the items here, and LoadUserDetailsAsync does not rebuild them. It runs
        /// after InitializeAsync's load even if that load failed, in which case the counts come out
        /// null.
        /// </summary>
        private void GenerateGroupItems()
        {
            // Plus button routed to the enroll command. Its IsEnabled is later driven by reads of
            // CanAddNewFingerprint.
            ButtonItem = new ListItemViewModel
            {
                Type = typeof(Xamarin.Forms.Button),
                ImageKey = "PlusIconYellow",
                Command = GoToEnrollNewFingerPrintCommand,
                StyleKey = "SecondaryButtonStyle"
            };

            // Count card for the group shown when IsComfortMode is true. The count is null when no
            // details loaded.
            FingerItem = new ListItemViewModel
            {
                Type = typeof(SingleLineAccessPropertyCardContent),
                ImageKey = "FingerprintImage",
                Header = Translations.Fingerprints,
                Command = GoToFingerPrintsCommand,
                AccessPropertyCount = UserDetail?.FingerAccessPropertyCount
            };

            // Count shown as text, formatted with the invariant culture so digits don't vary by
            // device locale. Null UserDetail or count gives a null SubText.
            FingerItemLm = new ListItemViewModel
            {
                Type = typeof(IdentificationCardContent),
                ImageKey = "FingerprintImage",
                Header = Translations.Fingerprints,
                Command = GoToFingerPrintsCommand,
                SubText = UserDetail?.FingerAccessPropertyCount?.ToString(CultureInfo.InvariantCulture),
                HeightRequest=140,
                WidthRequest=135
            };

            // SubText starts from SmartphoneName. GetSmartPhoneNameAsync later overwrites SubText
            // directly on this item, so that method needs this item to exist.
            SmartphoneItemLm = new ListItemViewModel
            {
                Type = typeof(IdentificationCardContent),
                ImageKey = "SmartphoneImage",
                Header = Translations.Smartphone,
                Command = GoToSmartphoneCommand,
                SubText = SmartphoneName,
                HeightRequest = 140,
                WidthRequest = 135
            };

            var groupedItems = new ObservableCollection<GroupedItemViewModel>
            {
                new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>()
                    {
                        FingerItem,
                        ButtonItem},
                    Translations.IdentificationProperties)
                {
                    // The first two groups use opposite visibility conditions, so exactly one of
                    // them is shown.
                    IsVisible = IsComfortMode
                },
                new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>()
                    {
                          FingerItemLm,
                          SmartphoneItemLm
                    },
                    Translations.IdentificationPropertiesLM)
                {
                    // Horizontal, centred layout for the two side-by-side cards of the other mode.
                    IsVisible = !IsComfortMode,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing=29,
                },
                new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>()
                    {
                        new ListItemViewModel
                        {
                            // The chip is shown exactly when IsComfortMode is false, which is the
                            // case in which GoToLogsAsync leads to the upgrade page instead of the
                            // logs.
                            Type = typeof(ClickCard),
                            Command = GoToLogsCommand,
                            Header = Translations.Logs,
                            ImageKey = "LogsIcon",
                            HasComfortModeChip = !IsComfortMode
                        }
                    },
                     Translations.Logs)
                {
                    // Shown when IsComfortMode is true. Otherwise it is shown only if a device
                    // connection exists and is not in chargeable-plus mode, so a null connection
                    // hides it.
                    IsVisible = IsComfortMode || (stateService.CurrentDeviceConnection != null && !stateService.CurrentDeviceConnection.IsChargeablePlusMode)

                },
                
                 new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>()
            {
                new ListItemViewModel
                {
                    // Opens the notification settings page with no parameters.
                    Type = typeof(ClickCard),
                    Command = GoToPushNotiifcationSettingsCommand,
                    Header = Translations.NotificationSettings,
                    ImageKey = "NotificationYellowIcon"
                }
            }, Translations.Notifications)
                 {
                     // Evaluated once here. It stays as computed even if
                     // DisplayNotificationSettings changes later.
                     IsVisible = DisplayNotificationSettings,
                  },
            };
            // Replaces the whole overview object, so bindings receive a single change rather than
            // per-group updates.
            GroupedItems = new GroupedItemsOverviewViewModel(groupedItems);
        }

        /// <summary>
        /// Entry point for first display. Loading errors are handled here and never stop the card
        /// groups from being built.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                await RetrieveUserDetailsFromNavigationParametersAsync(parameters).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                // A forbidden response means the session is no longer valid, so the app moves to
                // the logged-out page instead of showing an error.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception error)
            {
                // ForbiddenException is caught first; every other failure goes to the shared
                // connection-error handler.
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(error).ConfigureAwait(true);
            }
            // Runs after both success and handled failure, so the page always gets its groups.
            GenerateGroupItems();
        }

        /// <summary>
        /// async void override: the caller does not await it. Each load step below catches its own
        /// exceptions.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reloads only when the navigation carries UserDetailsChanged set to true. The reload
            // also needs SelectedUserId in the same parameters, because the retrieval reads it.
            if (parameters.TryGetValue<bool>("UserDetailsChanged", out var updated) && updated)
            {
                // Every exit from the try, whether success, forbidden or other error, calls
                // DeactivateBusyDelayed(0) to end the busy state started here.
                ActivateBusyDelayed(1000);
                try
                {
                    await RetrieveUserDetailsFromNavigationParametersAsync(parameters).ConfigureAwait(true);
                    DeactivateBusyDelayed(0);
                }
                catch (ForbiddenException)
                {
                    DeactivateBusyDelayed(0);
                    await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    DeactivateBusyDelayed(0);
                    await userInteractionService.DisplayAndHandleConnectionErrorAsync(exception).ConfigureAwait(true);
                }
            }

            // Kept for GoBackAsync. When the parameter is absent, any earlier value stays.
            if (parameters.TryGetValue<string>("BackNavigationPath", out var navpath))
            {
                backNavigationPath = navpath;
            }

            // The smartphone label is only filled in local mode. A failure is shown as a
            // data-access error, not a connection error.
            if (IsLocalMode)
            {
                try
                {
                    await GetSmartPhoneNameAsync().ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Decides whether the remove action is offered.
        /// </summary>
        private bool CheckIsRemovingFromSystemAllowed()
        {
            // Local mode: the target must not be a LockManager, CurrentUser must be known, and the
            // target must not be the signed-in user. For example, an installer viewing themself
            // gets false, and an installer viewing a LockUser gets true.
            if (IsLocalMode)
            {
                if (UserDetail?.UserDetails?.UserRole != UserRole.LockManager && CurrentUser != null)
                {
                    return CurrentUser.UserId != UserDetail?.UserDetails.User.UserId;
                }
                else
                {
                    return false;
                }
            }
            // Outside local mode, any role except LockManager may be removed, including oneself. A
            // null UserDetail also passes, since null differs from LockManager.
            return UserDetail?.UserDetails?.UserRole != UserRole.LockManager;
        }

        /// <summary>
        /// Reads the cached reference state and picks the label for the smartphone card. The Single
        /// calls throw unless exactly one matching user, or exactly one mobile client, exists.
        /// Those exceptions reach OnNavigatedTo's handler.
        /// </summary>
        private async Task GetSmartPhoneNameAsync()
        {
            var reference = await stateSynchronizerProvider.ServiceClient.LoadFromCacheAsync().ConfigureAwait(true);

            var user = reference.Users.Single(u => u.Id == UserDetail.User.UserId);
            // Priority order: a registered device's name first, then Invited when only an
            // invitation token exists, else None.
            if (user.MobileClients != null && user.MobileClients.Any())
            {
               SmartphoneItemLm.SubText = user.MobileClients.Single().DeviceName;
            }
            else if (user.InvitationToken != null)
            {
                SmartphoneItemLm.SubText = Translations.Invited;
            }

            else
            {
                SmartphoneItemLm.SubText = Translations.None;
            }
        }

        /// <summary>
        /// Full reload sequence shared by InitializeAsync and OnNavigatedTo.
        /// </summary>
        private async Task RetrieveUserDetailsFromNavigationParametersAsync(INavigationParameters parameters)
        {
            // Direct cast: the parameter must hold a Guid, or the cast throws before any service
            // call.
            var userId = (Guid)parameters["SelectedUserId"];

            // The signed-in user is set first, so that the dependents raised by the UserDetail
            // setter, and CheckIfModificationIsAllowed, can compare against it.
            var userDto = await userClientProvider.ServiceClient.GetCurrentUserAsync(false).ConfigureAwait(true);
            CurrentUser = userDto;

            // Stored before the details load, so the notifications raised there already see the
            // right key state. A missing current system id falls back to the default Guid.
            var hasSystemKey = await systemKeyHandlingService.HasSystemKeyAsync(stateService.CurrentSystemId.GetValueOrDefault()).ConfigureAwait(true);
            HasSystemKey = hasSystemKey;

            await LoadUserDetailsAsync(userId).ConfigureAwait(true);

            // Computed last because it reads both UserDetail and currentUser.
            IsModificationAllowed = CheckIfModificationIsAllowed();
        }

        /// <summary>
        /// Fetches the access-property overview, then the details, then the system limits. Any
        /// failure stops the sequence and leaves IsInitialized unchanged.
        /// GoToEnrollNewFingerprintAsync also calls this to refresh the fingerprint count.
        /// </summary>
        private async Task LoadUserDetailsAsync(Guid userId)
        {
            var accessProperties = await accessPropertyClientProvider.ServiceClient.GetAccessPropertyOverviewForUserAsync(userId).ConfigureAwait(true);
            var userDetails = await userClientProvider.ServiceClient.GetDetailsForUserAsync(userId).ConfigureAwait(true);
            this.userDetails = userDetails;
            // The overview list replaces whatever AccessProperties the details DTO carried.
            this.userDetails.AccessProperties = accessProperties.ToList();

            // The setter already notifies and also sets IsEnabled. The explicit raise that follows
            // announces UserDetail once more.
            UserDetail = new UserDetailViewModel(this.userDetails);
            RaisePropertyChanged(nameof(UserDetail));

            var systemLimits = await systemClientProvider.ServiceClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);
            // Limits are assigned after UserDetail, so CanAddNewFingerprint is raised again with
            // both the count and the maximum current.
            SystemLimits = systemLimits;

            IsInitialized = true;
        }

        /// <summary>
        /// Sends the raw details DTO to the edit page chosen by mode and role.
        /// </summary>
        private async Task EditUserAsync()
        {
            var parameters = new NavigationParameters
            {
                { "UserDetails", userDetails }
            };
            var route = string.Empty;
            // Local mode always uses the local edit page. Otherwise a LockUser goes to
            // EditUserPage and any other role goes to EditAdminPage.
            if (stateService.OnboardingMode == SetOnboardingMode.OnboardingMode.LocalMode)
            {
                route = "EditLmUserPage";
            }
            else
            {
                route = userDetails.UserRole == UserRole.LockUser ? "EditUserPage" : "EditAdminPage";
            }

            await NavigationService.NavigateAsync(route, parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Editing is blocked while busy or while an enable-state change is running.
        /// </summary>
        private bool CanEditUser()
        {
            return !IsBusy && !IsEnableStateChangeInProgress;
        }

        /// <summary>
        /// Confirms, removes the user, refreshes the device rules document, then navigates
        /// according to whether the removed user was oneself.
        /// </summary>
        private async Task RemoveFromSystemAsync()
        {
            if (IsLocalMode)
            {
                // Local mode guard for manager and installer targets. It counts LockInstaller
                // entries in the system overview. With exactly one, an error is shown and nothing
                // is removed, whichever of the two roles the target has. With two installers, the
                // flow goes on to the confirmation.
                if (userDetails.UserRole == UserRole.LockManager || userDetails.UserRole == UserRole.LockInstaller)
                {
                    var users = await userClientProvider.ServiceClient.GetUserOverviewForCurrentSystemAsync().ConfigureAwait(true);
                    if (users.Count(u => u.UserRole == UserRole.LockInstaller) == 1)
                    {
                        await userInteractionService.DisplayErrorAsync(Translations.DeletionNotPossible, Translations.AtLeastOnePersonNeeded).ConfigureAwait(true);
                        return;
                    }
                }

            }
            // LockUser targets get one warning text; every other role gets the admin warning.
            var message = this.UserDetail.UserDetails.UserRole == UserRole.LockUser ? Translations.RemoveSecurityQuestionMessage : Translations.RemoveAdminSecurityQuestionMessage;
            var response = await this.userInteractionService.DisplayDialogAsync(Translations.RemoveSecurityQuestionTitle, message, Translations.Ok, Translations.Cancel).ConfigureAwait(true);

            // Cancelling logs DELETE_USER_ABORTED_BY_USER with the UserId and returns without any
            // service call.
            if (!response)
            {
                var properties = new Dictionary<string, string> {
                                    { "UserId", this.UserDetail.User.UserId.ToString() }
                                };
                logger.LogInformation(TrackableEvent.DELETE_USER_ABORTED_BY_USER.ToString(), properties);

                return;
            }

            try
            {
                // Removal comes first, then the shared device rules document for the current
                // system is updated. Both must succeed before the success event is logged and
                // navigation happens.
                this.ActivateBusyDelayed(1000);
                await this.userClientProvider.ServiceClient.RemoveFromSystemAsync(this.UserDetail.User.UserId).ConfigureAwait(true);
                await this.deviceRulesServiceProvider.ServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
                this.DeactivateBusyDelayed(0);

                var properties = new Dictionary<string, string> {
                                    { "UserId", this.UserDetail.User.UserId.ToString() }
                                };
                logger.LogInformation(TrackableEvent.DELETE_USER_SUCCESSFULLY.ToString(), properties);

                // Removing oneself means the current system can no longer be shown. The next step
                // picks any other system the user has a role in.
                if (this.UserDetail.User.UserId == CurrentUser.UserId)
                {
                    var nextSystem = this.CurrentUser.SystemRoles.FirstOrDefault(s => s.SystemId != this.stateService.CurrentSystemId);

                    if (nextSystem == null)
                    {
                        // With no other system left, the user is signed out and the absolute route
                        // resets the stack to the welcome page.
                        await authenticationService.SignOutAsync().ConfigureAwait(true);
                        await NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
                    }
                    else
                    {
                        // Switching CurrentSystemId before the absolute navigation makes the
                        // dashboard open on the other system.
                        this.stateService.CurrentSystemId = nextSystem.SystemId;
                        await this.NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                    }
                }
                else
                {
                    // ForceReload is passed so the user overview tab loads again and no longer
                    // lists the removed user.
                    var parameters = new NavigationParameters
                    {
                        { "ForceReload", true }
                    };

                    await this.NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage", parameters).ConfigureAwait(true);
                }
            }
            catch (Exception error)
            {
                // Busy is ended before the error dialog, mirroring the success path.
                this.DeactivateBusyDelayed(0);
                await userInteractionService.DisplayErrorAsync(Translations.Error, Translations.RemoveUserFromSystemFailed, error).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Opens the fingerprint list only if the system has at least one fingerprint-type device.
        /// Otherwise it shows an explanatory dialog.
        /// </summary>
        private async Task GoToFingerPrintsAsync()
        {
            var allowed = await CheckIfFingerprintCanEnrolledAsync().ConfigureAwait(true);
            if (!allowed)
            {
                await userInteractionService.DisplayDialogAsync(Translations.NoFingerprintTitle, Translations.NoFingerprintMessage, Translations.Ok).ConfigureAwait(true);

                return;
            }

            // Both flags are passed so the next page can limit editing the same way this page
            // does.
            var allowModificationFunctions = CheckIfFunctionsAssignmentIsAllowed();
            var parameters = new NavigationParameters
            {
                {"SelectedUserId", userDetail.User.UserId },
                { "AllowModification",IsModificationAllowed },
                { "AllowModificationFunction", allowModificationFunctions }
            };

            await NavigationService.NavigateAsync("FingerPrintOverviewPage", parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Chooses a smartphone page from cached state. SingleOrDefault lets a user missing from
        /// the cache fall through to AddSmartphonePage. If the user has clients, exactly one is
        /// expected.
        /// </summary>
        private async Task GoToSmartphoneAsync()
        {
            var reference = await StateSynchronizer.LoadFromCacheAsync();
            var user = reference.Users.SingleOrDefault(u => u.Id == userDetail.User.UserId);
            var parameters = new NavigationParameters
            {
                { "SelectedUserId", userDetail.User.UserId },
                { "CurrentUser", currentUser }
            };
            if (user != null && user.MobileClients != null && user.MobileClients.Any())
            {
                // A client without an access token goes to the invitation editor; one with a token
                // goes to SmartphonePage.
                if (user.MobileClients.Single().AccessToken == null)
                {
                    await NavigationService.NavigateAsync("EditInvitationPage", parameters);
                }
                else
                {
                    await NavigationService.NavigateAsync("SmartphonePage", parameters);
                }
            }
            else
            {
                await NavigationService.NavigateAsync("AddSmartphonePage", parameters);
            }
        }

        /// <summary>
        /// Runs the enrollment guards in order: modification rights, any device, any online device,
        /// any access point, then the fingerprint limit. It stops at the first failure with a
        /// matching dialog.
        /// </summary>
        private async Task GoToEnrollNewFingerprintAsync()
        {
            try
            {
                // Checked before any service call, so users who may not be modified never trigger
                // network requests here.
                if (!IsModificationAllowed)
                {
                    await ShowEnrollNewFingerPrintErrorDialogAsync().ConfigureAwait(true);
                    return;
                }
                var devices = await deviceClientProvider.ServiceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
                if (!devices.Any())
                {
                    await userInteractionService.DisplayDialogAsync(Translations.AccessPropertyCannotBeEnrolledTitle, Translations.AccessPropertyCannotBeEnrolledMessage, Translations.Cancel).ConfigureAwait(true);
                    return;
                }

                // At least one device must report Online. An empty list is already handled by the
                // previous check.
                if (!devices.Any(d => d.OnlineStatus == DeviceOnlineStatus.Online))
                {
                    await userInteractionService.DisplayDialogAsync(Translations.AccessPropertyCannotBeEnrolledTitle, Translations.MakeSureDeviceConnectedToInternet, Translations.Ok).ConfigureAwait(true);
                    return;
                }

                var accessPoints = await accessPointClientProvider.ServiceClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
                if (!accessPoints.Any())
                {
                    await userInteractionService.DisplayDialogAsync(Translations.AccessPointNecessaryForEnrollmentTitle, Translations.AccessPointNecessaryForEnrollmentText, Translations.Ok).ConfigureAwait(true);
                    return;
                }

                // Reloads only while adding still looks possible, then checks again against fresh
                // counts. For example, with a maximum of 10 and a cached count of 9, the reload
                // may show 10, and the recheck then shows the limit dialog.
                if (CanAddNewFingerprint)
                {
                    await LoadUserDetailsAsync(UserDetail.User.UserId).ConfigureAwait(true);
                }

                if (!CanAddNewFingerprint)
                {
                    // The limit dialog appears only when a system key exists. Without one,
                    // CanAddNewFingerprint is always false and the method returns silently.
                    if (HasSystemKey)
                        await userInteractionService.DisplayDialogAsync(Translations.MaxFingerprintsReachedTitle, Translations.MaxFingerprintsReachedText, Translations.Ok).ConfigureAwait(true);
                    return;
                }
                var allowFunctionAssignment = CheckIfFunctionsAssignmentIsAllowed();

                // Enrollment starts at the left index finger for this user. The wizard returns the
                // route to open next.
                var data = new FingerEnrollmentData(UserDetail.User.UserId, true, true, allowFunctionAssignment,
                    FingerIdentifier.LeftIndex, false, 0);
                var nextRoute = await enrollAccessPropertyWizardProvider.ServiceClient.StartEnrollNewAccessPropertyAsync(data).ConfigureAwait(true);
                await NavigationService.NavigateAsync(nextRoute).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                // Any failure in the checks, reload or wizard start goes to the shared
                // connection-error handler.
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(exception).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// When IsComfortMode is true, opens the user's logs. Otherwise opens the upgrade page; the
        /// logs card shows a chip in that case.
        /// </summary>
        private async Task GoToLogsAsync()
        {
            if (IsComfortMode)
            {
                var parameters = new NavigationParameters
                {
                    { "SelectedUserId", UserDetail.User.UserId }
                };
                await NavigationService.NavigateAsync("LogsPage", parameters).ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync("UpgradeToComfortModePage").ConfigureAwait(true);
            }
        }

        private async Task GoToPushNotificationSettingsAsync()
        {
            await NavigationService.NavigateAsync("NotificationSettingsPage").ConfigureAwait(true);    
        }

        /// <summary>
        /// Without a stored back path, goes to the dashboard's user overview tab as an absolute
        /// route.
        /// </summary>
        private async Task GoBackAsync()
        {
            if (string.IsNullOrEmpty(backNavigationPath))
            {
                await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage").ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync(backNavigationPath).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// True if any device of the current system is of a fingerprint type. An empty device list
        /// gives false.
        /// </summary>
        private async Task<bool> CheckIfFingerprintCanEnrolledAsync()
        {
            var devices = await deviceClientProvider.ServiceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
            var hasFingerprintDevice = devices.Any(d => DeviceTypeHelper.IsFingerprint(d.DeviceType));

            return hasFingerprintDevice;
        }

        /// <summary>
        /// Modification is allowed when the viewed user has no UserObjectId, or when the viewed
        /// user is the signed-in user. For example, another user who has a UserObjectId gives
        /// false. It needs UserDetail and currentUser to be loaded.
        /// </summary>
        private bool CheckIfModificationIsAllowed()
        {
            if (UserDetail.User.UserObjectId == null) return true;

            if (currentUser.UserId == UserDetail.User.UserId) return true;
            
            return false;
        }

        /// <summary>
        /// Functions can be assigned to the user's fingerprints only where the user may be
        /// modified, and not in comfort mode, where no functions are granted through the app.
        /// </summary>
        private bool CheckIfFunctionsAssignmentIsAllowed()
        {
            return IsModificationAllowed && !IsComfortMode;
        }

        /// <summary>
        /// Shared by its own command and by the first guard in GoToEnrollNewFingerprintAsync.
        /// </summary>
        private async Task ShowEnrollNewFingerPrintErrorDialogAsync()
        {
            await userInteractionService.DisplayDialogAsync(Translations.AddingOrDeleteingAccessPropertyNotAllowedTitle, Translations.AddingOrDeleteingAccessPropertyNotAllowedText,
                Translations.Ok).ConfigureAwait(true);
        }
    }
}
