/*
 * Shows, for one relay function, which enrolled fingers of each user are assigned to it, and lets
 * the user add or remove those assignments. On navigation it reads the chosen relay and device id,
 * then loads the function's assignments and every user's enrolled fingers. From these it builds
 * one row per user (a plus-button placeholder first, then the assigned fingers in a fixed finger
 * order) and a flat list of all fingers marked selected or not. Add, add-all and remove first ask
 * the time schedule service whether assignment is blocked for the device; the write paths send a
 * complete id list for the function and then refresh the device rules document.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty.Assignment;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Core.Environment;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Mobile.FormsServices.TimeSchedule;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments
{
    public class DeviceFunctionAssignmentsPageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<DeviceFunctionAssignmentsPageViewModel> logger;
        private readonly IServiceClientProvider<ITimeScheduleService> timeScheduleServiceProvider;

        private bool showAddAllButton;
        private string deviceId;
        private RelayFunctionViewModel currentRelayFunction;
        private List<DeviceFunctionAssignmentsViewModel> functionAssignments;

        /// <summary>
        /// Finger id values, compared after casting FingerId to int, in the order a user's row
        /// shows them; a finger whose id is not in this array is left out of the row.
        /// </summary>
        private readonly int[] customFingerSortOrder = { -2, -1, -3, -4, -5, 2, 1, 3, 4, 5 };

        private IAccessPropertyServiceClient AccessPropertyClient { get; }
        private IAccessPropertyAssignmentServiceClient AccessPropertyAssignmentClient { get; }
        private IDeviceRulesServiceClient DeviceRulesClient { get; }

        /// <summary>
        /// Resolves the client from the provider on every access rather than caching it.
        /// </summary>
        private ITimeScheduleService TimeScheduleService => this.timeScheduleServiceProvider.ServiceClient;

        /// <summary>
        /// One entry per enrolled finger of every user, rebuilt by GetBackendDataAsync. IsSelected
        /// is true when the finger's access property is assigned to the current function, and
        /// RemoveFingerAsync clears it in place.
        /// </summary>
        private List<FingerViewModel> EnrolledFingersOfUsers { get; set; }

        /// <summary>
        /// Filled by GetOtherUsersAccessProperties with ids from the other users' rows;
        /// AddFingerAsync passes it to the next page and RemoveFingerAsync appends it to the ids it
        /// sends.
        /// </summary>
        public List<Guid> OtherAccessPropertyIds { get; set; }

        public RelayFunctionViewModel CurrentRelayFunction
        {
            get => currentRelayFunction;
            set => SetProperty(ref currentRelayFunction, value);
        }


        public bool ShowAddAllButton
        {
            get => showAddAllButton;
            set => SetProperty(ref showAddAllButton, value);
        }

        public List<DeviceFunctionAssignmentsViewModel> FunctionAssignments
        {
            get => functionAssignments;
            set => SetProperty(ref functionAssignments, value);
        }

        public ICommand BackCommand { get; }
        public ICommand AddFingerCommand { get; }
        public ICommand AddAllCommand { get; }
        public ICommand RemoveAllCommand { get; }
        public ICommand RemoveFingerCommand { get; }

        public DeviceFunctionAssignmentsPageViewModel(IUserInteractionService userInteractionService,
            IAccessPropertyServiceClient accessPropertyServiceClient,
            IAccessPropertyAssignmentServiceClient accessPropertyAssignmentServiceClient,
            IDeviceRulesServiceClient deviceRulesClient,
            TestConfiguration testConfiguration,
            ILogger<DeviceFunctionAssignmentsPageViewModel> logger,
            IBaseServices baseServices,
            IServiceClientProvider<ITimeScheduleService> timeScheduleServiceProvider) : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.AccessPropertyClient = accessPropertyServiceClient ?? throw new ArgumentNullException(nameof(accessPropertyServiceClient));
            this.AccessPropertyAssignmentClient = accessPropertyAssignmentServiceClient ?? throw new ArgumentNullException(nameof(accessPropertyAssignmentServiceClient));
            this.DeviceRulesClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.timeScheduleServiceProvider = timeScheduleServiceProvider ?? throw new ArgumentNullException(nameof(timeScheduleServiceProvider));

            this.BackCommand = this.CreateCommand(BackAsync);
            // The command parameter is cast to FingerViewModel, so a binding must pass a finger;
            // any other type throws InvalidCastException.
            this.AddFingerCommand = LoadingCommand<object>(async payload =>
            {
                await AddFingerAsync((FingerViewModel)payload).ConfigureAwait(true);
            });
            this.RemoveFingerCommand = LoadingCommand<object>(async payload =>
            {
                await RemoveFingerAsync((FingerViewModel)payload).ConfigureAwait(true);
            });
            this.AddAllCommand = LoadingCommand(AddAllFingerAsync);
            this.RemoveAllCommand = LoadingCommand(RemoveAllFingerAsync);

            this.EnrolledFingersOfUsers = new List<FingerViewModel>();
            this.OtherAccessPropertyIds = new List<Guid>();
            // Whether the add-all button is shown comes only from the test configuration.
            ShowAddAllButton = testConfiguration.ShowAddAllAccessProperties;
        }

        private async Task BackAsync()
        {
            await this.NavigationService.GoBackAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// async void because the Prism override returns void. Exceptions thrown in
        /// HandleOnNavigatedToAsync are caught here and shown as an error.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                await this.HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Error while loading function assignments.");
                await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }
        }

        public async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            if (parameters == null)
            {
                return;
            }

            // The relay is kept across navigations, so returning to this page without the key
            // reuses the earlier relay and still reloads the data below.
            if (parameters.TryGetValue("ChosenRelayForEdit", out RelayFunctionViewModel chosenRelay))
            {
                CurrentRelayFunction = chosenRelay;
                this.RaisePropertyChanged(nameof(this.CurrentRelayFunction));
            }

            if (parameters.TryGetValue("SelectedDeviceId", out string selectedDevice))
            {
                // The device id feeds every PreventFunctionAssignmentAsync call on this page.
                this.deviceId = selectedDevice;
            }

            // GetBackendDataAsync dereferences CurrentRelayFunction, so it throws if no relay was
            // ever passed; OnNavigatedTo catches that and shows the error.
            await GetBackendDataAsync().ConfigureAwait(true);
        }

        private async Task GetBackendDataAsync()
        {
            // Cleared first so a reload replaces the flat list instead of appending duplicates.
            this.EnrolledFingersOfUsers.Clear();

            var functionId = this.CurrentRelayFunction.FunctionId;
            // The filter is limited to the current function id; the other two criteria are passed
            // as null.
            var accesspropertyAssignmentFilter = new AccessPropertyAssignmentFilterDto(null, null, new HashSet<int>() { functionId });
            var accesssPropertyAssignments = await this.AccessPropertyAssignmentClient.GetAccessPropertyAssignmentsAsync(accesspropertyAssignmentFilter).ConfigureAwait(true);

            IEnumerable<FingerUserDTO> enrolledFingersOfUsers = await AccessPropertyClient.GetEnrolledFingersForAllUsersAsync().ConfigureAwait(true);
                
            var function = new List<DeviceFunctionAssignmentsViewModel>();
            foreach (FingerUserDTO userFinger in enrolledFingersOfUsers)
            {
                var authorizedFingers = new List<FingerViewModel>();
                // The placeholder goes into the row before any finger, and each user costs one
                // time-schedule call here.
                await AddPlusButtonAsync(authorizedFingers, userFinger.User).ConfigureAwait(true);

                // A user whose Fingers is null still gets a row holding only the placeholder.
                if (userFinger.Fingers != null)
                {
                    foreach (FingerDTO enrolledFinger in userFinger.Fingers)
                    {
                        // A finger counts as assigned when any assignment returned for this
                        // function has its access property id. Assigned fingers go into both the
                        // row and the flat list as separate instances; unassigned ones only into
                        // the flat list with IsSelected false.
                        bool fingerAssigned = accesssPropertyAssignments.Any(apa => apa.AccessPropertyId == enrolledFinger.AccessPropertyId);
                        if (fingerAssigned)
                        {
                            authorizedFingers.Add(new FingerViewModel(enrolledFinger, userFinger.User, true));
                            this.EnrolledFingersOfUsers.Add(new FingerViewModel(enrolledFinger, userFinger.User, true) { IsSelected = true });
                        }
                        else
                        {
                            this.EnrolledFingersOfUsers.Add(new FingerViewModel(enrolledFinger, userFinger.User, true) { IsSelected = false });
                        }
                    }
                }

                var functionAssignments = CustomFingerSortOrder(authorizedFingers);
                function.Add(new DeviceFunctionAssignmentsViewModel(userFinger.User, functionAssignments));
            }

            FunctionAssignments = function;
            this.RaisePropertyChanged(nameof(FunctionAssignments));
        }

        /// <summary>
        /// Builds a user's row: the First call picks the enrolled Standard finger, which
        /// AddPlusButtonAsync always supplies and without which First would throw, then one finger
        /// is added for each id in customFingerSortOrder that occurs. Example: fingers with ids 1
        /// and -1 give placeholder, -1, 1. Only the first finger per id is taken.
        /// </summary>
        private ObservableCollection<FingerViewModel> CustomFingerSortOrder(IEnumerable<FingerViewModel> enrolledFingers)
        {
            var fingers = new ObservableCollection<FingerViewModel>();
            var insertedFingers = new Queue<FingerViewModel>();
            insertedFingers.Enqueue(enrolledFingers.First(e => e.FingerDTO.IsEnrolled && e.FingerDTO.FingerId == FingerIdentifier.Standard));
            for (int i = 0; i < customFingerSortOrder.Length; i++)
            {
                if (enrolledFingers.Any(f => (int)f.FingerDTO.FingerId == customFingerSortOrder[i]))
                {
                    insertedFingers.Enqueue(enrolledFingers.FirstOrDefault(f => (int)f.FingerDTO.FingerId == customFingerSortOrder[i]));
                }
            }

            foreach (FingerViewModel finger in insertedFingers.ToList())
            {
                fingers.Add(finger);
            }

            return fingers;
        }

        /// <summary>
        /// The placeholder sets no access property id. Its third constructor argument gets the
        /// negated prevention result, so it is false whenever the time schedule blocks assignment
        /// for this device.
        /// </summary>
        private async Task AddPlusButtonAsync(List<FingerViewModel> fingers, UserOverviewDTO user)
        {
            var finger = new FingerDTO
            {
                IsEnrolled = true,
                FingerId = FingerIdentifier.Standard,
            };
            bool preventFunctionAssignment = await this.TimeScheduleService.PreventFunctionAssignmentAsync(this.deviceId).ConfigureAwait(true);
            fingers.Add(new FingerViewModel(finger, user, !preventFunctionAssignment));
        }

        private async Task AddFingerAsync(FingerViewModel payload)
        {
            if (await TimeScheduleService.PreventFunctionAssignmentAsync(this.deviceId).ConfigureAwait(true))
            {
                await this.TimeScheduleService.ShowAssignmentNotPossibleDialogAsync().ConfigureAwait(true);
                return;
            }

            // Takes every enrolled finger of the payload's user, assigned or not, with the
            // IsSelected flags from the last load.
            var enrolledFingersOfUser = this.EnrolledFingersOfUsers.Where(e => e.User.UserId == payload.User.UserId).ToList();
            if (!enrolledFingersOfUser.Any())
            {
                    await this.userInteractionService.DisplayErrorAsync(Translations.EnrollNewFinger, Translations.NoFingerForUser).ConfigureAwait(true);
                    return;
            }

            // Refreshes OtherAccessPropertyIds so the next page receives the ids of all other
            // users' assigned fingers.
            GetOtherUsersAccessProperties(payload);

            var param = new NavigationParameters
            {
                { "ChosenRelayForEdit", this.CurrentRelayFunction },
                { "EnrolledFingers", enrolledFingersOfUser },
                { "AssignedAccessProperties", this.OtherAccessPropertyIds }
            };
            // No reload here; when Prism navigates back to this page, OnNavigatedTo reloads the
            // data.
            await this.NavigationService.NavigateAsync("FingerAssignmentOverviewPage", param).ConfigureAwait(true);
        }

        private async Task AddAllFingerAsync()
        {
            if (await TimeScheduleService.PreventFunctionAssignmentAsync(this.deviceId).ConfigureAwait(true))
            {
                await this.TimeScheduleService.ShowAssignmentNotPossibleDialogAsync().ConfigureAwait(true);
                return;
            }
            this.IsBusy = true;
            // Collects every enrolled finger of every user, assigned or not, so after the call all
            // of them belong to the function.
            var accessPropertyIds = this.EnrolledFingersOfUsers.Select(e => e.FingerDTO.AccessPropertyId).ToList();
            // AccessPointId takes the relay's first access point id, or 0 when it has none.
            var assignments = new FunctionAccessPropertiesAssignmentDTO
            {
                FunctionId = this.CurrentRelayFunction.FunctionId,
                AccessPropertyIds = accessPropertyIds,
                AccessPointId = CurrentRelayFunction.AccessPoints.FirstOrDefault()?.Id ?? 0,
            };

            try
            {

                await this.AccessPropertyClient.AssignAccessPropertiesAsync(assignments).ConfigureAwait(true);
                // The rules document is refreshed only when the assignment call succeeded, since
                // both share one try block.
                await this.DeviceRulesClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }

            // The reload runs whether or not the calls failed, so the screen shows the backend
            // state; IsBusy is cleared only after it.
            await GetBackendDataAsync().ConfigureAwait(true);
            this.IsBusy = false;
        }

        private async Task RemoveAllFingerAsync()
        {
            this.IsBusy = true;
            // Every write here sends the complete id set for the function, so an empty list is how
            // all assignments are removed.
            var accessPropertyIds = new List<Guid>();
            var assignments = new FunctionAccessPropertiesAssignmentDTO
            {
                FunctionId = this.CurrentRelayFunction.FunctionId,
                AccessPropertyIds = accessPropertyIds,
                AccessPointId = CurrentRelayFunction.AccessPoints.FirstOrDefault()?.Id ?? 0,
            };

            try
            {

                await this.AccessPropertyClient.AssignAccessPropertiesAsync(assignments).ConfigureAwait(true);
                await this.DeviceRulesClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }

            await GetBackendDataAsync().ConfigureAwait(true);
            this.IsBusy = false;
        }

        private async Task RemoveFingerAsync(FingerViewModel payload)
        {
            try
            {              
                if (await TimeScheduleService.PreventFunctionAssignmentAsync(this.deviceId).ConfigureAwait(true))
                {
                    await this.TimeScheduleService.ShowAssignmentNotPossibleDialogAsync().ConfigureAwait(true);
                    return;
                }
                // Single throws if the user has no row or several rows. The exception ends up in
                // the catch below.
                var removeFinger = this.FunctionAssignments.Single(fu => fu.User.UserId == payload.User.UserId);

                // The payload is matched by access property id within that user's row; the
                // placeholder cannot match because the user's real fingers carry ids.
                var removeFingerDto = removeFinger.FingerViewModels.Single(f => f.FingerDTO.AccessPropertyId == payload.FingerDTO.AccessPropertyId);
                // The finger leaves the visible list before the backend call. If the call fails,
                // the list is reloaded from the backend.
                removeFinger.FingerViewModels.Remove(removeFingerDto);

                // The flat list holds its own instance for the same finger, so its flag is cleared
                // too; the query below depends on it.
                removeFingerDto = this.EnrolledFingersOfUsers.Single(f => f.FingerDTO.AccessPropertyId == payload.FingerDTO.AccessPropertyId);
                removeFingerDto.IsSelected = false;

                // Example: user A has p1 and p2 assigned, user B has p3. Removing p2 leaves A's
                // selected ids as [p1], other users add [p3], and [p1, p3] is sent.
                var anyOtherAssignedFinger = this.EnrolledFingersOfUsers.Where(e => e.User.UserId == payload.User.UserId).Where(e => e.IsSelected);
                var accessPropertyIds = anyOtherAssignedFinger.Select(e => e.FingerDTO.AccessPropertyId).ToList();

                GetOtherUsersAccessProperties(payload);
                accessPropertyIds.AddRange(this.OtherAccessPropertyIds);

                var assignments = new FunctionAccessPropertiesAssignmentDTO
                {
                    FunctionId = this.CurrentRelayFunction.FunctionId,
                    AccessPropertyIds = accessPropertyIds,
                    AccessPointId = CurrentRelayFunction.AccessPoints.FirstOrDefault()?.Id ?? 0,
                };

                await this.AccessPropertyClient.AssignAccessPropertiesAsync(assignments).ConfigureAwait(true);
                await this.DeviceRulesClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Error while removing finger.");
                await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
                // The reload runs only on failure; on success the row and the flat list were
                // already changed to match what was sent.
                await GetBackendDataAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Clears the shared OtherAccessPropertyIds and refills it from the visible rows of every
        /// user other than the payload's, so only fingers shown as assigned in those rows are
        /// counted.
        /// </summary>
        private void GetOtherUsersAccessProperties(FingerViewModel payload)
        {
            OtherAccessPropertyIds.Clear();
            var otherAssignedFingers = FunctionAssignments.Where(f => f.User.UserId != payload.User.UserId);
            if (otherAssignedFingers.Any())
            {
                foreach (DeviceFunctionAssignmentsViewModel assignedFinger in otherAssignedFingers)
                {
                    // Skipping Guid.Empty keeps entries without an access property id, such as the
                    // plus-button placeholder, out of the list.
                    OtherAccessPropertyIds.AddRange(assignedFinger.FingerViewModels.Where(f => f.FingerDTO.AccessPropertyId != Guid.Empty).Select(f => f.FingerDTO.AccessPropertyId));
                }
            }
        }
    }

    /// <summary>
    /// One row of the page: a user and that user's sorted fingers, with the placeholder first;
    /// RemoveFingerAsync edits FingerViewModels in place.
    /// </summary>
    public class DeviceFunctionAssignmentsViewModel
    {
        public UserOverviewDTO User { get; set; }
        public ObservableCollection<FingerViewModel> FingerViewModels { get; set; }

        public DeviceFunctionAssignmentsViewModel(UserOverviewDTO user, ObservableCollection<FingerViewModel> fingerViewModels)
        {
            User = user;
            FingerViewModels = fingerViewModels;
        }
    }
}
