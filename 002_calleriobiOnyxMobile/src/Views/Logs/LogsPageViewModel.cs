/*
 * Shows a paged list of access-log entries for one user, access point or device, grouped by day.
 * Navigation parameters pick the filter and the system owner's setting decides whether any logs
 * are shown. Each page is fetched as raw entries older than a time cursor, and a per-entry parse
 * call turns them into overview DTOs or drops them. The results go into an accumulated DTO list
 * that is rebuilt into day groups for the view. Refresh restarts from the newest entries,
 * load-more continues from the stored cursor, and tapping an entry fetches its details before
 * opening the details page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessLog;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.Log;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Logs
{
    public class LogsPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<IAccessLogServiceClient> accessLogClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<LogsPageViewModel> logger;

        /// <summary>
        /// Only one of the three filters is set per navigation. LoadLogsAsync and
        /// LoadAdditionalItemsCommandAsync check them in the order user id, access point id, device
        /// id.
        /// </summary>
        private Guid userId;
        private int accessPointId;
        private string deviceId;
        private string emptyText;
        /// <summary>
        /// Flat list of every DTO loaded so far. Load-more appends to it, and a full load or
        /// refresh replaces it.
        /// </summary>
        private IEnumerable<LogOverviewDTO> dtos;
        private IEnumerable<IGrouping<string, LogsOverviewViewModel>> logEntries;
        private bool isRefreshing;
        private bool hasMore;
        /// <summary>
        /// Paging cursor: the EventTime of the last raw entry handled in the previous page. It is
        /// passed as olderThan on the next load-more.
        /// </summary>
        private DateTime lastLoad;

        public LogsPageViewModel(
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            IServiceClientProvider<IUserServiceClient> userServiceClientProvider,
            IServiceClientProvider<IAccessLogServiceClient> accessLogClientProvider,
            ILogger<LogsPageViewModel> logger) : base(baseServices)
        {
            userClientProvider = userServiceClientProvider ?? throw new ArgumentNullException(nameof(userServiceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessLogClientProvider = accessLogClientProvider ?? throw new ArgumentNullException(nameof(accessLogClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));


            RefreshCommand = this.CreateCommand(RefreshDataAsync);
            GoBackCommand = this.CreateCommand(GoBackAsync);
            GoToLogDetailsCommand = this.CreateCommand<LogsOverviewViewModel>(GoToLogDetailsAsync);
            LoadMoreCommand = this.CreateCommand(LoadMoreAsync);

            // The page starts in its loading state with load-more allowed until
            // HandleOnNavigatedToAsync has finished.
            IsBusy = true;
            HasMore = true;
        }

        /// <summary>
        /// Reads ServiceClient from the provider on every access instead of caching a client in a
        /// field.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        private IAccessLogServiceClient AccessLogServiceClient => accessLogClientProvider.ServiceClient;

        public IEnumerable<IGrouping<string, LogsOverviewViewModel>> LogEntries
        {
            get => logEntries;
            set
            {
                SetProperty(ref logEntries, value);
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                SetProperty(ref isRefreshing, value);
            }
        }

        public ICommand RefreshCommand { get; }

        public ICommand GoBackCommand { get; }

        public ICommand GoToLogDetailsCommand { get; }

        public ICommand LoadMoreCommand { get; }

        public string EmptyText
        {
            get => emptyText;
            set
            {
                SetProperty(ref emptyText, value);
            }
        }

        public bool HasMore
        {
            get => hasMore;
            set
            {
                SetProperty(ref hasMore, value);
            }
        }

        /// <summary>
        /// Replaces the tapped overview with its detailed version when the service returns one. It
        /// then loads the user's details if the entry names a real user and navigates to
        /// LogDetailsPage with the current filter values. Any exception is shown as a connection
        /// error, and IsBusy is cleared in every case.
        /// </summary>
        private async Task GoToLogDetailsAsync(LogsOverviewViewModel logsOverviewViewModel)
        {
            try
            {
                IsBusy = true;
                var extendedLogDTO = await LoadLogDetailAsync(logsOverviewViewModel).ConfigureAwait(true);
                if (extendedLogDTO != null)
                {
                    var extendedViewModel = new LogsOverviewViewModel(extendedLogDTO);
                    // For entries whose user has an empty Guid, the detail DTO would lose the name
                    // shown in the list, so the name and UserText are copied over from the tapped
                    // overview.
                    if (logsOverviewViewModel.LogEntry.UserInfo != null && logsOverviewViewModel.LogEntry.UserInfo.Id == Guid.Empty)
                    {
                        extendedViewModel.LogEntry.UserInfo.Name = logsOverviewViewModel.LogEntry.UserInfo.Name;
                        extendedViewModel.UserText = logsOverviewViewModel.UserText;
                    }

                    logsOverviewViewModel = extendedViewModel;
                }

                // Entries without user info or with an empty id get null user details, because
                // there is no id to look up.
                var user = logsOverviewViewModel.LogEntry.UserInfo != null && logsOverviewViewModel.LogEntry.UserInfo.Id != Guid.Empty ?
                    await UserClient.GetDetailsForUserAsync(logsOverviewViewModel.LogEntry.UserInfo.Id).ConfigureAwait(true) : null;

                var parameters = new NavigationParameters
                {
                    {"LogOverview", logsOverviewViewModel},
                    {"SelectedUserId", userId},
                    {"SelectedAccessPointId", accessPointId},
                    {"SelectedDeviceId", deviceId},
                    {"UserDetails", user}
                };

                await NavigationService.NavigateAsync("LogDetailsPage", parameters).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadMoreAsync()
        {
            try
            {
                IsBusy = true;
                await LoadAdditionalItemsCommandAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
            finally
            {
                DeactivateBusyDelayed();
            }
        }

        /// <summary>
        /// Only the access point and device ids are handed back to the previous page; the user id
        /// is not included.
        /// </summary>
        private async Task GoBackAsync()
        {
            var parameters = new NavigationParameters
            {
                {"SelectedAccessPointId", accessPointId},
                {"SelectedDeviceId", deviceId}
            };

            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// async void is needed to match the base override. Errors cannot escape to the caller,
        /// because HandleOnNavigatedToAsync catches everything itself.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Reads the filter, checks the system owner's access-log setting, then performs the first
        /// page load. If none of the three parameters is present, the thrown exception is caught
        /// below and shown as a connection error.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            logger.LogDebug("enter LogsPage");

            try
            {
                // The branches are exclusive: if several parameters are passed, only the first
                // match in this order is stored. The other fields keep whatever value they had
                // before.
                if (parameters.TryGetValue("SelectedUserId", out Guid userIdOut))
                {
                    userId = userIdOut;
                }
                else if (parameters.TryGetValue("SelectedAccessPointId", out int accessPointIdOut))
                {
                    accessPointId = accessPointIdOut;
                }
                else if (parameters.TryGetValue("SelectedDeviceId", out string deviceIdOut))
                {
                    deviceId = deviceIdOut;
                }
                else
                {
                    throw new InvalidOperationException("Unable to load logs! Missing Parameter from Navigation!");
                }

                // The system owner's setting decides whether logging is shown, on refresh too.
                var systemOwner = await UserClient.GetSystemOwnerAsync(BaseServices.appStateService.CurrentSystemId.Value).ConfigureAwait(true);
                // With logging disabled the list is set to an empty grouping, the empty text
                // explains why, and HasMore is turned off so load-more will not fetch anything.
                if (!systemOwner.IsAccessLogEnabled)
                {
                    DeactivateBusyDelayed();
                    LogEntries = ConstructLogEntriesCollection(new List<LogOverviewDTO>());
                    SetNoEntriesText(false);
                    HasMore = false;
                    return;
                }

                IsBusy = true;
                HasMore = true;

                await LoadLogsAsync().ConfigureAwait(true);
                // An enabled log with nothing to show gets the "no logs" text instead of the
                // "disabled" text.
                if (!LogEntries.Any())
                {
                    SetNoEntriesText(true);
                }

            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
            finally
            {
                DeactivateBusyDelayed();
            }
        }

        /// <summary>
        /// true means the access log is enabled but empty (NoLogs); false means the log is turned
        /// off (AccessLogDisabled).
        /// </summary>
        private void SetNoEntriesText(bool isAccessLogEnabled)
        {
            EmptyText = isAccessLogEnabled ? Translations.NoLogs : Translations.AccessLogDisabled;
        }

        /// <summary>
        /// Pull-to-refresh handler. It reloads from the newest entry through LoadLogsAsync, which
        /// replaces the accumulated list and resets the cursor. IsRefreshing is cleared on every
        /// path so the refresh indicator stops.
        /// </summary>
        private async Task RefreshDataAsync()
        {
            var systemOwner = await UserClient.GetSystemOwnerAsync(BaseServices.appStateService.CurrentSystemId.Value).ConfigureAwait(true);
            if (!systemOwner.IsAccessLogEnabled)
            {
                IsRefreshing = false;
                DeactivateBusyDelayed();
                LogEntries = ConstructLogEntriesCollection(new List<LogOverviewDTO>());
                SetNoEntriesText(false);
                HasMore = false;
                return;
            }

            try
            {
                HasMore = true;
                await LoadLogsAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
                return;
            }
            finally
            {
                IsRefreshing = false;
            }
        }


        /// <summary>
        /// Fetches the next page older than lastLoad for the active filter and appends it to the
        /// accumulated list. If that page parsed to between 1 and 19 entries, it calls itself again
        /// with the new cursor. Example: pages yielding 5, then 8, then 0 entries produce three
        /// requests; the third leaves HasMore false and ends the recursion.
        /// </summary>
        private async Task LoadAdditionalItemsCommandAsync()
        {
            var olderThan = lastLoad;

            IEnumerable<LogOverviewDTO> logs = null;

            if (userId != Guid.Empty)
            {
                (logs, olderThan) = await LoadAndGroupUserLogsAsync(userId, olderThan).ConfigureAwait(true);
            }
            else if (accessPointId != 0)
            {
                (logs, olderThan) = await LoadAndGroupAccessPointLogsAsync(accessPointId, olderThan).ConfigureAwait(true);
            }
            else if (deviceId != null)
            {
                (logs, olderThan) = await LoadAndGroupDeviceLogsAsync(deviceId, olderThan).ConfigureAwait(true);
            }

            dtos = dtos.Concat(logs).Distinct();

            // HasMore depends on parsed entries, not raw ones, so it turns false as soon as a page
            // yields nothing after parsing.
            if (!logs.Any())
            {
                HasMore = false;
                RaisePropertyChanged(nameof(HasMore));
            }

            LogEntries = ConstructLogEntriesCollection(dtos);

            // The cursor moves to the oldest raw entry handled, even when none of that page's
            // entries passed the parse step.
            lastLoad = olderThan;

            //Load next set if this one was too small
            var minCountToLoadViewModelsFromLogDTOs = 20;

            if (logs.Count() < minCountToLoadViewModelsFromLogDTOs && logs.Any())
            {
                await LoadAdditionalItemsCommandAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Loads the first page with DateTime.MaxValue as the cursor, so the newest entries come
        /// back. It replaces dtos and LogEntries and stores the new cursor in lastLoad. It throws
        /// if no filter is set.
        /// </summary>
        private async Task LoadLogsAsync()
        {
            DateTime olderThan;

            if (userId != Guid.Empty)
            {
                (dtos, olderThan) = await LoadAndGroupUserLogsAsync(userId, DateTime.MaxValue).ConfigureAwait(true);
            }
            else if (accessPointId != 0)
            {
                (dtos, olderThan) = await LoadAndGroupAccessPointLogsAsync(accessPointId, DateTime.MaxValue).ConfigureAwait(true);
            }
            else if (deviceId != null)
            {
                (dtos, olderThan) = await LoadAndGroupDeviceLogsAsync(deviceId, DateTime.MaxValue).ConfigureAwait(true);
            }
            else
            {
                throw new InvalidOperationException("Unable to load logs! Missing Parameter from Navigation!");
            }

            LogEntries = ConstructLogEntriesCollection(dtos);

            DeactivateBusyDelayed();

            lastLoad = olderThan;
        }

        /// <summary>
        /// Asks the access-log service for a detailed DTO of the tapped entry, using its device id,
        /// event time, the entry itself and its two notification flags. The result may be null; the
        /// caller then keeps the overview as it is.
        /// </summary>
        private async Task<LogOverviewDTO> LoadLogDetailAsync(LogsOverviewViewModel logsOverviewViewModel)
        {
            var logDetailsEntry = await AccessLogServiceClient.ParseLogForLogDetailsAsync(
                logsOverviewViewModel.LogEntry.DeviceId,
                logsOverviewViewModel.LogEntry.EventTime,
                logsOverviewViewModel.LogEntry,
                logsOverviewViewModel.LogEntry.IsAlexaRoutineNotification,
                logsOverviewViewModel.LogEntry.IsSmartHomeConnectionCall).ConfigureAwait(true);
            return logDetailsEntry;
        }

        /// <summary>
        /// Fetches one system-wide page of raw entries and keeps those that ParseLogForUserAsync
        /// turns into a non-null DTO. Every caller passes a non-null time, so the cast does not
        /// fail. If the page is empty, the returned cursor equals the one passed in.
        /// </summary>
        private async Task<(IEnumerable<LogOverviewDTO> filteredLogs, DateTime olderThan)>
            LoadAndGroupUserLogsAsync(Guid userId, DateTime? olderThan)
        {
            var logs = new List<LogOverviewDTO>();

            var logDtos = await AccessLogServiceClient.GetRawLogDtosForSystemAsync(olderThan).ConfigureAwait(true);
            var olderThanUpdated = (DateTime)olderThan;

            foreach (var entry in logDtos)
            {
                var result = await AccessLogServiceClient.ParseLogForUserAsync(userId, entry).ConfigureAwait(true);
                if (result != null)
                {
                    logs.Add(result);
                }

                // The cursor follows every raw entry, matched or not, so it ends at the last
                // entry's EventTime in the order the service returned them.
                olderThanUpdated = entry.EventTime;
            }

            return (logs, olderThanUpdated);
        }

        /// <summary>
        /// Same paging and filtering as the user loader, but each raw entry is parsed against an
        /// access point id.
        /// </summary>
        private async Task<(IEnumerable<LogOverviewDTO> filteredLogs, DateTime olderThan)>
            LoadAndGroupAccessPointLogsAsync(int accessPointId, DateTime? olderThan)
        {
            var logs = new List<LogOverviewDTO>();

            var logDtos = await AccessLogServiceClient.GetRawLogDtosForSystemAsync(olderThan).ConfigureAwait(true);
            var olderThanUpdated = (DateTime)olderThan;

            foreach (var entry in logDtos)
            {
                var result = await AccessLogServiceClient.ParseLogForAccessPointAsync(accessPointId, entry).ConfigureAwait(true);
                if (result != null)
                {
                    logs.Add(result);
                }

                olderThanUpdated = entry.EventTime;
            }

            return (logs, olderThanUpdated);
        }

        /// <summary>
        /// Unlike the other two loaders, the raw page is requested for the device only, and each
        /// entry is then parsed with the device-specific parse call.
        /// </summary>
        private async Task<(IEnumerable<LogOverviewDTO> filteredLogs, DateTime olderThan)>
            LoadAndGroupDeviceLogsAsync(string deviceId, DateTime? olderThan)
        {
            var logs = new List<LogOverviewDTO>();

            var logDtos = await AccessLogServiceClient.GetRawLogDtosForDeviceAsync(deviceId, olderThan).ConfigureAwait(true);
            var olderThanUpdated = (DateTime)olderThan;

            foreach (var entry in logDtos)
            {
                var result = await AccessLogServiceClient.ParseAccessLogForDeviceAsync(deviceId, entry).ConfigureAwait(true);
                if (result != null)
                {
                    logs.Add(result);
                }

                olderThanUpdated = entry.EventTime;
            }

            return (logs, olderThanUpdated);
        }

        /// <summary>
        /// Builds a deferred LINQ query: entries are sorted newest first, then grouped by EventDay.
        /// GroupBy keeps first-appearance order, so days come out newest first with their entries
        /// newest first. Each enumeration of the result creates fresh LogsOverviewViewModel
        /// objects. A null input throws, so callers pass an empty list rather than null.
        /// </summary>
        private IEnumerable<IGrouping<string, LogsOverviewViewModel>> ConstructLogEntriesCollection(IEnumerable<LogOverviewDTO> logs)
        {
            if (logs == null)
            {
                throw new ArgumentNullException(nameof(logs));
            }

            var groupedLogs = logs.Select(log => new LogsOverviewViewModel(log)).OrderByDescending(e => e.LogEntry.EventTime)
                                  .GroupBy(entry => entry.EventDay);
            return groupedLogs;
        }
    }
}
