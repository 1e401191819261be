/*
 * View model for a settings page where the current user turns access logging on or off and deletes
 * the access logs of the current system. InitializeAsync loads the user without forcing a refresh,
 * copies its access-log flag into ShowAccessLogs, and only then creates the toggle command. Each
 * toggle sends the switch's value to the server, then reloads the user with a forced refresh. The
 * delete command runs only after the user confirms a dialog. CanNavigate clears the toggle command
 * before the page is left.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Settings.AccessLogs
{
    public class AccessLogsSettingsPageViewModel : PageViewModel, IInitializeAsync, IConfirmNavigation
    {
        bool showAccessLogs;
        public bool ShowAccessLogs
        {
            get
            {
                return showAccessLogs;
            }
            set
            {
                SetProperty(ref showAccessLogs, value);
            }
        }

        /// <summary>
        /// Set by InitializeAsync and replaced after each toggle; the toggle handler reads its
        /// UserId, so it must be loaded before that handler runs.
        /// </summary>
        UserDTO CurrentUser;

        private readonly IUserInteractionService userInteractionService;
        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;

        ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;
        IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public AccessLogsSettingsPageViewModel(IBaseServices baseServices, IServiceClientProvider<IUserServiceClient> userServiceClientProvider, IServiceClientProvider<ISystemServiceClient> systemClientProvider, IAppStateService appStateService, IUserInteractionService userInteractionService) :
            base(baseServices)
        {
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.userClientProvider = userServiceClientProvider ?? throw new ArgumentNullException(nameof(userServiceClientProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        }

        /// <summary>
        /// The expression body builds a new command on every read of this property.
        /// </summary>
        public ICommand DeleteAllAccessPointsCommand => LoadingCommand(OnDeleteAllAccessPointsAsync);

        async Task OnDeleteAllAccessPointsAsync()
        {
            var result = await userInteractionService.DisplayDialogAsync(
                    Translations.DeleteAccessLogsQuestionTitle,
                    Translations.DeleteAccessLogsQuestionMessage,
                    Translations.Delete,
                    Translations.Cancel)
                .ConfigureAwait(true);

            // A false result, from the Cancel choice, leaves the logs untouched.
            if (result)
            {
                // The null-forgiving Value read throws InvalidOperationException when no current
                // system id is set.
                await SystemClient.DeleteAccessLogsForSystemAsync(appStateService.GetCurrentSystemId()!.Value).ConfigureAwait(true);
            }
        }


        /// <summary>
        /// Stays null until InitializeAsync has set ShowAccessLogs, and is set back to null by
        /// CanNavigate.
        /// </summary>
        ICommand showAccessLogsToggledCommand;
        public ICommand ShowAccessLogsToggledCommand
        {
            get
            {
                return showAccessLogsToggledCommand;
            }
            set
            {
                SetProperty(ref showAccessLogsToggledCommand, value);
            }
        }

        async Task OnShowAccessLogsToggledAsync(ToggledEventArgs toggledEventArgs)
        {
            // Only IsAccessLogEnabled is filled in, so switching off sends IsAccessLogEnabled =
            // false for this user.
            var updateEntity = new CreateOrUpdateUserDTO
            {
                IsAccessLogEnabled = toggledEventArgs.Value
            };

            var userId = CurrentUser.UserId;
            await UserClient.UpdateAdminUserAsync(userId, updateEntity).ConfigureAwait(true);

            // refresh is true here so CurrentUser picks up the value just saved rather than the
            // earlier one.
            var userData = await UserClient.GetCurrentUserAsync(refresh: true).ConfigureAwait(true);
            CurrentUser = userData;
        }

        public bool CanNavigate(INavigationParameters parameters)
        {
            // Always returns true, so leaving is never blocked; the command is dropped before the
            // page goes.
            this.ShowAccessLogsToggledCommand = null;
            return true;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            var userData = await UserClient.GetCurrentUserAsync(refresh: false).ConfigureAwait(true);
            CurrentUser = userData;
            ShowAccessLogs = CurrentUser.IsAccessLogEnabled;

            // Created last, after ShowAccessLogs already holds the loaded value.
            ShowAccessLogsToggledCommand = LoadingCommand<ToggledEventArgs>(OnShowAccessLogsToggledAsync);
        }
    }
}
