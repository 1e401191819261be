/*
 * Lets the user choose which enrolled fingers are assigned to one relay function, then saves that
 * choice. OnNavigatedTo reads three navigation parameters: the enrolled fingers, the relay
 * function being edited, and IDs of access properties that are already assigned but not shown
 * here. It orders the fingers by a fixed sequence and splits them into a left list (negative
 * finger id) and a right list (positive finger id) for the view. DoneAsync joins the selected
 * fingers' access property IDs with the other IDs and sends one assignment. It then refreshes the
 * device rules and navigates back with the relay function. DoneAsync dereferences EnrolledFingers
 * and CurrentRelayFunction, so both must have arrived through navigation before DoneCommand runs.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.Localization;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments
{
    public class FingerAssignmentOverviewPageViewModel : PageViewModel
    {
        private readonly IAccessPropertyServiceClient AccessPropertyClient;
        private readonly IDeviceRulesServiceClient DeviceRulesClient;
        private readonly IUserInteractionService userInteractionService;

        public ObservableCollection<FingerViewModel> EnrolledFingers { get; set; }
        public ObservableCollection<FingerViewModel> EnrolledFingersLeft { get; set; }
        public ObservableCollection<FingerViewModel> EnrolledFingersRight { get; set; }
        /// <summary>
        /// Appended unchanged to every assignment DoneAsync sends; a navigation parameter replaces
        /// the whole list, otherwise it stays the empty list from the constructor.
        /// </summary>
        public List<Guid> OtherAccessPropertyIds { get; set; }

        /// <summary>
        /// Whether or not left fingers are available (to determine if header has to be shown in the view) 
        /// </summary>
        public bool HasLeftFingers { get => EnrolledFingersLeft != null && EnrolledFingersLeft.Any(); }
        /// <summary>
        /// Whether or not right fingers are available (to determine if header has to be shown in the view) 
        /// </summary>
        public bool HasRightFingers { get => EnrolledFingersRight != null && EnrolledFingersRight.Any(); }

        private RelayFunctionViewModel currentRelayFunction;
        public RelayFunctionViewModel CurrentRelayFunction
        {
            get => currentRelayFunction;
            set => SetProperty(ref currentRelayFunction, value);
        }
        public ICommand BackCommand { get; }
        public ICommand DoneCommand { get; }

        // user should be able to enroll fingers in this order
        private readonly int[] customFingerSortOrder = new int[] { -2, -1, -3, -4, -5, 2, 1, 3, 4, 5 };

        public FingerAssignmentOverviewPageViewModel(
            IAccessPropertyServiceClient accessPropertyServiceClient,
            IDeviceRulesServiceClient deviceRulesClient,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices) : base(baseServices)
        {
            AccessPropertyClient = accessPropertyServiceClient ?? throw new ArgumentNullException(nameof(accessPropertyServiceClient));
            DeviceRulesClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            EnrolledFingersLeft = new ObservableCollection<FingerViewModel>();
            EnrolledFingersRight = new ObservableCollection<FingerViewModel>();
            OtherAccessPropertyIds = new List<Guid>();

            BackCommand = this.CreateCommand(BackAsync);
            DoneCommand = this.CreateCommand(DoneAsync);
        }

        private async Task DoneAsync()
        {
            IsBusy = true;
            // perform assignment
            List<Guid> selectedAccessPropertyIds = EnrolledFingers
                .Where(e => e.IsSelected)
                .Select(e => e.FingerDTO.AccessPropertyId)
                .ToList();
            // add already assigned access properties - which in this case is already assigned fingers to relays (not of this zone, so not editable here!)
            selectedAccessPropertyIds.AddRange(OtherAccessPropertyIds);

            // AccessPointId falls back to 0 when the relay function has no access points.
            FunctionAccessPropertiesAssignmentDTO fingerAssignment = new FunctionAccessPropertiesAssignmentDTO()
            {
                FunctionId = CurrentRelayFunction.FunctionId,
                AccessPropertyIds = selectedAccessPropertyIds,
                AccessPointId = CurrentRelayFunction.AccessPoints.FirstOrDefault()?.Id ?? 0
            };

            // If the assignment call throws, the device rules update is skipped and the error is
            // shown to the user; either way the page still navigates back.
            try
            {
                // Note: Every relay has just one doorstation -> AccessPointId is always the first AccessPointId of current collection!
                await AccessPropertyClient.AssignAccessPropertiesAsync(fingerAssignment).ConfigureAwait(true);
                await DeviceRulesClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }
            // IsBusy is only cleared after the back navigation has been awaited.
            await BackAsync().ConfigureAwait(true);
            IsBusy = false;
        }

        private async Task BackAsync()
        {
            // Returns the relay function under the same key this page reads in OnNavigatedTo.
            NavigationParameters naviParams = new NavigationParameters()
            {
                { "ChosenRelayForEdit", CurrentRelayFunction }
            };
            await NavigationService.GoBackAsync(naviParams).ConfigureAwait(true);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters == null)
            {
                return;
            }
            if (parameters.TryGetValue("EnrolledFingers", out IEnumerable<FingerViewModel> enrolledFingers))
            {
                // SplitFingers adds to the existing left and right collections without clearing
                // them. The Has flags are computed properties, so they need an explicit
                // notification to refresh bindings.
                EnrolledFingers = CustomFingerSortOrder(enrolledFingers);
                SplitFingers(EnrolledFingers);
                RaisePropertyChanged(nameof(EnrolledFingersLeft));
                RaisePropertyChanged(nameof(EnrolledFingersRight));
                RaisePropertyChanged(nameof(HasLeftFingers));
                RaisePropertyChanged(nameof(HasRightFingers));
            }

            if (parameters.TryGetValue("ChosenRelayForEdit", out RelayFunctionViewModel relayFunction))
            {
                CurrentRelayFunction = relayFunction;
                RaisePropertyChanged(nameof(CurrentRelayFunction));
            }

            // to show how many other fingers are already assigned on this relay, but not editable in this view
            if (parameters.TryGetValue("AssignedAccessProperties", out List<Guid> assignedAccessProperties))
            {
                OtherAccessPropertyIds = assignedAccessProperties;
            }
        }

        /// <summary>
        /// The sign of FingerId picks the hand, and a FingerId of 0 goes into neither list; the
        /// input order, already sorted, is kept within each list.
        /// </summary>
        private void SplitFingers(ObservableCollection<FingerViewModel> enrolledFingers)
        {
            foreach (var finger in enrolledFingers)
            {
                if ((int)finger.FingerDTO.FingerId < 0)
                {
                    EnrolledFingersLeft.Add(finger);
                }
                else if((int)finger.FingerDTO.FingerId > 0)
                {
                    EnrolledFingersRight.Add(finger);
                }
            }
        }

        /// <summary>
        /// Walks customFingerSortOrder and, for each id, takes the first enrolled finger carrying
        /// it, so duplicate ids keep only one finger. For example, enrolled ids 1, -1, 2 come out
        /// as -1, 2, 1, because -1 precedes 2 and 2 precedes 1 in the array.
        /// </summary>
        private ObservableCollection<FingerViewModel> CustomFingerSortOrder(IEnumerable<FingerViewModel> enrolledFingers)
        {
            // go through the fingers in the sort order and add them to the queue if they were enrolled
            ObservableCollection<FingerViewModel> sortedFingers = new ObservableCollection<FingerViewModel>();

            Queue<FingerViewModel> sortedFingerQueue = new Queue<FingerViewModel>();

            for (int i = 0; i < customFingerSortOrder.Length; i++)
            {
                if (enrolledFingers.Any(f => (int)f.FingerDTO.FingerId == customFingerSortOrder[i]))
                {
                    sortedFingerQueue.Enqueue(enrolledFingers.FirstOrDefault(f => (int)f.FingerDTO.FingerId == customFingerSortOrder[i]));
                }
            }

            // Copies the queue into the returned collection in dequeue order.
            foreach (FingerViewModel sortedFingerViewModel in sortedFingerQueue.ToList())
            {
                sortedFingers.Add(sortedFingerViewModel); 
            }

            return sortedFingers;
        }
    }
}
