/*
 * Loads every user's time-schedule assignment, shows the users as a filterable list of selectable
 * items, and saves the selected user ids. Loading runs on navigation and on refresh, and each load
 * replaces the list component with a new one. Each visible item gets a property-changed handler,
 * so toggling a selection re-evaluates whether Save can run. After a successful save it publishes
 * a schedule-changed event, starts a device-rules update without waiting, and navigates back. A
 * forbidden error sends the user to the logged-out page, and any other error goes to the
 * connection-error handler.
 */
#nullable enable
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    public class AssignUsersToTimeScheduleDetailsPageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleClientProvider;
        private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider;
        private readonly IEventAggregator eventAggregator;
        private FilterableCollectionComponentViewModel<AssignUserToTimeScheduleDetailViewModel>? filteredUsersViewModel;

        private ITimeScheduleServiceClient TimeScheduleClient => timeScheduleClientProvider.ServiceClient;
        private IDeviceRulesServiceClient DeviceRulesService => deviceRulesServiceProvider.ServiceClient;

        public FilterableCollectionComponentViewModel<AssignUserToTimeScheduleDetailViewModel>? FilteredUsersViewModel
        {
            get => filteredUsersViewModel;
            set => SetProperty(ref filteredUsersViewModel, value);
        }

        /// <summary>
        /// Compares each item with its stored flag: with three items and one toggled this is true,
        /// and toggling that item back makes it false again. Before any list is loaded the null
        /// chain makes it false.
        /// </summary>
        public bool IsSaveButtonEnabled => FilteredUsersViewModel?.Collection?.Any(userViewModel => userViewModel.TimeScheduleUserAssignment.IsTimeScheduleAssigned != userViewModel.IsSelected) ?? default;

        public ICommandAdapter RefreshCommand { get; }

        public ICommandAdapter SaveCommand { get; }

        public AssignUsersToTimeScheduleDetailsPageViewModel(IBaseServices baseServices,
                                                             IUserInteractionService userInteractionService,
                                                             IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleClientProvider,
                                                             IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider,
                                                             IEventAggregator eventAggregator)
            : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.timeScheduleClientProvider = timeScheduleClientProvider ?? throw new ArgumentNullException(nameof(timeScheduleClientProvider));
            this.deviceRulesServiceProvider = deviceRulesServiceProvider ?? throw new ArgumentNullException(nameof(deviceRulesServiceProvider));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));

            RefreshCommand = this.CreateCommand(OnRefreshAsync);
            // ObservesProperty re-checks the can-execute state only when IsBusy changes. Selection
            // toggles raise it separately through OnUserItemPropertyChanged.
            SaveCommand = this.CreateCommand(OnSaveAsync, CanExecuteSaveCommand).ObservesProperty(() => IsBusy);
        }

        /// <summary>
        /// Has to be async void to override the void navigation method. LoadUsersAsync catches its
        /// own exceptions, so none escape here.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        public Task HandleOnNavigatedToAsync()
        {
            return LoadUsersAsync();
        }

        private Task OnRefreshAsync()
        {
            return LoadUsersAsync(true);
        }

        /// <summary>
        /// The refresh flag is passed straight to the client: false when loading after navigation
        /// and true from the refresh command.
        /// </summary>
        private async Task LoadUsersAsync(bool refresh = false)
        {
            IsBusy = true;

            try
            {
                // Select is deferred, so the item view models are created when the collection
                // component enumerates the sequence.
                IEnumerable<AssignUserToTimeScheduleDetailViewModel> users = (await TimeScheduleClient.GetTimeScheduleAssignmentsAsync(refresh).ConfigureAwait(true))
                                                                                                   .Select(timeScheduleUserAssignment => new AssignUserToTimeScheduleDetailViewModel(timeScheduleUserAssignment));
                // The callback re-registers handlers on the filtered items, and the component
                // decides when it runs. Assigning the property raises a change notification for
                // the new component.
                FilteredUsersViewModel = new FilterableCollectionComponentViewModel<AssignUserToTimeScheduleDetailViewModel>(users, FilterUser, () => RegisterPropertyChangedForAllVisibleUserViewModels());
                // Registers handlers at once for the initially filtered items, without waiting for
                // the callback.
                RegisterPropertyChangedForAllVisibleUserViewModels();

                // Both the success path and each failure path clear the busy state before doing
                // anything else.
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

        private async Task OnSaveAsync()
        {
            IsBusy = true;

            try
            {
                // Sends every selected id, not only the changed ones. The null-forgiving operator
                // relies on a list already being loaded, which CanExecuteSaveCommand ensures,
                // because IsSaveButtonEnabled is false while FilteredUsersViewModel is null.
                IEnumerable<Guid> assignedUserIds = FilteredUsersViewModel!.Collection.Where(userViewModel => userViewModel.IsSelected)
                                                                        .Select(timeScheduleUserAssignment => timeScheduleUserAssignment.TimeScheduleUserAssignment.UserId);
                AssignTimeScheduleDTO assignTimeScheduleDTO = new AssignTimeScheduleDTO { AssignedUserIds = assignedUserIds };

                await TimeScheduleClient.AssignUsersToTimeScheduleAsync(assignTimeScheduleDTO).ConfigureAwait(true);
                // Published only after the server call has returned, so listeners react to a
                // stored change.
                eventAggregator.GetEvent<TimeScheduleChangedEvent>().Publish();

                // Not awaited, and the empty handler swallows its errors, so a failure here
                // neither shows an error nor blocks navigation back.
                DeviceRulesService.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget((ex) => { });

                DeactivateBusyDelayed();

                await NavigationService.GoBackAsync().ConfigureAwait(true);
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

        /// <summary>
        /// Save requires at least one changed selection and no load or save in progress.
        /// </summary>
        private bool CanExecuteSaveCommand()
        {
            return IsSaveButtonEnabled && !IsBusy;
        }

        private bool FilterUser(AssignUserToTimeScheduleDetailViewModel userViewModel, string filterText)
        {
            // Matches the filter text as a culture-aware substring of the user's name.
            return userViewModel.TimeScheduleUserAssignment.Name.ContainsSubstringCultureAware(filterText);
        }

        private void RegisterPropertyChangedForAllVisibleUserViewModels()
        {
            // Visits only the items that currently pass the filter.
            foreach (AssignUserToTimeScheduleDetailViewModel userItemViewModel in FilteredUsersViewModel!.FilteredCollection)
            {
                // Unsubscribing first keeps exactly one handler per item, even when this runs
                // again for items that were already registered.
                userItemViewModel.PropertyChanged -= OnUserItemPropertyChanged;
                userItemViewModel.PropertyChanged += OnUserItemPropertyChanged;
            }
        }

        private void OnUserItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only selection changes matter, because IsSaveButtonEnabled compares nothing else.
            if (e.PropertyName == nameof(AssignUserToTimeScheduleDetailViewModel.IsSelected))
            {
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
