/*
 * Builds a grid of permission switches, grouped by permission group, for one user, and saves the
 * chosen permissions for the current system. The constructor creates every group and permission
 * from DefaultPermissionConstants, all switched off and unticked. On navigation, the user details
 * passed under "UserDetails" switch on the groups the user's roles touch and tick the permissions
 * they hold. Group switches cascade to their permissions, and permission changes re-check whether
 * saving is allowed. Saving sends the permissions with the user's existing role, reloads the user
 * details, and passes them back under the same "UserDetails" key.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Controls.Permissions;
using callerio.biOnyx.Mobile.Constants;

namespace callerio.biOnyx.Mobile.Views.Users.EditPermissions
{
    public class EditPermissionsPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<EditPermissionsPageViewModel> logger;
        private readonly IAppStateService appState;

        /// <summary>
        /// Set on navigation and replaced after a successful save; GoBackAsync hands whichever
        /// value is current to the previous page.
        /// </summary>
        private UserDetailsDTO userDetails;

        /// <summary>
        /// Read through the provider on every access rather than captured once.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public EditPermissionsPageViewModel(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            IBaseServices baseServices,
            ILogger<EditPermissionsPageViewModel> logger
            ) : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Save is enabled only while CanSave holds; PermissionPropertyChanged asks the command
            // to re-check it.
            SaveCommand = this.CreateCommand(SaveAndNavigateBackAsync, CanSave);
            BackCommand = this.CreateCommand(GoBackAsync);

            // Runs before any navigation, so Permissions is populated by the time
            // HandleOnNavigatedToAsync walks it.
            InitializePermissions();
        }

        /// <summary>
        /// async void is forced by the overridden callback; the awaited method catches its own
        /// exceptions, so failures there do not escape this void method.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            ActivateBusyDelayed();
            try
            {
                // A missing or null entry fails on the next statement and lands in the general
                // catch, which shows the connection-error handling.
                userDetails = (UserDetailsDTO)parameters["UserDetails"];

                // Flattened across all of the user's system roles; a permission granted by two
                // roles appears twice, which is harmless because only Any is used on it.
                var userDetailsPermissions = userDetails.User.SystemRoles
                    .SelectMany(x => x.Permissions);

                foreach (var permissionGroup in Permissions)
                {
                    // A group is switched on if the user holds any permission in it. For example,
                    // a role holding only one type in group G switches G on and ticks only that
                    // type. Unmatched groups keep the off, unticked state from construction;
                    // nothing here switches anything off.
                    if (userDetailsPermissions.Any(x => x.Group == permissionGroup.Key.PermissionGroup))
                    {
                        permissionGroup.Key.IsEnabled = true;

                        foreach (var permission in permissionGroup)
                        {
                            if (userDetailsPermissions.Any(x => x.Group == permissionGroup.Key.PermissionGroup && x.Type == permission.PermissionType))
                            {
                                permission.Permitted = true;
                            }
                        }
                    }
                }

                // The list instance itself is unchanged, so the binding is told explicitly to
                // re-read it.
                RaisePropertyChanged(nameof(Permissions));
                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                // Here, unlike on save, a ForbiddenException sends the user to UserLoggedOutPage
                // instead of showing a message.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        private void InitializePermissions()
        {
            // Each group key gets one PermissionTypeGroupViewModel shared by all its permission
            // view models. After flattening, GroupBy regroups on that shared instance, so each
            // grouping's Key is the group view model.
            var permissions = DefaultPermissionConstants.DefaultPermissionGrouping
                .SelectMany(permissionGroup =>
                {
                    // Off and unticked until the user's permissions switch them on (HandleOnNavigatedToAsync).
                    var group = new PermissionTypeGroupViewModel(permissionGroup.Key, PermissionGroupPropertyChanged, false);
                    return permissionGroup.Value
                        .Select(permission => new PermissionTypeViewModel(permission, PermissionPropertyChanged, isEnabled: false, permitted: false, permissionGroup: group))
                        .ToList();
                })
                .GroupBy(permissions => permissions.PermissionGroup);

            Permissions = permissions.ToList();
        }

        private void PermissionGroupPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is PermissionTypeGroupViewModel permissionGroup)
            {
                // The null check covers Permissions not yet being assigned, which is the case
                // while InitializePermissions is still building it.
                var permissions = Permissions?
                    .First(currentPermissionGroup => currentPermissionGroup.Key.PermissionGroup == permissionGroup.PermissionGroup);

                if (permissions == null) return;

                foreach (var permissionType in permissions)
                {
                    // Switching a group off disables and unticks all its permissions. Switching it
                    // on only re-enables them and leaves each one unticked until chosen.
                    permissionType.IsEnabled = permissionGroup.IsEnabled;
                    if (!permissionGroup.IsEnabled)
                    {
                        permissionType.Permitted = permissionGroup.IsEnabled;
                    }
                }
            }
        }

        /// <summary>
        /// Any change on a permission re-evaluates CanSave.
        /// </summary>
        private void PermissionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((ICommandAdapter)SaveCommand).RaiseCanExecuteChanged();
        }

        private bool CanSave()
        {
            // True if at least one switched-on group has a permission that is both enabled and
            // ticked. With every group off, this is false and Save stays disabled.
            return Permissions.Exists(permission => permission.Key.IsEnabled &&
            (permission.Any(p => p.IsEnabled && p.Permitted)));
        }

        private async Task SaveAndNavigateBackAsync()
        {
            ActivateBusyDelayed();
            try
            {
                // Navigation back happens only after the save and reload succeed; on failure the
                // page stays open with the user's edits.
                await SaveAsync().ConfigureAwait(true);
                DeactivateBusyDelayed();
                await GoBackAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                // A ForbiddenException on save only shows a message and keeps the session, unlike
                // the one during navigation.
                await userInteractionService.DisplayErrorAsync(
                    Translations.ProhibitedTitle,
                    Translations.ProhibitedModifyUserMessage).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        private async Task SaveAsync()
        {
            logger.LogInformation(TrackableEvent.StartedEditingUserPermissions.ToString(), "EditPermissionsPage", "Page");

            var user = userDetails.User.UserId;
            var role = userDetails.UserRole;
            // With no current system, .Value throws and the exception is reported through the
            // general catch in SaveAndNavigateBackAsync.
            var system = appState.CurrentSystemId.Value;
            var permissions = Converter.ToDTOs(Permissions);

            // The role is sent back unchanged; only the permissions are edited on this page.
            var userSystemProfile = new UserSystemPermissionDTO
            {
                Permissions = permissions,
                UserRole = role
            };

            await UserClient.UpdateUserPermissionsForCurrentSystemAsync(
                user,
                system,
                userSystemProfile
            ).ConfigureAwait(true);

            logger.LogInformation(TrackableEvent.UserPermissionsEdited.ToString(), "EditPermissionsPage", "Page");

            // Reloaded so the previous page receives the server's state rather than the details it
            // originally passed in.
            userDetails = await UserClient.GetDetailsForUserAsync(user).ConfigureAwait(true);
        }

        private async Task GoBackAsync()
        {
            // Detaches PermissionPropertyChanged from every permission view model before leaving;
            // the group handlers stay attached.
            foreach (var permissionGroup in Permissions.SelectMany(p => p))
                permissionGroup.PropertyChanged -= PermissionPropertyChanged;
            var navigationParameters = new NavigationParameters
            {
                { "UserDetails", userDetails }
            };
            await NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Recomputed on each read from the number of groups, not the number of permissions.
        /// </summary>
        public int PermissionsCollectionViewHeight => CalculatePermissionsCollectionViewHeight();
        public List<IGrouping<PermissionTypeGroupViewModel, PermissionTypeViewModel>> Permissions { get; private set; }
        public ICommand SaveCommand { get; }
        public ICommand BackCommand { get; }

        /// <summary>
        /// A fixed height per group, chosen by platform. For example, 5 groups give 800 on Android
        /// and 750 on iOS; any other platform gets 0.
        /// </summary>
        private int CalculatePermissionsCollectionViewHeight()
        {
            var count = 0;
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case "Android":
                    count = Permissions.Count * 160;
                    break;
                case "iOS":
                    count = Permissions.Count * 150;
                    break;
                default:
                    break;
            }
            return count;
        }
    }
}
