/*
 * Drives the new-user wizard page where the user is assigned to one group before being created. On
 * each navigation or refresh it loads the current system's groups into a filterable collection,
 * builds a fresh selection component, and preselects the group the wizard already holds. The
 * forward step is enabled only while a group is selected. Going forward records that group in the
 * wizard, creates the user with role User, and navigates to whatever route the wizard returns for
 * success or failure. The selection-changed handler is detached before each reload and on leaving
 * the page, so replaced components stop updating the forward command.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.Group;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.AddToGroup
{
    public class AddToGroupPageViewModel : WizardStepPageViewModel
    {
        private readonly IServiceClientProvider<IGroupServiceClient> groupClientProvider;

        private readonly INewUserWizard newUserWizard;

        private readonly IServiceClientProvider<INewUserService> newUserServiceProvider;

        private readonly IUserInteractionService userInteractionService;

        private string addUserText;

        private FilterableCollectionComponentViewModel<GroupOverviewViewModel> filteredGroupsViewModel;

        private SelectedItemComponentViewModel<GroupOverviewViewModel> selectedItemComponentViewModel;

        public AddToGroupPageViewModel(
            IServiceClientProvider<IGroupServiceClient> groupClientProvider,
            INewUserWizard newUserWizard,
            IServiceClientProvider<INewUserService> newUserServiceProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<AddToGroupPageViewModel> logger)
            : base(baseServices)
        {
            this.groupClientProvider =
                groupClientProvider ?? throw new ArgumentNullException(nameof(groupClientProvider));

            this.userInteractionService =
                userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));

            this.newUserServiceProvider =
                newUserServiceProvider ?? throw new ArgumentNullException(nameof(newUserServiceProvider));

            // Refresh repeats the load that navigation performs, then calls DeactivateBusyDelayed.
            // Unlike HandleOnNavigatedToAsync, it has no catch here.
            this.RefreshCommand = this.CreateCommand(
                async () =>
                {
                    await this.LoadGroupsAndInitializeSelectedItemAsync().ConfigureAwait(true);

                    this.DeactivateBusyDelayed();
                });
        }

        public FilterableCollectionComponentViewModel<GroupOverviewViewModel> FilteredGroupsViewModel
        {
            get => filteredGroupsViewModel;
            private set => this.SetProperty(ref filteredGroupsViewModel, value);
        }

        public SelectedItemComponentViewModel<GroupOverviewViewModel> SelectedItemComponentViewModel
        {
            get => selectedItemComponentViewModel;
            set => SetProperty(ref selectedItemComponentViewModel, value);
        }

        public string AddUserText
        {
            get => addUserText;
            set => SetProperty(ref addUserText, value);
        }

        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Both client properties read ServiceClient from the provider on every access instead of
        /// caching it.
        /// </summary>
        private IGroupServiceClient GroupClient => groupClientProvider.ServiceClient;

        private INewUserService NewUserService => newUserServiceProvider.ServiceClient;

        /// <summary>
        /// OnNavigatedTo is async void, so its errors cannot reach a caller;
        /// HandleOnNavigatedToAsync catches them itself.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await this.HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Busy is deactivated on every path. ForbiddenException sends the user to the logged-out
        /// page, and any other error, including a failed preselection, is shown as a connection
        /// error.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync()
        {
            try
            {
                // The name entered in the wizard's user step fills the translated format string.
                AddUserText = string.Format(Translations.AddUserToGroupDetails, newUserWizard.UserStepResult.Name);
                await LoadGroupsAndInitializeSelectedItemAsync().ConfigureAwait(true);

                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            if (SelectedItemComponentViewModel != null)
            {
                SelectedItemComponentViewModel.SelectedItemChanged -= OnSelectedItemChanged;
            }
        }

        private async Task LoadGroupsAndInitializeSelectedItemAsync()
        {
            // The old component's handler is removed before the component is replaced, so it
            // cannot keep raising CanExecuteChanged.
            if (SelectedItemComponentViewModel != null)
            {
                SelectedItemComponentViewModel.SelectedItemChanged -= OnSelectedItemChanged;
            }

            await LoadGroupsAsync().ConfigureAwait(true);

            SelectedItemComponentViewModel = new SelectedItemComponentViewModel<GroupOverviewViewModel>();
            SelectedItemComponentViewModel.SelectedItemChanged += OnSelectedItemChanged;

            // A GroupId of 0 means no group has been chosen yet. Single requires exactly one
            // loaded group with that id and throws otherwise.
            if (newUserWizard.GroupId != 0)
            {
                SelectedItemComponentViewModel.SelectedItem = FilteredGroupsViewModel.FilteredCollection.Single(
                    group => group.Group.Id == newUserWizard.GroupId);
            }
            else
            {
                // With nothing preselected, the forward command re-evaluates CanGoForward against
                // the new, empty selection.
                StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task LoadGroupsAsync()
        {
            // Select is deferred, so GroupOverviewViewModel instances are created whenever the
            // component enumerates groups.
            var groups = (await GroupClient.GetGroupOverviewForCurrentSystemAsync().ConfigureAwait(true)).Select(
                overview => new GroupOverviewViewModel(overview));

            FilteredGroupsViewModel =
                new FilterableCollectionComponentViewModel<GroupOverviewViewModel>(
                    groups,
                    FilterGroups,
                    FilteredGroupsChanged);
        }

        /// <summary>
        /// Besides deciding visibility, the filter keeps IsSelected in sync with the current
        /// selection. A group is shown if its name contains the filter text (culture-aware) or if
        /// it is the selected one. Example: with filter "abc" and group "Sales" (id 5) selected,
        /// Sales stays listed with IsSelected true, while an unselected "Marketing" is hidden.
        /// </summary>
        private bool FilterGroups(GroupOverviewViewModel groupOverviewViewModel, string filterText)
        {
            var showGroup = groupOverviewViewModel.Group.Name.ContainsSubstringCultureAware(filterText);

            if (groupOverviewViewModel.Group.Id == SelectedItemComponentViewModel.SelectedItem?.Group.Id)
            {
                groupOverviewViewModel.IsSelected = true;
            }
            else
            {
                groupOverviewViewModel.IsSelected = false;
            }

            return showGroup || groupOverviewViewModel.IsSelected;
        }

        /// <summary>
        /// After refiltering, the selection is read back from the IsSelected flags. SingleOrDefault
        /// yields null when no visible group is flagged and throws if more than one is.
        /// </summary>
        private void FilteredGroupsChanged()
        {
            SelectedItemComponentViewModel.SelectedItem =
                FilteredGroupsViewModel?.FilteredCollection?.SingleOrDefault(group => group.IsSelected);
        }

        /// <inherit/>
        internal override bool CanGoForward(object payload)
        {
            // The forward step needs a selected group; it is false while the selection component
            // is null.
            return SelectedItemComponentViewModel?.SelectedItem != null;
        }

        /// <summary>
        /// The sender and the new item are not used; a change only asks the forward command to
        /// recheck CanGoForward.
        /// </summary>
        internal void OnSelectedItemChanged(object sender, GroupOverviewViewModel selectedViewModel)
        {
            StepForwardCommand.RaiseCanExecuteChanged();
        }

        /// <inherit/>
        internal override async Task GoForwardAsync(object payload)
        {
            // IsBusy is cleared on both the success and the error path. Errors that escape
            // SetGroupDataAndNavigateNextPageAsync, such as from navigation, are shown as a
            // save-user error.
            IsBusy = true;

            try
            {
                await SetGroupDataAndNavigateNextPageAsync().ConfigureAwait(true);
                IsBusy = false;
            }
            catch (Exception e)
            {
                IsBusy = false;
                await userInteractionService.DisplayErrorAsync(
                    Translations.SaveUserErrorTitle,
                    Translations.SaveUserErrorMessage,
                    e).ConfigureAwait(true);
            }
        }

        private async Task SetGroupDataAndNavigateNextPageAsync()
        {
            // The group id must reach the wizard first, because the create call below reads
            // newUserWizard.GroupId.
            newUserWizard.CompleteAddGroupStep(SelectedItemComponentViewModel.SelectedItem.Group.Id);
            var userCreated = true;
            Guid? newUserId = null;

            // Any exception from user creation is swallowed here. It leaves userCreated false and
            // newUserId null, and the wizard's CreatedNewUser chooses the route for that outcome.
            try
            {
                var newUserGuid = await NewUserService.CreateNewUserAsync(
                    newUserWizard.UserStepResult,
                    UserRole.User,
                    newUserWizard.GroupId).ConfigureAwait(true);

                newUserId = newUserGuid;
            }
            catch
            {
                userCreated = false;
            }

            var result =
                newUserWizard.CreatedNewUser(userCreated, newUserId);

            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
    }
}
