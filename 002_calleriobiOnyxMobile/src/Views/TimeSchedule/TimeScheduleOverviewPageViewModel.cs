/*
 * Drives the time schedule overview page: it builds two card groups, one for time windows and one
 * for users assigned to the time schedule, and on each navigation to the page loads counts from
 * the time schedule service client to pick which card in each group shows. Each group holds a
 * click card that opens existing entries and a large add card for the first entry; both start
 * hidden, and the count setters make exactly one of them visible. The commands must exist before
 * the groups are built, since each card copies its command reference when it is created. If
 * loading fails, the busy state ends and the page either navigates to the logged-out page on a
 * forbidden response or passes the exception to the user interaction service.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    public class TimeScheduleOverviewPageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleClientProvider;

        /// <summary>
        /// The getter reads the provider on each access instead of caching the client, so every
        /// call uses the client the provider holds at that moment.
        /// </summary>
        private ITimeScheduleServiceClient TimeScheduleClient => this.timeScheduleClientProvider.ServiceClient;

        private GroupedItemsOverviewViewModel groupedItems;

        private GroupedItemViewModel timeScheduleGroup;

        private ListItemViewModel viewExistingTimeWindowsItems;

        private ListItemViewModel createFirstTimeWindowItem;

        private GroupedItemViewModel assignUserToTimeScheduleGroup;

        private ListItemViewModel viewExistingTimeScheduleAssignmentsItem;

        private ListItemViewModel createFirstTimeScheduleAssignmentItem;

        private int numberOfTimeWindows;

        private int numberOfAssignedUsersToTimeSchedule;

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get => this.groupedItems;
            set => this.SetProperty(ref this.groupedItems, value);
        }

        public GroupedItemViewModel TimeScheduleGroup
        {
            get => this.timeScheduleGroup;
            set => this.SetProperty(ref this.timeScheduleGroup, value);
        }

        public ListItemViewModel ViewExistingTimeWindowsItems
        {
            get => this.viewExistingTimeWindowsItems;
            set => this.SetProperty(ref this.viewExistingTimeWindowsItems, value);
        }

        public ListItemViewModel CreateFirstTimeWindowItem
        {
            get => this.createFirstTimeWindowItem;
            set => this.SetProperty(ref this.createFirstTimeWindowItem, value);
        }

        public GroupedItemViewModel AssignUserToTimeScheduleGroup
        {
            get => this.assignUserToTimeScheduleGroup;
            set => this.SetProperty(ref this.assignUserToTimeScheduleGroup, value);
        }

        public ListItemViewModel ViewExistingTimeScheduleAssignmentsItem
        {
            get => this.viewExistingTimeScheduleAssignmentsItem;
            set => this.SetProperty(ref this.viewExistingTimeScheduleAssignmentsItem, value);
        }

        public ListItemViewModel CreateFirstTimeScheduleAssignmentItem
        {
            get => this.createFirstTimeScheduleAssignmentItem;
            set => this.SetProperty(ref this.createFirstTimeScheduleAssignmentItem, value);
        }

        public int NumberOfTimeWindows
        {
            get => this.numberOfTimeWindows;
            set
            {
                // The two time window cards are toggled before the change is raised. A value of 0
                // shows only the add card, and any other value, such as 3 or even a negative
                // number, shows only the click card. The cards are updated even when the value is
                // unchanged. The setter would throw on null cards, which the constructor prevents
                // by building the groups first.
                this.CreateFirstTimeWindowItem.IsVisible = value == 0;
                this.ViewExistingTimeWindowsItems.IsVisible = !this.CreateFirstTimeWindowItem.IsVisible;
                this.SetProperty(ref this.numberOfTimeWindows, value);
            }
        }

        public int NumberOfAssignedUsersToTimeSchedule
        {
            get => this.numberOfAssignedUsersToTimeSchedule;
            set
            {
                // Uses the same rule as NumberOfTimeWindows: 0 shows the add card for the first
                // assignment, and any other count shows the click card for existing assignments.
                this.CreateFirstTimeScheduleAssignmentItem.IsVisible = value == 0;
                this.ViewExistingTimeScheduleAssignmentsItem.IsVisible = !this.CreateFirstTimeScheduleAssignmentItem.IsVisible;
                this.SetProperty(ref this.numberOfAssignedUsersToTimeSchedule, value);
            }
        }

        public ICommand GoToTimeScheduleDetailsCommand { get; set; }

        public ICommand GoToCreateTimeWindowCommand { get; set; }

        public ICommand GoToTimeScheduleAssignmentDetailsCommand { get; set; }

        public TimeScheduleOverviewPageViewModel(IBaseServices baseServices, IUserInteractionService userInteractionService,
            IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleClientProvider)
            : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.timeScheduleClientProvider = timeScheduleClientProvider ?? throw new ArgumentNullException(nameof(timeScheduleClientProvider));

            this.GoToTimeScheduleDetailsCommand = this.CreateCommand(this.GoToTimeScheduleDetailsAsync);
            this.GoToCreateTimeWindowCommand = this.CreateCommand(this.GoToCreateTimeWindowAsync);
            this.GoToTimeScheduleAssignmentDetailsCommand = this.CreateCommand(this.GoToTimeScheduleAssignmentDetailsAsync);

            // This runs after the three commands are created because the cards copy the command
            // references when they are built; in the reverse order every card would hold a null
            // command.
            this.GenerateGroupItems();
        }

        private void GenerateGroupItems()
        {
            this.GenerateTimeWindowGroup();
            this.GenerateAssignTimeScheduleGroup();

            // The time window group comes first in the collection and the assignment group second.
            this.GroupedItems = new GroupedItemsOverviewViewModel(new ObservableCollection<GroupedItemViewModel>
                {
                    this.TimeScheduleGroup,
                    this.AssignUserToTimeScheduleGroup
                }
            );
        }

        private void GenerateTimeWindowGroup()
        {
            // Both cards start hidden, so neither appears until NumberOfTimeWindows is set from
            // the loaded overview.
            this.ViewExistingTimeWindowsItems = new ListItemViewModel
            {
                Type = typeof(ClickCard),
                Command = this.GoToTimeScheduleDetailsCommand,
                Header = Translations.TimeWindow,
                ImageKey = "TimeslotYellow",
                IsVisible = false
            };

            this.CreateFirstTimeWindowItem = new ListItemViewModel
            {
                Type = typeof(AddCardLarge),
                Command = this.GoToCreateTimeWindowCommand,
                ImageKey = "TimeslotYellow",
                Header = Translations.TimeSchedule,
                SubText = Translations.TimeScheduleExplanation,
                HeightRequest = 300,
                IsVisible = false
            };

            var timeScheduleGroupName = Translations.TimeSchedule;

            this.TimeScheduleGroup =
                new GroupedItemViewModel(
                    new ObservableCollection<ListItemViewModel> { this.ViewExistingTimeWindowsItems, this.CreateFirstTimeWindowItem },
                    timeScheduleGroupName);
        }

        private void GenerateAssignTimeScheduleGroup()
        {
            // The click card and the add card here both use the assignment details command, so
            // either card opens the same page.
            this.ViewExistingTimeScheduleAssignmentsItem = new ListItemViewModel
            {
                Type = typeof(ClickCard),
                Command = this.GoToTimeScheduleAssignmentDetailsCommand,
                Header = Translations.User,
                ImageKey = "GroupImage",
                IsVisible = false
            };

            this.CreateFirstTimeScheduleAssignmentItem = new ListItemViewModel
            {
                Type = typeof(AddCardLarge),
                Command = this.GoToTimeScheduleAssignmentDetailsCommand,
                ImageKey = "AddUserIcon",
                Header = Translations.AssignUserToTimeScheduleTitle,
                SubText = Translations.AssignUserToTimeScheduleMessage,
                HeightRequest = 285,
                IsVisible = false
            };

            var assignUserToTimeScheduleGroupName = Translations.UsersWithAssignedTimeSchedule;

            this.AssignUserToTimeScheduleGroup =
                new GroupedItemViewModel(
                    new ObservableCollection<ListItemViewModel>
                        { this.ViewExistingTimeScheduleAssignmentsItem, this.createFirstTimeScheduleAssignmentItem },
                    assignUserToTimeScheduleGroupName);
        }

        /// <summary>
        /// Navigates by page key; ConfigureAwait(true) resumes on the captured context.
        /// </summary>
        private async Task GoToTimeScheduleDetailsAsync()
        {
            await this.NavigationService.NavigateAsync("TimeScheduleDetailsPage").ConfigureAwait(true);
        }

        private async Task GoToCreateTimeWindowAsync()
        {
            await this.NavigationService.NavigateAsync("EditTimeWindowPage").ConfigureAwait(true);
        }

        private async Task GoToTimeScheduleAssignmentDetailsAsync()
        {
            await this.NavigationService.NavigateAsync("AssignUsersToTimeScheduleDetailsPage").ConfigureAwait(true);
        }

        /// <summary>
        /// The method is async void because the Prism override returns void. The load runs after
        /// the base handling.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await this.HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Runs on every navigation to the page, so the counts and card visibility are refreshed
        /// each time the page is shown.
        /// </summary>
        public async Task HandleOnNavigatedToAsync()
        {
            // IsBusy is set before the fetch. Each of the three paths calls DeactivateBusyDelayed
            // before doing anything else, so the busy state ends whether the fetch succeeds or
            // fails.
            this.IsBusy = true;

            try
            {
                // ConfigureAwait(true) keeps the continuation on the captured context, because the
                // setters below change bound properties and card visibility.
                var timeScheduleOverview = await this.TimeScheduleClient.GetTimeScheduleOverviewAsync().ConfigureAwait(true);

                this.NumberOfTimeWindows = timeScheduleOverview.NumberOfTimeWindows;
                this.NumberOfAssignedUsersToTimeSchedule = timeScheduleOverview.NumberOfAssignedUsers;

                this.DeactivateBusyDelayed();
            } catch (ForbiddenException)
            {
                // This clause must stay ahead of the general Exception clause, which would
                // otherwise catch ForbiddenException. A forbidden response leads to the logged-out
                // page instead of an error message.
                this.DeactivateBusyDelayed();

                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            } catch (Exception exception)
            {
                this.DeactivateBusyDelayed();

                // Any other failure goes to the user interaction service. The counts keep their
                // earlier values, so on a first load both cards in each group stay hidden.
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(exception).ConfigureAwait(true);
            }
        }
    }
}
