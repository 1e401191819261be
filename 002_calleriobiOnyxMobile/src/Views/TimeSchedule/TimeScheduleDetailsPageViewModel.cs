/*
 * Loads the current system's limits and its time windows through two service clients. Each window
 * is wrapped in a detail view model that has its own edit command, and the page exposes add and
 * refresh commands. Navigating to the page starts the load, which forces a refresh only when the
 * "ForceReload" parameter is true; the refresh command always forces one. Add stays enabled only
 * while the window count is below the system limit. A forbidden response leads to the logged-out
 * page, and any other failure goes to the connection error handler.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    public class TimeScheduleDetailsPageViewModel : PageViewModel
    {
        #region Fields and Properties

        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;

        private IEnumerable<TimeWindowDetailViewModel> timeWindows;
        private SystemLimitsDto systemLimits;

        /// <summary>
        /// The client is fetched from its provider on every access, not kept in a field.
        /// </summary>
        private ITimeScheduleServiceClient TimeScheduleClient => timeScheduleClientProvider.ServiceClient;
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        public IEnumerable<TimeWindowDetailViewModel> TimeWindows
        {
            get => timeWindows;
            set
            {
                SetProperty(ref timeWindows, value);
                // Both setters raise CanExecuteChanged because CanExecuteAddCommand reads
                // TimeWindows and SystemLimits through TimeWindowLimitReached.
                AddCommand.RaiseCanExecuteChanged();
            }
        }

        public SystemLimitsDto SystemLimits
        {
            get => systemLimits;
            set
            {
                SetProperty(ref systemLimits, value);
                AddCommand.RaiseCanExecuteChanged();
            }
        }

        public bool TimeWindowLimitReached
        {
            get
            {
                // When no limits are loaded, the cap is int.MaxValue, so the limit is never
                // reached. For example, with a limit of 5, five windows disable add and four keep
                // it enabled.
                int MaxTimeWindowCount = SystemLimits?.MaxTimeWindowCount ?? int.MaxValue;

                // Reading the property once means the null check and the count use the same
                // sequence.
                var currentTimeWindows = TimeWindows;

                if (currentTimeWindows == null)
                {
                    // Before the first load nothing is known, so add is left enabled.
                    return false;
                }

                return currentTimeWindows.Count() >= MaxTimeWindowCount;
            }
        }

        #endregion


        #region Commands

        public ICommandAdapter AddCommand { get; }
        public ICommandAdapter RefreshCommand { get; }

        #endregion


        #region Constructor

        public TimeScheduleDetailsPageViewModel(IBaseServices baseServices, IUserInteractionService userInteractionService, IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleClientProvider, IServiceClientProvider<ISystemServiceClient> systemClientProvider) : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.timeScheduleClientProvider = timeScheduleClientProvider ?? throw new ArgumentNullException(nameof(timeScheduleClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));

            AddCommand = this.CreateCommand(AddAsync, CanExecuteAddCommand);
            RefreshCommand = this.CreateCommand(RefreshAsync);
        }

        #endregion


        #region Page Lifecycle

        /// <summary>
        /// The base handler runs before the load is awaited. The method is async void because it
        /// overrides a void handler.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        public async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            await HandleParametersAsync(parameters).ConfigureAwait(true);
        }


        private async Task HandleParametersAsync(INavigationParameters parameters)
        {
            bool forceReload = false;
            // A refresh is forced only when the parameter is present and true. Null parameters or
            // a missing key give a normal load.
            var shouldRefresh = parameters != null && parameters.TryGetValue("ForceReload", out forceReload) && forceReload;

            await LoadTimeWindowsAsync(shouldRefresh).ConfigureAwait(true);
        }


        private async Task LoadTimeWindowsAsync(bool refresh = false)
        {
            // Every path below, whether success or either failure, ends with
            // DeactivateBusyDelayed, so the busy state always gets cleared.
            IsBusy = true;

            try
            {
                // Limits are set before the windows. The add command is re-evaluated after each
                // assignment.
                var systemLimits = await SystemClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);

                SystemLimits = systemLimits;

                var timeWindows = await TimeScheduleClient.GetTimeWindowsAsync(refresh).ConfigureAwait(true);

                // Select is deferred, so the detail view models are built whenever TimeWindows is
                // enumerated, counting included.
                TimeWindows = timeWindows.Select(x => new TimeWindowDetailViewModel(x, CreateEditTimeWindowCommand(x)));

                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();

                // This clause must come before the general Exception catch, or forbidden errors
                // would be reported as connection errors.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DeactivateBusyDelayed();

                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        #endregion


        #region Methods

        private ICommand CreateEditTimeWindowCommand(TimeWindowDTO timeWindow)
        {
            // Each command captures its own DTO, so tapping a window edits that window.
            return this.CreateCommand(async () => await NavigateToEditTimeWindowAsync(timeWindow).ConfigureAwait(true));
        }

        private async Task NavigateToEditTimeWindowAsync(TimeWindowDTO timeWindow)
        {
            var navigationParameters = new NavigationParameters();
            // The edit page gets the selected window under the "TimeWindow" key. AddAsync opens
            // the same page with no parameters.
            navigationParameters.Add("TimeWindow", timeWindow);
            INavigationParameters parameters = navigationParameters;

            await NavigationService.NavigateAsync("EditTimeWindowPage", parameters).ConfigureAwait(true);
        }

        private async Task AddAsync()
        {
            await NavigationService.NavigateAsync("EditTimeWindowPage").ConfigureAwait(true);
        }

        private async Task RefreshAsync()
        {
            await LoadTimeWindowsAsync(true).ConfigureAwait(true);
        }

        private bool CanExecuteAddCommand()
        {
            return !TimeWindowLimitReached;
        }

        #endregion
    }
}
