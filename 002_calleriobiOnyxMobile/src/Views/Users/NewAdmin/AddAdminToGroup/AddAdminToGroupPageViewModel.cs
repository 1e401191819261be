/*
 * Runs the new-admin wizard step where the admin is assigned to exactly one group. On navigation
 * it fetches the current system's group overviews, wraps each in a GroupOverviewViewModel, and
 * builds a filterable collection plus a fresh selection component. If the wizard already holds a
 * group from an earlier pass, that group is reselected. FilterGroups keeps the selected group
 * visible and sets the IsSelected flags, and FilteredGroupsChanged reads the selection back from
 * those flags. The forward step is enabled only while a group is selected, and going forward hands
 * that group's Id to the wizard.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Shared.Models.DTO.Group;
using callerio.biOnyx.Mobile.Common.Commands;
using Prism.Navigation;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Mobile.Common.ViewModels;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.AddAdminToGroup
{
    public class AddAdminToGroupPageViewModel : WizardStepPageViewModel
    {
        #region Fields

        /// <summary>
        /// GroupClient reads the provider's ServiceClient on every access instead of keeping one
        /// client instance.
        /// </summary>
        private readonly IServiceClientProvider<IGroupServiceClient> groupClientProvider;
        private readonly IUserInteractionService userInteractionService;
        /// <summary>
        /// Shared wizard state: it is read for a group chosen earlier and is given the final choice
        /// in GoForwardAsync.
        /// </summary>
        private readonly INewAdminWizard adminWizard;

        /// <summary>
        /// Both components are replaced on every load, so their setters go through SetProperty to
        /// notify bindings.
        /// </summary>
        private FilterableCollectionComponentViewModel<GroupOverviewViewModel> filteredGroupsViewModel;
        private SelectedItemComponentViewModel<GroupOverviewViewModel> selectedItemComponentViewModel;

        #endregion

        #region Properties

        private IGroupServiceClient GroupClient => groupClientProvider.ServiceClient;

        public FilterableCollectionComponentViewModel<GroupOverviewViewModel> FilteredGroupsViewModel
        {
            get => filteredGroupsViewModel;
            private set => SetProperty(ref filteredGroupsViewModel, value);
        }

        public SelectedItemComponentViewModel<GroupOverviewViewModel> SelectedItemComponentViewModel
        {
            get => selectedItemComponentViewModel;
            set => SetProperty(ref selectedItemComponentViewModel, value);
        }

        public ICommand RefreshCommand { get; set; }

        #endregion

        #region Constructors

        public AddAdminToGroupPageViewModel(IServiceClientProvider<IGroupServiceClient> groupClientProvider,
                                            IUserInteractionService userInteractionService,
                                            INewAdminWizard adminWizard,
                                            IBaseServices baseServices,
                                            ILogger<AddAdminToGroupPageViewModel> logger)
                                            : base(baseServices)
        {
            this.groupClientProvider = groupClientProvider ?? throw new ArgumentNullException(nameof(groupClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.adminWizard = adminWizard ?? throw new ArgumentNullException(nameof(adminWizard));

            // Reloads the groups and rebuilds the selection the same way navigation does, then
            // clears the busy state.
            RefreshCommand = this.CreateCommand(async () =>
            {
                await LoadGroupsAndInitializeSelectedItemAsync().ConfigureAwait(true);
                DeactivateBusyDelayed();
            });
        }

        #endregion

        #region Event handlers

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync()
        {
            // The busy state is turned on before loading, and every branch below turns it off
            // before navigating or showing a dialog.
            ActivateBusyDelayed();

            try
            {
                await LoadGroupsAndInitializeSelectedItemAsync().ConfigureAwait(true);
                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                // A ForbiddenException from the service ends this step on the logged-out page. Any
                // other failure is shown as a connection error.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // The handler is detached on leaving so the selection component no longer calls back
            // into this page.
            if (SelectedItemComponentViewModel != null)
            {
                SelectedItemComponentViewModel.SelectedItemChanged -= OnSelectedItemChanged;
            }
        }

        #endregion

        #region Methods

        private async Task LoadGroupsAndInitializeSelectedItemAsync()
        {
            if (SelectedItemComponentViewModel != null)
            {
                // The old component is detached before it is replaced; otherwise it keeps a
                // reference to this handler.
                SelectedItemComponentViewModel.SelectedItemChanged -= OnSelectedItemChanged;
            }

            await LoadGroupsAsync().ConfigureAwait(true);

            // A new component is created each load so the selection refers to the freshly created
            // group wrappers.
            SelectedItemComponentViewModel = new SelectedItemComponentViewModel<GroupOverviewViewModel>();
            SelectedItemComponentViewModel.SelectedItemChanged += OnSelectedItemChanged;

            // A GroupId of 0 means nothing was chosen yet. With a GroupId of 7 from an earlier
            // pass, the group whose Id is 7 is selected. Single needs exactly one match and throws
            // otherwise.
            if (adminWizard.AdminStepResult != null
                && adminWizard.AdminStepResult.GroupId != 0)
            {
                SelectedItemComponentViewModel.SelectedItem = FilteredGroupsViewModel.FilteredCollection.Single(group => group.Group.Id == adminWizard.AdminStepResult.GroupId);
            }
            else
            {
                // With nothing selected, this refresh makes the forward command re-evaluate
                // CanGoForward, which now returns false.
                StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task LoadGroupsAsync()
        {
            // Select is deferred, so the wrappers are created only when the collection component
            // enumerates the groups.
            var groups = (await GroupClient.GetGroupOverviewForCurrentSystemAsync()
                                           .ConfigureAwait(true))
                                           .Select(overview => new GroupOverviewViewModel(overview));

            FilteredGroupsViewModel = new FilterableCollectionComponentViewModel<GroupOverviewViewModel>(groups, FilterGroups, FilteredGroupsChanged);
        }

        private bool FilterGroups(GroupOverviewViewModel groupOverviewViewModel, String filterText)
        {
            bool satisfiesFilter = groupOverviewViewModel.Group.Name.ContainsSubstringCultureAware(filterText);

            // IsSelected is rewritten on each item every time the filter runs, so the flag follows
            // the current selection by Id.
            if(groupOverviewViewModel.Group.Id == SelectedItemComponentViewModel.SelectedItem?.Group.Id)
            {
                groupOverviewViewModel.IsSelected = true;
            }
            else
            {
                groupOverviewViewModel.IsSelected = false;
            }

            // The selected group always passes. With filter "adm", a selected group named "Sales"
            // stays listed while other non-matching groups are hidden.
            return satisfiesFilter || groupOverviewViewModel.IsSelected;
        }

        private void FilteredGroupsChanged()
        {
            // The selection is rebuilt from the IsSelected flags that FilterGroups set. It becomes
            // null when no item is flagged, which disables the forward step.
            SelectedItemComponentViewModel.SelectedItem = FilteredGroupsViewModel?.FilteredCollection?.SingleOrDefault(group => group.IsSelected);
        }

        internal override bool CanGoForward(object payload)
        {
            // GoForwardAsync relies on this check to dereference SelectedItem without a null test.
            return SelectedItemComponentViewModel?.SelectedItem != null;
        }

        internal void OnSelectedItemChanged(object sender, GroupOverviewViewModel selectedViewModel)
        {
            // Any selection change makes the forward command re-query CanGoForward.
            StepForwardCommand.RaiseCanExecuteChanged();
        }

        internal override async Task GoForwardAsync(object payload)
        {
            // BackNavigationPath is passed to the wizard and points back to the dashboard's user
            // overview tab.
            NavigationParameters finishedNavigationParameters = new NavigationParameters() { { "BackNavigationPath", "/DashboardMainPage?selectedTab=UserOverviewPage" } };
            // The wizard receives the chosen group Id and returns the navigation target that
            // follows this step.
            WizardNavigationResult wizardNavigationResult = adminWizard.FinishedAddGroup(SelectedItemComponentViewModel.SelectedItem.Group.Id, finishedNavigationParameters);
            await NavigationService.NavigateAsync(wizardNavigationResult).ConfigureAwait(true);
        }

        #endregion
    }
}
