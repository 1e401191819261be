using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Dashboard.Components;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Helper;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Extensions;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview
{
    /// <summary>
    /// View model for the user overview tab: lists the users of the current system, filters them by
    /// the header's search text and leads to a user's details, to adding a person and to the time
    /// schedules.
    /// </summary>
    public class UserOverviewPageViewModel : TabViewModel
    {
        /// <summary>
        /// Number of placeholder entries shown while the list loads.
        /// </summary>
        private const int DummyUserCount = 4;

        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAppStateService appStateService;
        private readonly INewAdminWizard newAdminWizard;
        private readonly INewUserWizard newUserWizard;
        private readonly ILogger<UserOverviewPageViewModel> logger;

        private UserDTO currentUser;
        private FilterableCollectionComponentViewModel<UserOverviewViewModel> filteredUsersViewModel;
        private bool hasSystemKey;
        private bool isAddButtonVisible;
        private bool isRefreshing;

        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);
                TabHeaderViewModel.CurrentUser = CurrentUser;
            }
        }

        public FilterableCollectionComponentViewModel<UserOverviewViewModel> FilteredUsersViewModel
        {
            get => filteredUsersViewModel;
            set => SetProperty(ref filteredUsersViewModel, value);
        }

        /// <summary>
        /// Without the system key no user can be given access, so the add button is disabled and
        /// dimmed.
        /// </summary>
        public bool HasSystemKey
        {
            get => hasSystemKey;
            set
            {
                SetProperty(ref hasSystemKey, value);
                RaisePropertyChanged(nameof(OpacityValueForAddUserButton));
            }
        }

        public bool IsAddButtonVisible
        {
            get => isAddButtonVisible;
            set => SetProperty(ref isAddButtonVisible, value);
        }

        public double OpacityValueForAddUserButton => HasSystemKey ? 1.0 : 0.5;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        /// <summary>
        /// Time schedules are kept in the cloud, so the button shows in comfort mode only.
        /// </summary>
        public bool IsTimeScheduleButtonVisible => !IsLocalMode;

        public string GoToTimeScheduleButtonImageSource => "icons_ic_timeslot";

        public ICommand AddUserCommand { get; set; }

        public ICommand SelectUserCommand { get; }

        public ICommand RefreshCommand { get; }

        public ICommand GoToTimeScheduleOverviewPageCommand { get; }

        public UserOverviewPageViewModel(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            INewAdminWizard newAdminWizard,
            INewUserWizard newUserWizard,
            TabHeaderComponentViewModel tabHeaderViewModel,
            IBaseServices baseServices,
            IRuntimePlatform runtimePlatform,
            IEventAggregator eventAggregator,
            ILogger<UserOverviewPageViewModel> logger)
            : base(baseServices, tabHeaderViewModel, runtimePlatform)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.newAdminWizard = newAdminWizard ?? throw new ArgumentNullException(nameof(newAdminWizard));
            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            AddUserCommand = this.CreateCommand(AddUserAsync);
            SelectUserCommand = this.CreateCommand<UserOverviewViewModel>(SelectUserAsync);
            GoToTimeScheduleOverviewPageCommand = this.CreateCommand(GoToTimeScheduleOverviewPageAsync);
            RefreshCommand = this.CreateCommand(async () =>
            {
                await LoadUsersAsync(true).ConfigureAwait(true);
                IsRefreshing = false;
            });
            eventAggregator.GetEvent<TimeScheduleChangedEvent>().Subscribe(async () => await LoadUsersAsync(true).ConfigureAwait(true), ThreadOption.UIThread);
        }

        public override async void TabActivated()
        {
            base.TabActivated();
            await LoadUsersAsync(false).ConfigureAwait(true);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The tab loads on activation; a navigation back to the dashboard reloads it only when
            // the previous page reports a change.
            if (parameters != null && parameters.TryGetValue("ForceReload", out bool forceReload) && forceReload)
            {
                await LoadUsersAsync(true).ConfigureAwait(true);
            }
        }

        private async Task LoadUsersAsync(bool refresh)
        {
            logger.LogDebug("enter UserOverviewPage");

            try
            {
                // Adding stays off while loading and after any failure.
                IsAddButtonVisible = false;
                CreateBusyDummyUsers();

                if (refresh)
                {
                    // As on the devices tab, a forced refresh clears the cached list first.
                    UserClient.InvalidateOverviewCache();
                }

                CurrentUser = await UserClient.GetCurrentUserAsync(refresh).ConfigureAwait(true);
                var users = await UserClient.GetUserOverviewForCurrentSystemAsync().ConfigureAwait(true);

                var isComfortMode = !IsLocalMode;
                FilteredUsersViewModel = new FilterableCollectionComponentViewModel<UserOverviewViewModel>(
                    OrderUsers(users.Select(user => new UserOverviewViewModel(user, false, isComfortMode))),
                    FilterUser);

                // A local-mode system keeps no system key; its users are given access by the device.
                HasSystemKey = IsLocalMode || await TabHeaderViewModel.HasSystemKeyAsync(appStateService.CurrentSystemId).ConfigureAwait(true);
                IsAddButtonVisible = IsLocalMode
                                     || PermissionHelper.CheckPermissionForUser(CurrentUser.SystemRoles, appStateService.CurrentSystemId, PermissionGroupEnum.SystemManagement, PermissionTypeEnum.Create);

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
                logger.LogError(ex, "UserOverviewPage catch an exception");
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Administrators first, then users by name; invited users come last.
        /// </summary>
        private static IEnumerable<UserOverviewViewModel> OrderUsers(IEnumerable<UserOverviewViewModel> users) =>
            users.OrderBy(user => user.IsInvitedUser)
                 .ThenByDescending(user => user.IsAdminUser)
                 .ThenBy(user => user.User.Name, StringComparer.CurrentCultureIgnoreCase)
                 .ToList();

        /// <summary>
        /// Matches the search text against the user's name, taking culture into account.
        /// </summary>
        private static bool FilterUser(UserOverviewViewModel user, string filterText) =>
            user.User.Name.ContainsSubstringCultureAware(filterText);

        private void CreateBusyDummyUsers()
        {
            var dummyUsers = Enumerable.Range(0, DummyUserCount)
                                       .Select(_ => UserOverviewViewModel.CreateDummyUserOverviewViewModel())
                                       .ToList();
            FilteredUsersViewModel = new FilterableCollectionComponentViewModel<UserOverviewViewModel>(dummyUsers, (u, s) => true);
        }

        private async Task AddUserAsync()
        {
            if (!HasSystemKey)
            {
                return;
            }

            // Local mode: the user wizard starts with the new person's rights; otherwise the
            // person page asks whether an administrator or a user is added.
            if (IsLocalMode)
            {
                newUserWizard.Reset();
                await NavigationService.NavigateAsync(newUserWizard.StartNewUser()).ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync(newAdminWizard.GoToAddAdmin()).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Placeholders and invited users without an account have no details to show.
        /// </summary>
        private async Task SelectUserAsync(UserOverviewViewModel user)
        {
            if (user == null || user.IsDummy || user.IsInvitedUser)
            {
                return;
            }

            var parameters = new NavigationParameters
            {
                { "SelectedUserId", user.User.UserId },
            };
            await NavigationService.NavigateAsync("UserDetailPage", parameters).ConfigureAwait(true);
        }

        private async Task GoToTimeScheduleOverviewPageAsync()
        {
            await NavigationService.NavigateAsync("TimeScheduleOverviewPage").ConfigureAwait(true);
        }
    }
}
