/*
 * Backs a page that creates a new time window or edits an existing one, holding a start time, an
 * end time, an all-day flag and a set of selectable weekday chips. Navigation passes an optional
 * TimeWindowDTO; its presence switches the view model into edit mode and seeds the fields,
 * otherwise defaults are used. Every change to the times, the day chips or the busy state
 * re-evaluates whether Save may run, which requires a valid window that differs from the one
 * passed in. Save and Delete call the time schedule service, publish TimeScheduleChangedEvent,
 * start a device rules refresh without awaiting it, and navigate back; a ForbiddenException sends
 * the user to the logged-out page instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Controls.TimePeriod;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using Prism.Events;
using Prism.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    /// <summary>
    /// View model for one time window; times are kept as TimeSpan values in the UI and converted to
    /// whole minutes of the day when sent to the service.
    /// </summary>
    public class EditTimeWindowPageViewModel : PageViewModel
    {
        private const short DefaultTimeWindowFromTimeInMinutes = 1080; //18:00
        private const short DefaultTimeWindowToTimeInMinutes = 1140; //19:00
        private const int DefaultSelectedTimeWindowDaysOfWeek = 31; //Mo-Fr
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleClientProvider;
        private ITimeScheduleServiceClient TimeScheduleClient => timeScheduleClientProvider.ServiceClient;
        private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider;
        private IDeviceRulesServiceClient DeviceRulesService => deviceRulesServiceProvider.ServiceClient;
        private readonly IEventAggregator eventAggregator;
        private readonly TimeSpan zeroTime = TimeSpan.Zero;
        private TimeSpan fromTime;

        public TimeSpan FromTime
        {
            get => fromTime;
            set
            {
                if (SetProperty(ref fromTime, value)) SaveCommand.RaiseCanExecuteChanged();
            }
        }

        private TimeSpan toTime;

        public TimeSpan ToTime
        {
            get => toTime;
            set
            {
                if (SetProperty(ref toTime, value)) SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Hold the last real times while the all-day switch zeroes FromTime and ToTime, so
        /// switching it off restores them.
        /// </summary>
        private TimeSpan fromTimeBackup;
        private TimeSpan toTimeBackup;
        private ObservableRangeCollection<DayChipViewModel> allDaysOfTheWeek;

        public ObservableRangeCollection<DayChipViewModel> AllDaysOfTheWeek
        {
            get => allDaysOfTheWeek;
            set
            {
                if (SetProperty(ref allDaysOfTheWeek, value)) SaveCommand.RaiseCanExecuteChanged();
            }
        }

        private bool isAllDaySwitchToggled;

        public bool IsAllDaySwitchToggled
        {
            get => isAllDaySwitchToggled;
            set
            {
                // The backup logic below runs on every assignment, whether or not SetProperty
                // reports a change.
                SetProperty(ref isAllDaySwitchToggled, value);
                if (value)
                {
                    fromTimeBackup = FromTime;
                    toTimeBackup = ToTime;

                    FromTime = zeroTime;
                    ToTime = zeroTime;
                }
                else
                {
                    FromTime = fromTimeBackup;
                    ToTime = toTimeBackup;
                }
            }
        }

        private bool isEditing;

        public bool IsEditing
        {
            get => isEditing;
            set => SetProperty(ref isEditing, value);
        }

        private TimeWindowDTO passedTimeWindow;

        /// <summary>
        /// The all-day flag is passed along because in that mode FromTime and ToTime are both zero
        /// and would not describe the window by themselves.
        /// </summary>
        public bool IsValidTimeWindow => TimeWindowValidator.IsValid(AllDaysOfTheWeek, FromTime, ToTime, IsAllDaySwitchToggled);

        public ICommandAdapter OnAllDaySwitchToggledCommand { get; }

        public ICommandAdapter SaveCommand { get; }

        public ICommandAdapter DeleteCommand { get; }

        public EditTimeWindowPageViewModel(IBaseServices baseServices,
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

            // The command parameter must be a boxed bool; any other value throws on the cast.
            OnAllDaySwitchToggledCommand = CreateCommand<object>(isAllDaySwitchToggled => IsAllDaySwitchToggled = (bool) isAllDaySwitchToggled);
            // IsBusy is observed here, while the other inputs of CanExecuteSaveCommand raise the
            // change notice themselves from their setters and from the chip events.
            SaveCommand = CreateCommand(SaveAsync, CanExecuteSaveCommand)
                .ObservesProperty(() => IsBusy);
            DeleteCommand = CreateCommand(DeleteAsync, CanExecuteDeleteCommand)
                .ObservesProperty(() => IsBusy);

            this.deviceRulesServiceProvider = deviceRulesServiceProvider;
        }

        /// <summary>
        /// HandleParameters must run before InitView, because InitView branches on IsEditing and
        /// reads passedTimeWindow.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            HandleParameters(parameters);
            InitView();
        }

        private void HandleParameters(INavigationParameters parameters)
        {
            // Without a "TimeWindow" parameter the view model stays in create mode, since
            // passedTimeWindow and IsEditing keep their initial null and false.
            if (parameters == null || !parameters.TryGetValue("TimeWindow", out TimeWindowDTO timeWindow))
                return;

            passedTimeWindow = timeWindow;
            IsEditing = passedTimeWindow != null;
        }

        private void InitView()
        {
            // The chips are rebuilt first so that SetSelectedDays below selects on a fresh set.
            InitDaysOfWeekSelector();

            IEnumerable<DayOfWeek> selectableDaysOfWeek;
            TimeSpan startTime, endTime;

            if (IsEditing)
            {
                selectableDaysOfWeek = TimeWindowDTO.FromInt(passedTimeWindow.Weekdays);

                // A window of 0 to 1440 minutes covers the whole day and is shown with the all-day
                // switch on.
                if (passedTimeWindow.Start == 0 && passedTimeWindow.End == 1440)
                {
                    IsAllDaySwitchToggled = true;
                    startTime = zeroTime;
                    endTime = zeroTime;

                    // Setting IsAllDaySwitchToggled above has already copied the current FromTime
                    // and ToTime into the backups; they are overwritten here so that turning the
                    // switch off shows the default times.
                    fromTimeBackup = TimeSpan.FromMinutes(DefaultTimeWindowFromTimeInMinutes);
                    toTimeBackup = TimeSpan.FromMinutes(DefaultTimeWindowToTimeInMinutes);
                }
                else
                {
                    startTime = TimeSpan.FromMinutes(passedTimeWindow.Start);
                    endTime = TimeSpan.FromMinutes(passedTimeWindow.End);

                    fromTimeBackup = startTime;
                    toTimeBackup = endTime;
                }
            }
            else
            {
                selectableDaysOfWeek = TimeWindowDTO.FromInt(DefaultSelectedTimeWindowDaysOfWeek);
                startTime = TimeSpan.FromMinutes(DefaultTimeWindowFromTimeInMinutes);
                endTime = TimeSpan.FromMinutes(DefaultTimeWindowToTimeInMinutes);

                fromTimeBackup = startTime;
                toTimeBackup = endTime;
            }

            SetSelectedDays(selectableDaysOfWeek);
            // Assigning these last fires the setters, which raise CanExecuteChanged for Save.
            FromTime = startTime;
            ToTime = endTime;
        }

        private void InitDaysOfWeekSelector()
        {
            IEnumerable<DayOfWeek> daysSorted = CreateAllDaysOfWeekSorted();

            // Ordering is delegated to CreateAllDaysOfWeekSorted, so the chips follow the current
            // culture's first day of the week.
            AllDaysOfTheWeek = new ObservableRangeCollection<DayChipViewModel>(daysSorted.Select(d => new DayChipViewModel(d)));

            foreach (DayChipViewModel chip in AllDaysOfTheWeek)
            {
                // Removing the handler before adding it leaves each chip with only one
                // subscription.
                chip.PropertyChanged -= SelectedDaysChanged;
                chip.PropertyChanged += SelectedDaysChanged;
            }
        }

        private void SelectedDaysChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// ConfigureAwait(true) keeps every continuation on the captured context, where properties
        /// are raised and navigation runs.
        /// </summary>
        private async Task SaveAsync()
        {
            ActivateBusyDelayed(1000);
            try
            {
                if (IsEditing)
                    await HandleEditTimeWindowAsync().ConfigureAwait(true);
                else
                    await HandleCreateTimeWindowAsync().ConfigureAwait(true);

                // Other subscribers learn of the change through this event before the page closes.
                eventAggregator.GetEvent<TimeScheduleChangedEvent>().Publish();
                // The device rules update is not awaited, and its exceptions go to the empty
                // handler, so it neither delays navigation nor shows an error.
                DeviceRulesService.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(ex => { });
                DeactivateBusyDelayed(0);
                await NavigationService.GoBackAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// For a new window HasTimeWindowChanged is always true, so only validity and the busy
        /// state decide.
        /// </summary>
        private bool CanExecuteSaveCommand()
        {
            return IsValidTimeWindow && !IsBusy && HasTimeWindowChanged();
        }

        private async Task HandleEditTimeWindowAsync()
        {
            UpdateTimeWindowDTO updateTimeWindowDTO = CreateUpdateTimeWindowDTO(CreateTimeWindowDTOFromCurrentViewValues());
            await TimeScheduleClient.UpdateTimeWindowAsync(updateTimeWindowDTO).ConfigureAwait(true);
        }

        private async Task HandleCreateTimeWindowAsync()
        {
            CreateTimeWindowDTO createTimeWindowDTO = CreateCreateTimeWindowDTO(CreateTimeWindowDTOFromCurrentViewValues());
            // When the limit is reached the dialog is awaited, after which SaveAsync still
            // publishes the event and navigates back.
            CreateTimeWindowResult result = await TimeScheduleClient.CreateTimeWindowAsync(createTimeWindowDTO).ConfigureAwait(true);
            if (result == CreateTimeWindowResult.MaximumTimeWindowCountReached)
                await userInteractionService.DisplayDialogAsync(Translations.LimitReached, Translations.TimeWindowLimitReachedDetail, Translations.Ok).ConfigureAwait(true);
        }

        private async Task DeleteAsync()
        {
            // Unlike SaveAsync, busy is set at once here rather than through ActivateBusyDelayed.
            IsBusy = true;
            try
            {
                await TimeScheduleClient.DeleteTimeWindowAsync(passedTimeWindow.Id).ConfigureAwait(true);
                eventAggregator.GetEvent<TimeScheduleChangedEvent>().Publish();
                DeviceRulesService.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(ex => { });
                DeactivateBusyDelayed(0);
                await NavigationService.GoBackAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// A window was passed in only in edit mode, so deleting is limited to editing.
        /// </summary>
        private bool CanExecuteDeleteCommand()
        {
            return passedTimeWindow != null && !IsBusy;
        }

        private static IEnumerable<DayOfWeek> CreateAllDaysOfWeekSorted()
        {
            // Enum.GetValues yields all seven days, Sunday through Saturday, before they are
            // reordered.
            List<DayOfWeek> daysToSort = Enum.GetValues(typeof(DayOfWeek)).OfType<DayOfWeek>().ToList();
            return DateTimeHelper.SortDaysOfWeek(daysToSort, DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek);
        }

        /// <summary>
        /// Only sets IsSelected to true and never clears a chip, so it relies on running right
        /// after InitDaysOfWeekSelector has created new chips.
        /// </summary>
        private void SetSelectedDays(IEnumerable<DayOfWeek> daysToSelect)
        {
            foreach (DayOfWeek item in daysToSelect)
                foreach (DayChipViewModel dayChipViewModel in AllDaysOfTheWeek.Where(dayChipViewModel => dayChipViewModel.Day.Equals(item)))
                    dayChipViewModel.IsSelected = true;
        }

        /// <summary>
        /// In edit mode the current values, with the same Id copied in, are compared through
        /// TimeWindowDTO.Equals; for example, unchanged times and days make Save unavailable until
        /// something is altered.
        /// </summary>
        private bool HasTimeWindowChanged()
        {
            return !IsEditing || passedTimeWindow == null ||
                   !passedTimeWindow.Equals(CreateTimeWindowDTOFromCurrentViewValues());
        }

        private TimeWindowDTO CreateTimeWindowDTOFromCurrentViewValues()
        {
            // Minutes are truncated to short; 18:30 gives 1110, and the all-day case always gives
            // 0 to 1440 whatever FromTime and ToTime hold.
            short start = IsAllDaySwitchToggled ? (short)0 : (short)FromTime.TotalMinutes;
            short end = IsAllDaySwitchToggled ? (short)1440 : (short)ToTime.TotalMinutes;

            TimeWindowDTO timeWindowDto = new TimeWindowDTO
            {
                Start = start,
                End = end,
                Weekdays = (byte)TimeWindowDTO.FromDayOfWeek(AllDaysOfTheWeek.Where(d => d.IsSelected).Select(d => d.Day))
            };

            // The Id is copied only when editing, and it lets CreateUpdateTimeWindowDTO target the
            // right window.
            if (passedTimeWindow != null)
                timeWindowDto.Id = passedTimeWindow.Id;

            return timeWindowDto;
        }

        private static UpdateTimeWindowDTO CreateUpdateTimeWindowDTO(TimeWindowDTO timeWindowDTO)
        {
            return new UpdateTimeWindowDTO
            {
                TimeWindowId = timeWindowDTO.Id,
                Start = timeWindowDTO.Start,
                End = timeWindowDTO.End,
                Weekdays = timeWindowDTO.Weekdays
            };
        }

        /// <summary>
        /// The Id is not carried over, since a new window is being created.
        /// </summary>
        private static CreateTimeWindowDTO CreateCreateTimeWindowDTO(TimeWindowDTO timeWindowDTO)
        {
            return new CreateTimeWindowDTO
            {
                Start = timeWindowDTO.Start,
                End = timeWindowDTO.End,
                Weekdays = timeWindowDTO.Weekdays
            };
        }
    }
}
