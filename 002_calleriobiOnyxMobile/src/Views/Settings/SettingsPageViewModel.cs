/*
 * Backs the settings screen: it builds a fixed tree of grouped list cards once in the constructor,
 * then fills in user-, permission- and device-dependent state in two async passes.
 * HandleInitializeAsync loads the signed-in user, derives the role for the current system and
 * toggles the visibility of the add-device, invite and access-log cards. HandleOnNavigatedToAsync
 * loads system limits, the device overview and per-device versions, which drive the device-limit
 * check and smart-home visibility. The visibility setters write straight into card view models
 * created by GenerateGroupItems, so that method must run before any of them. Every user action is
 * a command that awaits a Prism navigation, a dialog or a wizard step.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Controls.Permissions;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.ExternalLinks;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Shared.Models.Helper;
using Prism.Navigation;
using callerio.biOnyx.Shared.Models.DTO.Group;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.Settings
{
    public class SettingsPageViewModel : PageViewModel, IInitializeAsync
    {
        private string? systemId;

        private bool isOnboardingAllowed;

        private bool isInviteSupportAllowed;

        private bool isSmarthomeAllowed;

        private bool isAccessLogsSettingsAllowed;

        private bool showRegionInfo;

        /// <summary>
        /// Role of the signed-in user in the current system, set by HandleInitializeAsync; its
        /// setter also refreshes the user card.
        /// </summary>
        private UserRole userRole;
        private UserDTO? currentUser;

        private SystemLimitsDto? systemLimits;

        private IEnumerable<LinkViewModel>? externalLinks;

        private IEnumerable<DeviceOverviewDTO>? allDevices;

        private IEnumerable<DeviceVersionDTO>? allDeviceVersions;

        private readonly IServiceClientProvider<IGroupServiceClient> groupClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IAppStateService appStateService;
        private readonly INewAdminWizard adminWizard;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IClipboard clipboard;
        private readonly TestConfiguration testConfiguration;
        private readonly IDeviceUpdateService deviceUpdateService;
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly DataAccessConfiguration dataAccessConfiguration;
        private GroupedItemsOverviewViewModel groupedItems;
        private GroupedItemViewModel smarthomeItem;
        private ListItemViewModel userItem;
        private ListItemViewModel addDeviceItem;
        private ListItemViewModel accessLogItem;
        private ListItemViewModel inviteItem;

        /// <summary>
        /// Null-checks every dependency except externalLinkConfiguration and appInfo, creates all
        /// fixed commands, then builds the card tree. Commands must exist before
        /// GenerateGroupItems, because the cards copy the command instances when they are created.
        /// </summary>
        public SettingsPageViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IGroupServiceClient> groupClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            INewAdminWizard adminWizard,
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            IBaseServices baseServices,
            IOnboardingWizard onboardingWizard,
            IRuntimePlatform runtimePlatform,
            ExternalLinkConfiguration externalLinkConfiguration,
            IApplicationInfo appInfo,
            DataAccessConfiguration dataAccessConfiguration,
            IClipboard clipboard,
            TestConfiguration testConfiguration,
            IDeviceUpdateService deviceUpdateService,
            IKnownConnectedDevicesService knownConnectedDevicesClient)
            : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.groupClientProvider = groupClientProvider ?? throw new ArgumentNullException(nameof(groupClientProvider));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.adminWizard = adminWizard ?? throw new ArgumentNullException(nameof(adminWizard));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.dataAccessConfiguration = dataAccessConfiguration ?? throw new ArgumentNullException(nameof(dataAccessConfiguration));
            this.clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
            this.testConfiguration = testConfiguration ?? throw new ArgumentNullException(nameof(testConfiguration));
            this.deviceUpdateService = deviceUpdateService ?? throw new ArgumentNullException(nameof(deviceUpdateService));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));

            AccountSettingsCommand = this.CreateCommand(GoToAccountDetailsAsync);
            BackupSettingCommand = this.CreateCommand(GoToBackupAsync);
            AccessLogsSettingsCommand = this.LoadingCommand(OnAccessLogSettingsAsync);
            SystemChoiceCommand = this.CreateCommand(OnSystemChoiceAsync);
            LogOutCommand = this.CreateCommand(OnLogOutCommandAsync);
            InviteSupportCommand = this.CreateCommand(InviteSupportAsync);
            SecuritySettingCommand = this.CreateCommand(OnSecuritySettingAsync);
            LongPressCommand = this.CreateCommand<string?>(SaveToClipboardAsync);
            TelemetryDataCommand = this.CreateCommand(GoToTelemetryDataAsync);
            SmartHomeCommand = this.CreateCommand(GoToSmartHomeConnectionAsync);
            BackCommand = this.CreateCommand(BackAsync);

            // GetRegionInfo also sets ShowRegionInfo as a side effect.
            ApplicationVersionInfo = GetAppVersionInfo(appInfo);
            RegionInfo = GetRegionInfo();

            // The backing field is always null at this point, so this seeds an empty list;
            // HandleOnNavigatedToAsync only replaces it with a non-empty list, and the smart-home
            // check calls Any on it.
            if (AllDeviceVersions == null)
            {
                AllDeviceVersions = new List<DeviceVersionDTO>();
            }

            // The projection is deferred, so each LinkViewModel and its open-URI command are only
            // built when the sequence is enumerated, which first happens in GenerateGroupItems.
            ExternalLinks = externalLinkConfiguration.SettingsPageLinks.Select(link => new LinkViewModel(link)
            {
                GoToCommand = this.CreateCommand(() => this.runtimePlatform.OpenUriAsync(new Uri(link.Link)))
            });

            // Must follow the command and ExternalLinks setup above, since the cards capture those
            // values and are not rebuilt later.
            GenerateGroupItems();
        }

        /// <summary>
        /// Builds six groups in display order: signed-in administrator, system, devices, smart
        /// home, security, and support and help. Cards whose visibility or content changes later
        /// (user, add device, access logs, invite, smart-home group) are stored in properties so
        /// the permission setters can reach them; the rest are anonymous and fixed.
        /// </summary>
        private void GenerateGroupItems()
        {
            // Header, role chip and image are filled in later by the UserRole setter.
            UserItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = AccountSettingsCommand,
                ImageShape = ImageShape.Circle,
                MaxLines = 1,
                IsImageFromAssets = true,
                HasUserRoleChip = true,
                IsComfortMode = true,
            };
            // AllDevices is still null here, so DeviceLimitReached is false and the onboarding
            // command is bound; AllDevices and SystemLimits bind the command again when they change.
            AddDeviceItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = AddDeviceCommand,
                Header = Translations.AddDevice,
                ImageKey = "AddDeviceIcon",
            };
            AccessLogItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = AccessLogsSettingsCommand,
                Header = Translations.AccessLogSettings,
                ImageKey = "LogsIcon",
            };
            InviteItem = new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = InviteSupportCommand,
                Header = Translations.InviteSupport,
                ImageKey = "ConfigureIcon",
            };
            // Collects the support-and-help cards: telemetry, invite, each external link in
            // configuration order, then about.
            ObservableCollection<ListItemViewModel> listItems;
            var group = Translations.Smarthome;
            SmartHomeGroup = new GroupedItemViewModel(
                new ObservableCollection<ListItemViewModel>() {
                    new ListItemViewModel()
                    {
                        Type = typeof(ClickCard),
                        Command = SmartHomeCommand,
                        Header = Translations.SmartHomeConnections,
                        ImageKey = "SmartHomeConnectIcon",
                    }
                },
                group);
            // Enumerating ExternalLinks here runs its deferred projection, so the commands used by
            // these cards come from this enumeration.
            var externalLinks = ExternalLinks.Select(e => new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = e.GoToCommand,
                Header = e.ExternalLink.Title,
                ImageKey = e.ExternalLink.Icon,
                IsImageFromAssets = true,
            });
            listItems = new ObservableCollection<ListItemViewModel>()
            {
                new ListItemViewModel()
                {
                    Type = typeof(ClickCard),
                    Command = TelemetryDataCommand,
                    Header = Translations.TelemetryData,
                    ImageKey = "SendTelemetryIcon",
                },
                InviteItem
            };

            // ForEach enumerates the deferred projection, so the external-link cards are created
            // and appended here, after telemetry and invite and before about.
            externalLinks.ForEach(listItems.Add);

            // AboutUsCommand builds a new command on each read; this card keeps the instance from
            // this single read.
            listItems.Add(new ListItemViewModel()
            {
                Type = typeof(ClickCard),
                Command = AboutUsCommand,
                Header = Translations.AboutCallerio,
                ImageKey = "CallerioIcon",
            });

            var groupItems = new ObservableCollection<GroupedItemViewModel>();
            // The same local is reused as the header of each group in turn.
            group = Translations.SignedInAdministrator;
            groupItems.Add(new GroupedItemViewModel(
                new ObservableCollection<ListItemViewModel>() {
                    UserItem
                },
                group));

            group = Translations.System;
            groupItems.Add(new GroupedItemViewModel(
                new ObservableCollection<ListItemViewModel>() {
                    new ListItemViewModel()
                    {
                        Type = typeof(ClickCard),
                        Command = SystemChoiceCommand,
                        Header = Translations.ChangeSystem,
                        ImageKey = "ChangeSystemIcon",
                    },
                },
                group));

            group = Translations.Devices;
            groupItems.Add(new GroupedItemViewModel(
                new ObservableCollection<ListItemViewModel>() {
                    AddDeviceItem,
                    new ListItemViewModel()
                    {
                        Type = typeof(ClickCard),
                        Command = BackupSettingCommand,
                        Header = Translations.Systembackup,
                        ImageKey = "BackupIcon",
                    },
                },
                group));
            // The smart-home group is added as a whole so IsSmarthomeAllowed can hide all of its
            // cards through a single IsVisible flag.
            groupItems.Add(SmartHomeGroup);

            group = Translations.Security;
            groupItems.Add(new GroupedItemViewModel(
                new ObservableCollection<ListItemViewModel>() {
                    new ListItemViewModel()
                    {
                        Type = typeof(ClickCard),
                        Command = SecuritySettingCommand,
                        Header = Translations.SecuritySettings,
                        ImageKey = "Lock",
                    },
                    AccessLogItem,
                },
                group));
            group = Translations.SupportAndHelp;
            groupItems.Add(new GroupedItemViewModel(
                listItems,
                group));
            GroupedItems = new GroupedItemsOverviewViewModel(
                groupItems);
        }

        /// <summary>
        /// The leading slash makes Prism navigate absolutely, replacing the navigation stack with
        /// the dashboard rather than pushing onto it.
        /// </summary>
        private async Task BackAsync()
        {
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }

        private async Task GoToSmartHomeConnectionAsync()
        {
            await NavigationService.NavigateAsync("SmartHomeConnectionsPage").ConfigureAwait(true);
        }
        private async Task GoToTelemetryDataAsync()
        {
            await NavigationService.NavigateAsync("AdjustTelemetryConsentPage").ConfigureAwait(true);
        }

        private async Task OnAccessLogSettingsAsync()
        {
            await NavigationService.NavigateAsync("AccessLogsSettingsPage").ConfigureAwait(true);

        }

        /// <summary>
        /// Bound to long-press; copies the pressed text, then shows a toast for 3000 ms with the
        /// text inserted into the localized message.
        /// </summary>
        private async Task SaveToClipboardAsync(string? text)
        {
            await clipboard.SetTextAsync(text).ConfigureAwait(true);

            // The text is formatted with the invariant culture into the translated template; a
            // null text formats as empty.
            await Application.Current.MainPage.DisplayToastAsync(string.Format(CultureInfo.InvariantCulture, Translations.ClipboardCopied, text), 3000).ConfigureAwait(true);
        }

        /// <summary>
        /// async void because it overrides a Prism callback; HandleOnNavigatedToAsync catches every
        /// exception, so none escapes this method.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Refreshes device-related state each time the page is shown. Limits are loaded before
        /// devices, so DeviceLimitReached already has a real maximum when AllDevices triggers the
        /// add-device command to be rebuilt. Each exit path turns the delayed busy state off again.
        /// </summary>
        public async Task HandleOnNavigatedToAsync()
        {
            ActivateBusyDelayed(1000);
            try
            {
                // Setting SystemLimits raises DeviceLimitReached and rebinds the add-device card's
                // command.
                var systemLimits = await SystemClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);

                SystemLimits = systemLimits;

                // Assigning AllDevices rebinds the add-device card command again, now with both
                // limits and devices known.
                var devices = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);

                AllDevices = devices;

                var deviceList = new List<DeviceVersionDTO>();

                // Versions are fetched one request per device, in sequence, so three devices mean
                // three awaited calls before the smart-home check runs.
                foreach (var device in AllDevices)
                {
                    var deviceVersion = await DeviceClient.GetDeviceVersionAsync(device.Id).ConfigureAwait(true);
                    deviceList.Add(deviceVersion);
                }

                // An empty result leaves the earlier AllDeviceVersions in place, which is the
                // empty list seeded by the constructor on first load.
                if (deviceList.Count > 0)
                {
                    AllDeviceVersions = deviceList;
                }

                // Smart home needs all four: a non-empty current system id, owner or admin role,
                // the test-configuration switch, and at least one device reporting app API version
                // 3 or higher. For example, versions 2 and 3 pass the last test; only version 2
                // fails it.
                IsSmarthomeAllowed = appStateService.CurrentSystemId.GetValueOrDefault() != Guid.Empty
                    && (UserRole == UserRole.Owner
                        || UserRole == UserRole.Admin)
                    && testConfiguration.EnableSmartHomeExtensions
                    && AllDeviceVersions.Any(d => d.FirmwareAppApiVersion >= 3);

                RaisePropertyChanged(nameof(IsSmarthomeAllowed));

                // Deactivation is repeated in each catch so the busy state is cleared whichever
                // way the method ends.
                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();

                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();

                // Any other failure, including a failed version request midway through the loop,
                // is shown as a connection error; properties already set before the failure keep
                // their new values.
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task OnSecuritySettingAsync()
        {
            await NavigationService.NavigateAsync("SecuritySettingPage").ConfigureAwait(true);
        }

        /// <summary>
        /// Opens the current user's detail page with a back path to settings. CurrentUser is
        /// dereferenced, so HandleInitializeAsync must have loaded it first. IsBusy covers the
        /// navigation and is cleared after it returns.
        /// </summary>
        private async Task GoToAccountDetailsAsync()
        {
            IsBusy = true;

            var param = new NavigationParameters
        {
            { "SelectedUserId", CurrentUser!.UserId },
            { "BackNavigationPath", "SettingsPage" },
        };

            await NavigationService.NavigateAsync("UserDetailPage", param).ConfigureAwait(true);

            IsBusy = false;
        }

        private async Task GoToBackupAsync()
        {
            IsBusy = true;

            // The backup page name is chosen from the running platform.
            await NavigationService.NavigateAsync(NavigationConstants.Backup.GetBackupPageForPlatform(runtimePlatform.Platform)).ConfigureAwait(true);

            IsBusy = false;
        }

        private async Task OnSystemChoiceAsync()
        {
            await NavigationService.NavigateAsync("SystemChoicePage").ConfigureAwait(true);
        }

        /// <summary>
        /// Runs the onboarding flow for a new device after two update gates; when a gate returns
        /// true it has already dealt with the case and the method stops. The firmware gate with
        /// version 3 is only applied when devices already exist, so a system's first device skips
        /// it. AllDevices is dereferenced, so HandleOnNavigatedToAsync must have loaded it.
        /// </summary>
        private async Task AddDeviceAsync()
        {
            if (await deviceUpdateService.HandleDeviceUpdatingOrRequiredAsync().ConfigureAwait(true))
            {
                return;
            }

            var hasDevices = AllDevices!.Any();
            if (hasDevices)
            {
                if (await deviceUpdateService.HandleRequiredFirmwareVersionAsync(3).ConfigureAwait(true))
                {
                    return;
                }
            }

            // The wizard returns the navigation target for its choose-device step, and that target
            // is navigated to as-is.
            var wizardResult = await onboardingWizard.Device.GoToChooseDeviceAsync().ConfigureAwait(true);

            await NavigationService.NavigateAsync(wizardResult).ConfigureAwait(true);
        }

        /// <summary>
        /// Starts the add-administrator wizard for a support account and skips its earlier steps:
        /// the default permissions, the Support role, and a validity window from now to 24 hours
        /// later are handed to the wizard directly.
        /// </summary>
        private async Task InviteSupportAsync()
        {
            var permissionTypeGroupViewModels = InitializePermissions();

            var adminResult = new AdminStepResult(UserRole.Support,
                        Converter.ToDTOs(permissionTypeGroupViewModels),
                        DateTime.Now,
                        DateTime.Now.AddDays(1));

            // Builds the filter string from the existing users, one "||" followed by an id per
            // user. A user whose id is the empty GUID contributes its name instead, so users A and
            // B with the second id empty give "||A-id||B-name".
            var userOverviews = await UserClient.GetUserOverviewForCurrentSystemAsync().ConfigureAwait(true);
            var userIds = new StringBuilder();
            foreach (var user in userOverviews.ToList())
            {
                // Both strings are 36-character GUID renderings, so this containment test is true
                // only when the id equals Guid.Empty.
                if (user.UserId!.Value.ToString().Contains(Guid.Empty.ToString()))
                {
                    userIds.Append("||" + user.Name);
                }
                else
                {
                    userIds.Append("||" + user.UserId.ToString());
                }
            }

            var param = new NavigationParameters
            {
                {"isSupport", true},
                {"FilterCollectionUserEmails", userIds.ToString()},
                { "BackNavigationPath", "SettingsPage" },
            };

            // First throws on an empty sequence, so the system needs at least one group for the
            // invite to proceed; the support user is tied to that first group.
            var groupOverviews = await GroupClient.GetGroupOverviewForCurrentSystemAsync().ConfigureAwait(true);

            // The admin result is handed to the wizard first; the value returned by
            // FinishedAddGroup is the navigation target, and the filter, support flag and back
            // path travel with it.
            adminWizard.FinishedAddAdmin(adminResult);
            var wizardresult = adminWizard.FinishedAddGroup(groupOverviews.First().Id, param);

            await NavigationService.NavigateAsync(wizardresult).ConfigureAwait(true);
        }

        /// <summary>
        /// Each read builds a new command instance; GenerateGroupItems reads it once for the about
        /// card.
        /// </summary>
        public ICommand AboutUsCommand
        {
            get
            {
                return this.CreateCommand(OnAboutUsAsync);
            }
        }

        private async Task OnAboutUsAsync()
        {
            await NavigationService.NavigateAsync("AboutUsPage").ConfigureAwait(true);
        }

        /// <summary>
        /// Clears the stored default device, signs out, then resets the stack to the welcome page
        /// with an absolute path. If any step throws, a log-out error is shown and the steps
        /// already done stay done.
        /// </summary>
        private async Task OnLogOutCommandAsync()
        {
            try
            {
                knownConnectedDevicesClient.RemoveDefaultDevice();

                await authenticationService.SignOutAsync().ConfigureAwait(true);

                await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, ex).ConfigureAwait(true);
            }
        }

        public string ApplicationVersionInfo { get; }

        public string RegionInfo { get; }

        public string BionyModeInfo
        {
            get
            {
                return Translations.BionyxModeInfo;
            }
        }

        public string? SystemId
        {
            get
            {
                return systemId;
            }
            set
            {
                SetProperty(ref systemId, value);
            }
        }

        /// <summary>
        /// Setting the user also raises CurrentUserRole, because that value is derived from the
        /// user's system roles.
        /// </summary>
        public UserDTO? CurrentUser
        {
            get
            {
                return currentUser;
            }
            set
            {
                SetProperty(ref currentUser, value);
                RaisePropertyChanged(nameof(CurrentUserRole));
            }
        }

        /// <summary>
        /// Flattens the default permission table into view models, creating one group view model
        /// per table key and sharing it among that key's permissions. GroupBy on that shared
        /// instance then collects each key's permissions back into a single grouping, in table
        /// order, which InviteSupportAsync converts to DTOs.
        /// </summary>
        public List<IGrouping<PermissionTypeGroupViewModel, PermissionTypeViewModel>> InitializePermissions()
        {
            return DefaultPermissionConstants.DefaultPermissionGrouping.SelectMany(permissionGroup =>
            {
                var group = new PermissionTypeGroupViewModel(permissionGroup.Key);
                return permissionGroup.Value.Select(permission => new PermissionTypeViewModel(permission, permissionGroup: group)).ToList();
            }).GroupBy(permissions => permissions.PermissionGroup).ToList();
        }

        /// <summary>
        /// Device overview for the current system; null until HandleOnNavigatedToAsync loads it.
        /// </summary>
        public IEnumerable<DeviceOverviewDTO>? AllDevices
        {
            get
            {
                return allDevices;
            }

            set
            {
                SetProperty(ref allDevices, value);

                // DeviceLimitReached and AddDeviceCommand are derived from this value, so both are
                // raised, and the card gets a freshly built command because it holds a command
                // instance rather than a binding to the property.
                RaisePropertyChanged(nameof(DeviceLimitReached));
                RaisePropertyChanged(nameof(AddDeviceCommand));
                // The null check covers assignments made before GenerateGroupItems has created the
                // card.
                if (AddDeviceItem != null) AddDeviceItem.Command = AddDeviceCommand;
            }
        }

        public IEnumerable<DeviceVersionDTO>? AllDeviceVersions
        {
            get
            {
                return allDeviceVersions;
            }

            set
            {
                SetProperty(ref allDeviceVersions, value);
            }
        }

        /// <summary>
        /// Counts only fingerprint-type devices against MaxFingerprintDeviceCount. Missing limits
        /// give a maximum of 0; missing devices give a null count, and null &gt;= 0 is false.
        /// Example: a maximum of 2 with two fingerprint devices gives true; with limits missing but
        /// devices loaded, 0 &gt;= 0 also gives true.
        /// </summary>
        public bool DeviceLimitReached
        {
            get
            {
                var max = SystemLimits?.MaxFingerprintDeviceCount ?? 0;

                var current = AllDevices?.Count(d => d.DeviceType.IsFingerprint());

                return current >= max;
            }
        }

        /// <summary>
        /// Each read builds a new command, chosen by DeviceLimitReached at that moment. At the
        /// limit, the command only shows an informational dialog. Otherwise it starts
        /// AddDeviceAsync, can execute only while IsOnboardingAllowed is true, and re-queries that
        /// condition whenever the property changes.
        /// </summary>
        public ICommand AddDeviceCommand
        {
            get
            {
                if (DeviceLimitReached)
                {
                    return this.CreateCommand(
                        async () =>
                        {
                            await userInteractionService.DisplayDialogAsync(Translations.DeviceLimitReached, Translations.DeviceLimitReachedDetail, Translations.Ok).ConfigureAwait(true);
                        });
                }
                else
                {
                    return this.CreateCommand(AddDeviceAsync, () => IsOnboardingAllowed).ObservesProperty(() => IsOnboardingAllowed);
                }
            }
        }

        public ICommand BackupSettingCommand { get; }

        public ICommand AccessLogsSettingsCommand { get; }

        /// <summary>
        /// Each access reads the provider's current client; the client instance is never stored in
        /// this class.
        /// </summary>
        private IGroupServiceClient GroupClient
        {
            get
            {
                return groupClientProvider.ServiceClient;
            }
        }

        private IDeviceServiceClient DeviceClient
        {
            get
            {
                return deviceClientProvider.ServiceClient;
            }
        }

        private IUserServiceClient UserClient
        {
            get
            {
                return userClientProvider.ServiceClient;
            }
        }

        private ISystemServiceClient SystemClient
        {
            get
            {
                return systemClientProvider.ServiceClient;
            }
        }

        /// <summary>
        /// Role for the current system from the loaded user, or the enum value 0 when there is no
        /// user, no roles, or no role for that system. HandleInitializeAsync falls back to
        /// NonMember instead, so the two can differ when no role matches.
        /// </summary>
        public UserRole CurrentUserRole
        {
            get
            {
                return CurrentUser?
                    .SystemRoles?
                    .FirstOrDefault(systemRole => systemRole.SystemId == appStateService.CurrentSystemId)?
                    .UserRole ?? 0;
            }
        }

        /// <summary>
        /// Besides storing the role, the setter refreshes the user card's header, role chip and
        /// image; it dereferences CurrentUser, so the user must be assigned before the role, as
        /// HandleInitializeAsync does.
        /// </summary>
        public UserRole UserRole
        {
            get
            {
                return userRole;
            }

            set
            {
                SetProperty(ref userRole, value);
                UserItem.Header = CurrentUser!.DisplayName;
                UserItem.UserRole = UserRole;
                // The XAML converter is reused in code to map the role to an image key; a
                // non-string result leaves the key null.
                UserItem.ImageKey = new UserRoleToImageConverter().Convert(UserRole, typeof(ImageSource), null, CultureInfo.CurrentCulture) as string;
            }
        }

        /// <summary>
        /// The setter writes into AddDeviceItem, so it needs GenerateGroupItems to have run. The
        /// card's visibility changes before the property notification, and that notification
        /// re-queries the add-device command's can-execute.
        /// </summary>
        public bool IsOnboardingAllowed
        {
            get
            {
                return isOnboardingAllowed;
            }

            set
            {
                AddDeviceItem.IsVisible = value;
                SetProperty(ref isOnboardingAllowed, value);
            }
        }

        /// <summary>
        /// Like the other permission flags, this toggles its card directly, and the card must
        /// already exist.
        /// </summary>
        public bool IsInviteSupportAllowed
        {
            get
            {
                return isInviteSupportAllowed;
            }

            set
            {
                InviteItem.IsVisible = value;
                SetProperty(ref isInviteSupportAllowed, value);
            }
        }

        /// <summary>
        /// Hides or shows the entire smart-home group rather than a single card.
        /// </summary>
        public bool IsSmarthomeAllowed
        {
            get
            {
                return isSmarthomeAllowed;
            }

            set
            {
                SmartHomeGroup.IsVisible = value;
                SetProperty(ref isSmarthomeAllowed, value);
            }
        }

        public bool IsAccessLogsSettingsAllowed
        {
            get
            {
                return isAccessLogsSettingsAllowed;
            }

            set
            {
                AccessLogItem.IsVisible = value;
                SetProperty(ref isAccessLogsSettingsAllowed, value);
            }
        }

        public bool ShowRegionInfo
        {
            get
            {
                return showRegionInfo;
            }

            set
            {
                SetProperty(ref showRegionInfo, value);
            }
        }

        /// <summary>
        /// Throws on a null application info; otherwise returns its version and build text
        /// unchanged.
        /// </summary>
        private string GetAppVersionInfo(IApplicationInfo appInfo)
        {
            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            return appInfo.AppVersionAndBuildInfoText;
        }

        /// <summary>
        /// Upper-cases the configured region and shows the region label for every region except
        /// PROD, case-insensitively: "prod" becomes "PROD" and is hidden, while "dev" becomes "DEV"
        /// and is shown.
        /// </summary>
        private string GetRegionInfo()
        {
            var regionInfo = dataAccessConfiguration.GetRegion().ToUpper(CultureInfo.CurrentCulture);
            ShowRegionInfo = true;
            if (regionInfo == "PROD")
            {
                ShowRegionInfo = false;
            }

            return regionInfo;
        }

        public IEnumerable<LinkViewModel>? ExternalLinks
        {
            get
            {
                return externalLinks;
            }

            set
            {
                SetProperty(ref externalLinks, value);
            }
        }

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get
            {
                return groupedItems;
            }

            set
            {
                SetProperty(ref groupedItems, value);
            }
        }

        public GroupedItemViewModel SmartHomeGroup
        {
            get
            {
                return smarthomeItem;
            }

            set
            {
                SetProperty(ref smarthomeItem, value);
            }
        }

        public ListItemViewModel UserItem
        {
            get
            {
                return userItem;
            }

            set
            {
                SetProperty(ref userItem, value);
            }
        }

        public ListItemViewModel AddDeviceItem
        {
            get
            {
                return addDeviceItem;
            }

            set
            {
                SetProperty(ref addDeviceItem, value);
            }
        }

        public ListItemViewModel AccessLogItem
        {
            get
            {
                return accessLogItem;
            }

            set
            {
                SetProperty(ref accessLogItem, value);
            }
        }

        public ListItemViewModel InviteItem
        {
            get
            {
                return inviteItem;
            }

            set
            {
                SetProperty(ref inviteItem, value);
            }
        }

        /// <summary>
        /// Setting limits has the same effect as setting AllDevices: the limit state and add-device
        /// command are raised again and the card is rebound.
        /// </summary>
        public SystemLimitsDto? SystemLimits
        {
            get
            {
                return systemLimits;
            }

            set
            {
                SetProperty(ref systemLimits, value);

                RaisePropertyChanged(nameof(DeviceLimitReached));
                RaisePropertyChanged(nameof(AddDeviceCommand));
                if (AddDeviceItem != null) AddDeviceItem.Command = AddDeviceCommand;
            }
        }

        public ICommand LogOutCommand { get; set; }

        public ICommand AccountSettingsCommand { get; set; }

        public ICommand SystemChoiceCommand { get; set; }

        public ICommand InviteSupportCommand { get; }

        public ICommand SecuritySettingCommand { get; }

        public ICommand SmartHomeCommand { get; }

        public ICommand LongPressCommand { get; }

        public ICommand TelemetryDataCommand { get; }

        public ICommand BackCommand { get; }

        /// <summary>
        /// Prism's async initialization hook; the navigation parameters are not used.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await HandleInitializeAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Loads the signed-in user and derives everything that depends on the role in the current
        /// system. Each role-based visibility flag requires a non-empty current system id.
        /// </summary>
        public async Task HandleInitializeAsync()
        {
            CurrentUser = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);

            // Picks the role whose system id matches the current system; with no match the role
            // falls back to NonMember.
            var userRole = CurrentUser.SystemRoles.FirstOrDefault(x => x.SystemId == appStateService.CurrentSystemId)?
                .UserRole;
            // Must come after CurrentUser is assigned, because the UserRole setter reads
            // CurrentUser.DisplayName.
            UserRole = userRole ?? UserRole.NonMember;

            RaisePropertyChanged(nameof(UserRole));

            // Add-device visibility is based on the Device/Create permission for this system, not
            // on the role.
            IsOnboardingAllowed = CurrentUser.SystemRoles.CheckPermissionForUser(appStateService.CurrentSystemId, PermissionGroupEnum.Device, PermissionTypeEnum.Create);
            SystemId = appStateService.GetCurrentSystemId().ToString();

            // Owners and admins may invite support; for example, an admin sees the invite card but
            // not the access-log card, which is for owners only.
            IsInviteSupportAllowed = appStateService.CurrentSystemId.GetValueOrDefault() != Guid.Empty
                    && (UserRole == UserRole.Owner
                        || UserRole == UserRole.Admin);
            RaisePropertyChanged(nameof(IsInviteSupportAllowed));

            // Access-log settings are limited to the owner role.
            IsAccessLogsSettingsAllowed = appStateService.CurrentSystemId.GetValueOrDefault() != Guid.Empty
                    && UserRole == UserRole.Owner;
            RaisePropertyChanged(nameof(IsAccessLogsSettingsAllowed));
        }
    }
}
