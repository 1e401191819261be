/*
 * Shows the access points of the current system as a filterable list on a dashboard tab. On first
 * activation it loads the current user, and that user must be set before any reload does real
 * work. Each reload (tab activation, a "ForceReload" navigation or the refresh command) works out
 * the add and manage permissions, fetches the overview DTOs, wraps them in item view models and
 * replaces the filterable collection only when the set appears to have changed. While IsBusy turns
 * true, the list shows four placeholder items instead. Tapping an item opens the detail page only
 * if managing was permitted at the last reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Permissions;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.Services.User;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Views.Dashboard.Components;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.AccessPointOverview
{
    public class AccessPointOverviewPageViewModel : TabViewModel
    {
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAppStateService appStateService;
        private readonly IAddAccessPointWizard addAccessPointWizard;
        private readonly ILogger<AccessPointOverviewPageViewModel> logger;
        private FilterableCollectionComponentViewModel<AccessPointOverviewViewModel> filteredAccessPointsViewModel;
        private UserDTO currentUser;
        private bool isAddAccessPointAllowed;
        /// <summary>
        /// Plain field with no change notification; it is read only by
        /// GoToAccessPointsDetailsAsync, so it stays false until a reload with a known user has
        /// computed permissions.
        /// </summary>
        private bool isEditingAccessPointAllowed;

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        /// <summary>
        /// The setter hands the user to the tab header on every assignment, even when SetProperty
        /// sees no change.
        /// </summary>
        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);
                TabHeaderViewModel.CurrentUser = CurrentUser;
            }
        }

        public bool IsAddAccessPointAllowed
        {
            get => isAddAccessPointAllowed;
            set
            {
                SetProperty(ref isAddAccessPointAllowed, value);
            }
        }

        public FilterableCollectionComponentViewModel<AccessPointOverviewViewModel> FilteredAccessPointsViewModel
        {
            get => filteredAccessPointsViewModel;
            set => SetProperty(ref filteredAccessPointsViewModel, value);
        }

        public ICommand AddAccessPointCommand { get; set; }
        public ICommand RefreshCommand { get; }
        public ICommand GoToAccessPointsDetailsCommand { get; set; }

        public AccessPointOverviewPageViewModel(IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
            TabHeaderComponentViewModel tabHeaderViewModel,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            IAddAccessPointWizard addAccessPointWizard,
            IBaseServices baseServices,
            IRuntimePlatform runtimePlatform,
            ILogger<AccessPointOverviewPageViewModel> logger) : base(baseServices, tabHeaderViewModel, runtimePlatform)
        {
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.addAccessPointWizard = addAccessPointWizard ?? throw new ArgumentNullException(nameof(addAccessPointWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            AddAccessPointCommand = this.CreateCommand(AddAccessPointAsync);
            // Passes true so the overview cache is invalidated and the collection is always
            // rebuilt, unlike a plain tab activation.
            RefreshCommand = this.CreateCommand(async () => await HandleOnNavigatedToAsync(true).ConfigureAwait(true));
            GoToAccessPointsDetailsCommand = this.CreateCommand<AccessPointOverviewViewModel>(GoToAccessPointsDetailsAsync);
        }

        /// <summary>
        /// Exceptions from the user fetch are handled by the helper, which receives the navigation
        /// and interaction services; if the fetch fails, CurrentUser keeps its previous value and
        /// later reloads return early while it is null.
        /// </summary>
        private async Task SetCurrentUserAsync()
        {
            await ExceptionHelper.HandleForbiddenAndShowDataAccessErrorOnExceptionAsync(
                        async () =>
                        {
                            var user = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                            CurrentUser = user;
                        },
                        NavigationService, userInteractionService).ConfigureAwait(true);
        }

        public override async Task InitializeOnFirstActivationAsync()
        {
            await base.InitializeOnFirstActivationAsync().ConfigureAwait(true);
            await SetCurrentUserAsync().ConfigureAwait(true);
        }
        /// <summary>
        /// Reloads on every activation without refresh, so the cached overview may be served and
        /// the list is kept if unchanged.
        /// </summary>
        public override async void TabActivated()
        {
            base.TabActivated();
            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Only a "ForceReload" parameter that is present and true triggers a reload here; a
        /// missing or false value leaves the list untouched.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters != null && parameters.TryGetValue("ForceReload", out bool forceReload) && forceReload)
            {
                await HandleOnNavigatedToAsync(forceReload).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Without a user, both permissions are cleared and nothing is loaded, so the list keeps
        /// whatever it showed before. Permissions are recomputed on each call against
        /// appStateService.CurrentSystemId, so a changed system is reflected in the next reload.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(bool refresh = false)
        {
            logger.LogDebug("enter AccessPointOverviewPage");
            if (CurrentUser == null)
            {
                isEditingAccessPointAllowed = false;
                IsAddAccessPointAllowed = false;
                return;
            }

            // DeactivateBusyDelayed runs on the success path and in both catch branches, so the
            // busy state ends even when loading fails; a ForbiddenException leads to the
            // logged-out page rather than an error dialog.
            try
            {
                IsAddAccessPointAllowed = PermissionHelper.CheckPermissionForUser(CurrentUser, appStateService.CurrentSystemId, PermissionGroupEnum.Systems, PermissionTypeEnum.Systems_AddAP);
                isEditingAccessPointAllowed = PermissionHelper.CheckPermissionForUser(CurrentUser, appStateService.CurrentSystemId, PermissionGroupEnum.Systems, PermissionTypeEnum.Systems_ManageAP);

                await LoadAccessPointsAsync(refresh).ConfigureAwait(true);
                await TabHeaderViewModel.CheckIntegrityAsync().ConfigureAwait(true);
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
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // Only the transition to busy matters: placeholders are shown then, and the real load
            // replaces them later.
            if(args.PropertyName == nameof(IsBusy))
            {
                if(IsBusy)
                {
                    CreateBusyDummyElements();
                }
            }
        }

        private void CreateBusyDummyElements()
        {
            var dummyAPs = new List<AccessPointOverviewViewModel>(4);
            // One shared DTO with zero and empty values backs all four placeholders; only the
            // IsDummy flag sets them apart from real items.
            var dummyOverview = new AccessPointOverviewDTO(0, string.Empty, 0, 0, default, default);

            for (var i = 0; i < 4; i++)
            {
                dummyAPs.Add(new AccessPointOverviewViewModel(dummyOverview, isDummy: true));
            }

            // The filter accepts everything, so typed filter text never hides the placeholders.
            FilteredAccessPointsViewModel = new FilterableCollectionComponentViewModel<AccessPointOverviewViewModel>(dummyAPs, (_, _) => { return true; });
        }

        private async Task LoadAccessPointsAsync(bool refresh)
        {
            //Refreshing visible appears quite an hindrance as everything appears choppy, so don't show busy indicator
            //but shortly invalidate the cache
            if (refresh)
            {
                AccessPointClient.InvalidateOverviewCache();
            }
            // Each DTO becomes exactly one item, so the item count equals the number of access
            // points returned.
            var accessPoints = (await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true))
                                                       .Select(CreateAccessPointOverviewViewModel).ToList();
            SetFilteredAccessPointsViewModelWhenChangedOrEmpty(accessPoints, refresh);
        }

         /// <summary>
         /// Rebuilds when forced, when no collection exists, when it is empty, or when the counts
         /// differ. For example, 3 shown and 4 loaded rebuilds at once. With 3 and 3, the loop
         /// below rebuilds on the first loaded item that is not already present. If all items are
         /// already present, the existing component instance is kept.
         /// </summary>
         private void SetFilteredAccessPointsViewModelWhenChangedOrEmpty(IEnumerable<AccessPointOverviewViewModel> allAccessPoints, bool forceRefresh = false)
        {
            if (forceRefresh || FilteredAccessPointsViewModel?.Collection == null || FilteredAccessPointsViewModel.Collection.Count == 0
                || allAccessPoints.Count() != FilteredAccessPointsViewModel.Collection.Count)
            {
                FilteredAccessPointsViewModel = new FilterableCollectionComponentViewModel<AccessPointOverviewViewModel>(allAccessPoints, FilterAccessPoint);
            }
            else
            {
                // Contains relies on AccessPointOverviewViewModel.Equals. That is why four
                // placeholders never match four real items with the same count (their IsDummy
                // flags differ), so the placeholders are always replaced.
                foreach (AccessPointOverviewViewModel accessPoint in allAccessPoints)
                {
                    if (!FilteredAccessPointsViewModel.Collection.Contains(accessPoint))
                    {
                        FilteredAccessPointsViewModel = new FilterableCollectionComponentViewModel<AccessPointOverviewViewModel>(allAccessPoints, FilterAccessPoint);
                        // One missing item is enough to rebuild the whole collection, so the rest
                        // of the loop is skipped.
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// The filterable component calls this with each item and the current filter text; only the
        /// access point name is searched, using a culture-aware substring match.
        /// </summary>
        private bool FilterAccessPoint(AccessPointOverviewViewModel accessPoint, string filterText)
        {
            return accessPoint.AccessPoint.Name.ContainsSubstringCultureAware(filterText);
        }

        private async Task AddAccessPointAsync()
        {
            // The wizard's start result is passed straight to navigation; this method does not
            // check the add permission itself.
            WizardNavigationResult wizard = addAccessPointWizard.StartAddAccessPoint();
            await NavigationService.NavigateAsync(wizard).ConfigureAwait(true);
        }

        private AccessPointOverviewViewModel CreateAccessPointOverviewViewModel(AccessPointOverviewDTO accessPoint)
        {
            return new AccessPointOverviewViewModel(accessPoint);
        }

        private async Task GoToAccessPointsDetailsAsync(AccessPointOverviewViewModel accessPoint)
        {
            // The decision uses the flag from the last completed reload, not a fresh permission
            // check.
            if (isEditingAccessPointAllowed)
            {
                var navigationParams = new NavigationParameters
                {
                    { "SelectedAccessPointId", accessPoint.AccessPoint.Id }
                };
                await NavigationService.NavigateAsync("AccessPointDetailPage", navigationParams).ConfigureAwait(true);
            }
            else
            {
                await userInteractionService.DisplayDialogAsync(Translations.ProhibitedTitle, Translations.ProhibitedModifyAccessPointsMessage, Translations.Cancel).ConfigureAwait(true);
            }
        }
    }
}
