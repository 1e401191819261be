/*
 * Lists the admin users of the current system so one can be chosen and passed on to the next page.
 * InitializeAsync requests the current user through an exception helper that receives the
 * navigation and interaction services. Each navigation to the page, and each refresh command, runs
 * LoadAminsAsync. LoadAminsAsync fetches the user overview, keeps only users with the Admin role
 * and wraps each one for selection. The continue command sends the selected user's DTO to
 * "NotifyAdminPage" under the "SelectedAdmin" key.
 */
namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using callerio.biOnyx.Mobile.Common.Commands;
    using callerio.biOnyx.Mobile.Common.Errors;
    using callerio.biOnyx.Mobile.Common.PageViewModels;
    using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
    using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
    using callerio.biOnyx.Mobile.Core.Services.Common;
    using callerio.biOnyx.Mobile.Core.Services.User;
    using callerio.biOnyx.Mobile.Core.UserInteraction;
    using callerio.biOnyx.Shared.Models.DTO.User;
    using Microsoft.Extensions.Logging;
    using Prism.Navigation;

    public class SelectAdminUserPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<SelectAdminUserPageViewModel> logger;

        private List<SelectedUserViewModel> selectedUsers;
        private SelectedUserViewModel selectedUser;
        private bool isRefreshing;
        /// <summary>
        /// Set by the SelectedUser setter and never reset in this class.
        /// </summary>
        private bool hasSelectedItem;

        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        public bool IsRefreshing
        {
            get => this.isRefreshing;
            set => this.SetProperty(ref this.isRefreshing, value);
        }

        public bool HasSelectedItem
        {
            get => this.hasSelectedItem;
            set => this.SetProperty(ref this.hasSelectedItem, value);
        }

        public List<SelectedUserViewModel> SelectedUsers { get => this.selectedUsers; set => this.SetProperty(ref this.selectedUsers, value); }

        /// <summary>
        /// Any assignment marks HasSelectedItem true, whatever value is assigned.
        /// </summary>
        public SelectedUserViewModel SelectedUser { get => this.selectedUser; set { this.SetProperty(ref this.selectedUser, value); this.HasSelectedItem = true; } }

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// CreateCommand runs on every read of this property, so each read yields a new command
        /// instance, unlike RefreshCommand, which is built once in the constructor.
        /// </summary>
        public ICommand ContinueCommand => this.CreateCommand(this.OnContinueAsync);

        public SelectAdminUserPageViewModel(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<SelectAdminUserPageViewModel> logger)
            : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.RefreshCommand = this.CreateCommand(this.LoadAminsAsync);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await this.SetCurrentUserAsync().ConfigureAwait(true);
        }

        private async Task SetCurrentUserAsync()
        {
            // The returned user is not kept here; the call goes through the helper so failures are
            // handled with the navigation and user-interaction services passed to it.
            await ExceptionHelper.HandleForbiddenAndShowDataAccessErrorOnExceptionAsync(
                async () =>
                await this.UserClient.GetCurrentUserAsync(refresh: false).ConfigureAwait(true),
                this.NavigationService,
                this.userInteractionService).ConfigureAwait(true);
        }

        /// <summary>
        /// LoadAminsAsync catches every exception thrown in its try block, so those do not escape
        /// this async void override.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await this.HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync()
        {
            this.logger.LogDebug("enter SelectAdminUserPageViewModel");
            await this.LoadAminsAsync().ConfigureAwait(true);
        }

        private async Task LoadAminsAsync()
        {
            try
            {
                var usersOverviewDto = await this.UserClient.GetUserOverviewForCurrentSystemAsync().ConfigureAwait(true);
                // A null overview yields an empty list rather than null, so bound views always
                // receive a list.
                if (usersOverviewDto != null)
                {
                    // Example: an overview of three users with one Admin produces a list of one
                    // wrapper; other roles are dropped.
                    this.SelectedUsers = usersOverviewDto.Where(u => u.UserRole == UserRole.Admin)
                        .Select(userOverviewDto => new SelectedUserViewModel(userOverviewDto)).ToList();
                }
                else
                {
                    this.SelectedUsers = new List<SelectedUserViewModel>();
                }

                // Each path, success or failure, turns off the busy state before any navigation or
                // dialog runs.
                this.DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                this.DeactivateBusyDelayed();
                // A forbidden response sends the user to "UserLoggedOutPage" instead of showing an
                // error.
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this.DeactivateBusyDelayed();
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
            finally
            {
                // Resetting in finally stops the refresh indicator on every outcome, including the
                // error paths.
                this.IsRefreshing = false;
            }
        }

        private async Task OnContinueAsync()
        {
            // SelectedUser must be set before this runs, because its User is read to build the
            // parameters.
            var navigationParams = new NavigationParameters
            {
                { "SelectedAdmin", this.SelectedUser.User },
            };

            await this.NavigationService.NavigateAsync("NotifyAdminPage", navigationParams).ConfigureAwait(true);
        }
    }
}
