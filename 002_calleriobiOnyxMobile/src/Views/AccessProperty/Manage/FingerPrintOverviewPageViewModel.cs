/*
 * Drives a page that shows one user's fingerprints and lets the operator remove, enroll, re-enroll
 * or open the assigned functions of a selected finger. InitializeAsync reads the user id and two
 * permission flags from the navigation parameters, fetches the system limits, then loads the
 * user's fingers into accessProperties and EnrolledFingers. The UI flags and opacities are
 * computed properties, so each setter that changes their inputs raises change notifications for
 * them by hand. Choosing a finger, or returning to the page, starts a background check that shows
 * a hint when the enrolled finger has no access property assignments. The commands depend on
 * accessProperties and currentUserId, so they only work once InitializeAsync has loaded them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty.Assignment;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Common.Errors;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Common.Wizard;
using AsyncAwaitBestPractices;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Manage
{
    /// <summary>
    /// InitializeAsync receives the navigation parameters through IInitializeAsync, and
    /// OnNavigatedTo comes from the PageViewModel base.
    /// </summary>
    public class FingerPrintOverviewPageViewModel : PageViewModel, IInitializeAsync
    {
        /// <summary>
        /// Each service is held as a provider, and the private properties below read its
        /// ServiceClient on every use rather than caching the client.
        /// </summary>
        readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;
        readonly IAppStateService appStateService;
        readonly IUserInteractionService userInteractionService;
        readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        readonly IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider;
        readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesClientProvider;
        readonly ILogger<FingerPrintOverviewPageViewModel> logger;
        readonly IServiceClientProvider<IAccessPropertyAssignmentServiceClient> accessPropertyAssignmentClientProvider;

        /// <summary>
        /// Set from the "SelectedUserId" parameter and reused for every reload, for the back
        /// navigation and for the enrollment data.
        /// </summary>
        Guid currentUserId;

        FingerIdentifier selectedFinger;
        /// <summary>
        /// Commands read this field directly; the IsModificationAllowed property only adds change
        /// notification for RemoveFingerOpacity.
        /// </summary>
        bool isModificationAllowed = false;
        /// <summary>
        /// Set only in InitializeAsync and raises no notification of its own, so CanEditFunctions
        /// picks it up when EnrolledFingers, SelectedFinger or SystemLimits next change.
        /// </summary>
        bool isModificationFunctionsAllowed = false;

        /// <summary>
        /// Holds every finger entry the backend returned, enrolled or not, and is null until the
        /// first load; lookups by SelectedFinger use First, which throws when no entry matches.
        /// </summary>
        IEnumerable<FingerDTO> accessProperties;

        ObservableCollection<FingerIdentifier> enrolledFingers;
        List<FingerIdentifier> selectableFingers;

        
        SystemLimitsDto systemLimits;
        bool showNoAccessPointHint;


        IAccessPropertyAssignmentServiceClient AccessPropertyAssignmentServiceClient => accessPropertyAssignmentClientProvider.ServiceClient;

        IDeviceRulesServiceClient DeviceRulesService => deviceRulesClientProvider.ServiceClient;

        ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        IEnrollAccessPropertyWizard EnrollAccessPropertyWizard => enrollAccessPropertyWizardProvider.ServiceClient;

        IAccessPropertyServiceClient AccessPropertyClient => accessPropertyClientProvider.ServiceClient;

        
        /// <summary>
        /// The dependent flags are raised only when the collection is replaced, so code that adds
        /// or removes items in place would leave CanAddNewFingerprint and the opacities stale.
        /// </summary>
        public ObservableCollection<FingerIdentifier> EnrolledFingers
        {
            get { return enrolledFingers; }
            set
            {
                SetProperty(ref enrolledFingers, value);
                RaisePropertyChanged(nameof(IsSelectedFingerEnrolled));
                RaisePropertyChanged(nameof(CanAddNewFingerprint));
                RaisePropertyChanged(nameof(CanReEnrollFingerprint));
                RaisePropertyChanged(nameof(CanEditFunctions));
                RaisePropertyChanged(nameof(EnrollFingerPrintOpacity));
                RaisePropertyChanged(nameof(ReEnrollFingerPrintOpacity));
            }
        }

        public List<FingerIdentifier> SelectableFingers
        {
            get { return selectableFingers; }
            set { SetProperty(ref selectableFingers, value); }
        }

        /// <summary>
        /// Setting the finger refreshes the enrollment flags and, for any non-default value, starts
        /// the hint check without awaiting it, so the setter returns before the check finishes.
        /// </summary>
        public FingerIdentifier SelectedFinger
        {
            get { return selectedFinger; }
            set 
            { 
                SetProperty(ref selectedFinger, value); 
                RaisePropertyChanged(nameof(IsSelectedFingerEnrolled));
                RaisePropertyChanged(nameof(CanEditFunctions));
                if (value != default)
                {
                    CheckNoFunctionsHintAsync(value).SafeFireAndForget();
                }
            }
        }

        public bool ShowNoAccessPointHint
        {
            get { return showNoAccessPointHint; }
            set { SetProperty(ref showNoAccessPointHint, value); }
        }

        /// <summary>
        /// The hint is shown only for an enrolled finger whose access property has no assignments.
        /// For a finger that is not enrolled, or when EnrolledFingers is null and
        /// IsSelectedFingerEnrolled is null, it is cleared. Errors from the assignment query are
        /// handed to ExceptionHelper together with the navigation and interaction services.
        /// </summary>
        async Task CheckNoFunctionsHintAsync(FingerIdentifier fingerIdentifier)
        {
            if (IsSelectedFingerEnrolled == true)
            {
                // Enrollment means the finger came from accessProperties, so a matching entry is
                // expected here.
                var accessPropertyOfFinger = accessProperties.First(finger => finger.FingerId == fingerIdentifier);

                await ExceptionHelper.HandleForbiddenAndShowDataAccessErrorOnExceptionAsync(async () =>
                {
                    // Filters assignments by the single access property id of this finger.
                    var accessPropertyAssignments = await AccessPropertyAssignmentServiceClient.GetAccessPropertyAssignmentsAsync(new AccessPropertyAssignmentFilterDto(accessPropertyIds: new HashSet<Guid>() { accessPropertyOfFinger.AccessPropertyId })).ConfigureAwait(true);
                    if (accessPropertyAssignments.Any())
                    {
                        ShowNoAccessPointHint = false;
                    }
                    else
                    {
                        ShowNoAccessPointHint = true;
                    }
                }, NavigationService, userInteractionService).ConfigureAwait(true);        
            }
            else
            {
                ShowNoAccessPointHint = false;
            }
        }

        /// <summary>
        /// Null rather than false while EnrolledFingers is null, which is why callers compare with
        /// true or read Value.
        /// </summary>
        public bool? IsSelectedFingerEnrolled => EnrolledFingers?.Contains(SelectedFinger);

        public double ReEnrollFingerPrintOpacity => CanReEnrollFingerprint ? 1.0 : 0.5;

        /// <summary>
        /// Needs both an enrolled selected finger and the functions permission from the navigation
        /// parameters.
        /// </summary>
        public bool CanEditFunctions => EnrolledFingers?.Contains(SelectedFinger) == true && isModificationFunctionsAllowed;

        /// <summary>
        /// Adding needs room below the limit, while re-enrolling below allows the limit itself.
        /// With MaxFpCountPerUser 2 and two fingers enrolled, CanAddNewFingerprint is false and
        /// CanReEnrollFingerprint is true. Without limits the maximum is 0, so adding is never
        /// allowed and re-enrolling only while the list is empty.
        /// </summary>
        public bool CanAddNewFingerprint => EnrolledFingers != null && EnrolledFingers.Count < (SystemLimits?.MaxFpCountPerUser ?? 0) && IsModificationAllowed;

        public bool CanReEnrollFingerprint => EnrolledFingers != null && EnrolledFingers.Count <= (SystemLimits?.MaxFpCountPerUser ?? 0) && IsModificationAllowed;

        /// <summary>
        /// InitializeAsync sets this before SystemLimits, whose setter then raises the enroll and
        /// re-enroll flags that read this value.
        /// </summary>
        public bool IsModificationAllowed
        {
            get => isModificationAllowed;
            set
            {
                SetProperty(ref isModificationAllowed, value);
                RaisePropertyChanged(nameof(RemoveFingerOpacity));
            }
        }

        public double RemoveFingerOpacity => isModificationAllowed ? 1.0 : 0.5;

        public double EnrollFingerPrintOpacity => CanAddNewFingerprint ? 1.0 : 0.5;

        /// <summary>
        /// The limits feed both count checks, so replacing them re-raises every flag and opacity
        /// derived from those checks.
        /// </summary>
        public SystemLimitsDto SystemLimits
        {
            get { return systemLimits; }
            set
            {
                SetProperty(ref systemLimits, value);
                RaisePropertyChanged(nameof(CanAddNewFingerprint));
                RaisePropertyChanged(nameof(CanReEnrollFingerprint));
                RaisePropertyChanged(nameof(CanEditFunctions));
                RaisePropertyChanged(nameof(ReEnrollFingerPrintOpacity));
                RaisePropertyChanged(nameof(EnrollFingerPrintOpacity));
            }
        }

        public ICommand BackCommand { get; }
        public ICommand FunctionsCommand { get; }
        public ICommand RemoveFingerCommand { get; }
        public ICommand EnrollFingerPrintCommand { get; }
        public ICommand ReEnrollFingerPrintCommand { get; }

        /// <summary>
        /// Every dependency is required, and a null one throws ArgumentNullException before any
        /// command is created.
        /// </summary>
        public FingerPrintOverviewPageViewModel(IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider, IAppStateService stateService, IUserInteractionService userInteractionService, IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider, IBaseServices baseServices, IServiceClientProvider<ISystemServiceClient> systemClientProvider, IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesClientProvider, IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider, ILogger<FingerPrintOverviewPageViewModel> logger, IServiceClientProvider<IAccessPropertyAssignmentServiceClient> accessPropertyAssignmentClientProvider) : base(baseServices)
        {
            this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
            this.appStateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.enrollAccessPropertyWizardProvider = enrollAccessPropertyWizardProvider ?? throw new ArgumentNullException(nameof(enrollAccessPropertyWizardProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.deviceRulesClientProvider = deviceRulesClientProvider ?? throw new ArgumentNullException(nameof(deviceRulesClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.accessPropertyAssignmentClientProvider = accessPropertyAssignmentClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyAssignmentClientProvider));

            BackCommand = this.CreateCommand(GoBackAsync);
            FunctionsCommand = this.CreateCommand(GoToFunctionsAsync);
            RemoveFingerCommand = this.CreateCommand(RemoveFingerAsync);
            // Enroll and re-enroll share one method and differ only in the flag that picks which
            // limit check applies.
            EnrollFingerPrintCommand = this.CreateCommand(async () => { await EnrollOrReEnrollFingerprintAsync().ConfigureAwait(true); });
            ReEnrollFingerPrintCommand = this.CreateCommand(async () => { await EnrollOrReEnrollFingerprintAsync(true).ConfigureAwait(true); });
        }

        /// <summary>
        /// InitializeFingers runs first so the collections exist even if a later step fails. A
        /// missing or mistyped parameter makes its cast throw and ends in the general catch. The
        /// limits are fetched before the fingers so the count checks see real limits once
        /// EnrolledFingers is replaced.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {

            try
            {
                InitializeFingers();

                currentUserId = (Guid)parameters["SelectedUserId"];
                IsModificationAllowed = (bool)parameters["AllowModification"];
                isModificationFunctionsAllowed = (bool)parameters["AllowModificationFunction"];

                var limits = await SystemClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);
                SystemLimits = limits;

                await LoadEnrolledFingersAsync(currentUserId).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                // A forbidden response leaves this page for the logged-out page instead of showing
                // a connection error.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                // Any other failure shows a connection error and keeps whatever state was set
                // before the failing step.
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Re-runs the hint check each time the page appears, for example after returning from
            // the assigned functions page. Until fingers are loaded the selected finger is not in
            // EnrolledFingers, so the check only clears the hint.
            CheckNoFunctionsHintAsync(SelectedFinger).SafeFireAndForget();
        }

        /// <summary>
        /// An empty response leaves EnrolledFingers as it was. RemoveFingerAsync therefore calls
        /// InitializeFingers first, so removing the last finger ends in an empty list instead of
        /// the old one.
        /// </summary>
        async Task LoadEnrolledFingersAsync(Guid userId)
        {
            // fetch all fingers from the users
            var apiResponse = await AccessPropertyClient.GetEnrolledFingersForUserAsync(userId).ConfigureAwait(true);
            accessProperties = apiResponse;

            if (accessProperties.Any())
            {
                // extract all enrolled fingers
                EnrolledFingers = new ObservableCollection<FingerIdentifier>(accessProperties.Where(finger => finger.IsEnrolled == true).Select(finger => (FingerIdentifier)finger.FingerId));
            }
        }

        /// <summary>
        /// Resets EnrolledFingers to an empty list, offers every enum value except None, and
        /// selects RightIndex. That selection also starts a hint check through the SelectedFinger
        /// setter.
        /// </summary>
        void InitializeFingers()
        {
            EnrolledFingers = new ObservableCollection<FingerIdentifier>();

            SelectableFingers = Enum.GetValues(typeof(FingerIdentifier)).Cast<FingerIdentifier>().Except(new List<FingerIdentifier>() { FingerIdentifier.None }).ToList();

            SelectedFinger = SelectableFingers.Find(finger => finger == FingerIdentifier.RightIndex);

        }

        async Task GoBackAsync()
        {
            // Always reports the user details as changed so the detail page is given the same user
            // id together with that flag.
            var parameters = new NavigationParameters()
            {
                { "SelectedUserId", currentUserId },
                { "UserDetailsChanged", true }
            };

            await NavigationService.NavigateAsync("UserDetailPage", parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Opening the functions page needs at least one access point in the current system;
        /// otherwise a dialog explains this and nothing else happens.
        /// </summary>
        async Task GoToFunctionsAsync()
        {
            
            var accessPoints = await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
            if (!accessPoints.Any())
            {
                await userInteractionService.DisplayDialogAsync(Translations.AccessPointNecessaryForEnrollmentTitle, Translations.AccessPointNecessaryForEnrollmentText, Translations.Cancel).ConfigureAwait(true);
                return;
            }

            var navigationParameters = new NavigationParameters
            {
                { "SelectedAccessProperty", accessProperties.First(finger => finger.FingerId == SelectedFinger) },
                { "DisableNavigatingOnDone", true }
            };

            await NavigationService.NavigateAsync("AssignedFunctionsPage", navigationParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// The permission is checked before any lookup. The access property id is taken before the
        /// confirmation dialog so a cancel can still be logged with it.
        /// </summary>
        async Task RemoveFingerAsync()
        {
            if (!isModificationAllowed)
            {
                await ShowEnrollNewFingerPrintErrorDialogAsync().ConfigureAwait(true);
                return;
            }

            Guid accessPropertyId = accessProperties.First(finger => finger.FingerId == SelectedFinger).AccessPropertyId;

            var userDecision = await ShowPopUpDialogAsync().ConfigureAwait(true);

            if (!userDecision)
            {
                logger.LogInformation(nameof(TrackableEvent.DeleteFingerprintCanceled), new System.Collections.Generic.Dictionary<string, string>() { { "AccessPropertyId", accessPropertyId.ToString() } });
                return;
            }

            try
            {
                // Add a delay for UI
                ActivateBusyDelayed(1000);

                // Delete AccessProperty from the backend.
                await AccessPropertyClient.DeleteAccessPropertyAsync(accessPropertyId).ConfigureAwait(true);

                // DeviceRules update if fp occured
                await DeviceRulesService.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);

                logger.LogInformation(nameof(TrackableEvent.DeleteFingerprintCompleted), new System.Collections.Generic.Dictionary<string, string>() { { "AccessPropertyId", accessPropertyId.ToString() } });

                // Clearing first and then reloading rebuilds the list from the backend and moves
                // the selection back to RightIndex.
                InitializeFingers();
                await LoadEnrolledFingersAsync(currentUserId).ConfigureAwait(true);

                DeactivateBusyDelayed();
            }
            catch (Exception ex)
            {
                // The busy state is cleared before the error dialog so the dialog is not covered
                // by it.
                DeactivateBusyDelayed();
                await ShowErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Picks the confirmation text for the selected finger. Any value without a case, such as
        /// None, gets an empty question. The returned bool is what RemoveFingerAsync treats as
        /// consent to delete.
        /// </summary>
        async Task<bool> ShowPopUpDialogAsync()
        {
            string question = "";

            switch (SelectedFinger)
            {
                default: question = ""; break;

                case FingerIdentifier.RightIndex: question = Translations.RemoveRightIndexFingerSecurityQuestionMessage; break;
                case FingerIdentifier.RightMiddle: question = Translations.RemoveRightMiddleFingerSecurityQuestionMessage; break;
                case FingerIdentifier.RightRing: question = Translations.RemoveRightRingFingerSecurityQuestionMessage; break;
                case FingerIdentifier.RightLittle: question = Translations.RemoveRightLittleFingerSecurityQuestionMessage; break;
                case FingerIdentifier.RightThumb: question = Translations.RemoveRightThumbSecurityQuestionMessage; break;

                case FingerIdentifier.LeftLittle: question = Translations.RemoveLeftLittleFingerSecurityQuestionMessage; break;
                case FingerIdentifier.LeftRing: question = Translations.RemoveLeftRingFingerSecurityQuestionMessage; break;
                case FingerIdentifier.LeftMiddle: question = Translations.RemoveLeftMiddleFingerSecurityQuestionMessage; break;
                case FingerIdentifier.LeftIndex: question = Translations.RemoveLeftIndexFingerSecurityQuestionMessage; break;
                case FingerIdentifier.LeftThumb: question = Translations.RemoveLeftThumbSecurityQuestionMessage; break;
            }

            var userDecision = await userInteractionService.DisplayDialogAsync(Translations.RemoveSecurityQuestionTitle, question, Translations.Delete, Translations.Cancel).ConfigureAwait(true);

            return userDecision;
        }

        /// <summary>
        /// Mirrors the question mapping with failure texts; the dialog task is returned without
        /// awaiting it, and the exception goes with it to DisplayErrorAsync.
        /// </summary>
        Task ShowErrorAsync(Exception ex)
        {
            string errorMsg = "";
            switch (SelectedFinger)
            {
                default: errorMsg = ""; break;

                case FingerIdentifier.RightIndex: errorMsg = Translations.RemoveRightIndexFingerFromSystemFailed; break;
                case FingerIdentifier.RightMiddle: errorMsg = Translations.RemoveRightMiddleFingerFromSystemFailed; break;
                case FingerIdentifier.RightRing: errorMsg = Translations.RemoveRightRingFingerFromSystemFailed; break;
                case FingerIdentifier.RightLittle: errorMsg = Translations.RemoveRightLittleFingerFromSystemFailed; break;
                case FingerIdentifier.RightThumb: errorMsg = Translations.RemoveRightThumbFromSystemFailed; break;

                case FingerIdentifier.LeftLittle: errorMsg = Translations.RemoveLeftLittleFingerFromSystemFailed; break;
                case FingerIdentifier.LeftRing: errorMsg = Translations.RemoveLeftRingFingerFromSystemFailed; break;
                case FingerIdentifier.LeftMiddle: errorMsg = Translations.RemoveLeftMiddleFingerFromSystemFailed; break;
                case FingerIdentifier.LeftIndex: errorMsg = Translations.RemoveLeftIndexFingerFromSystemFailed; break;
                case FingerIdentifier.LeftThumb: errorMsg = Translations.RemoveLeftThumbFromSystemFailed; break;
            }

            return userInteractionService.DisplayErrorAsync(Translations.Error, errorMsg, exception: ex);
        }

        /// <summary>
        /// The checks run in a fixed order: permission, devices in the current system, access
        /// points, then the fingerprint limit. Each failed check shows its own dialog and stops
        /// there.
        /// </summary>
        async Task EnrollOrReEnrollFingerprintAsync(bool reEnroll = false)
        {
            if (!isModificationAllowed)
            {
                await ShowEnrollNewFingerPrintErrorDialogAsync().ConfigureAwait(true);
                return;
            }

            // CurrentSystemId.Value throws when no current system is set.
            bool canEnrollNewAccessProperty = await SystemClient.HasDevicesAsync(appStateService.CurrentSystemId.Value).ConfigureAwait(true);
            if (canEnrollNewAccessProperty == false)
            {
                await userInteractionService.DisplayDialogAsync(Translations.AccessPropertyCannotBeEnrolledTitle, Translations.AccessPropertyCannotBeEnrolledMessage, Translations.Cancel).ConfigureAwait(true);
                return;
            }

            var accessPoints = await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
            if (!accessPoints.Any())
            {
                await userInteractionService.DisplayDialogAsync(Translations.AccessPointNecessaryForEnrollmentTitle, Translations.AccessPointNecessaryForEnrollmentText, Translations.Cancel).ConfigureAwait(true);
                return;
            }

            // The limit is decided from the counts already loaded, before the reload below.
            bool isAllowed = reEnroll ? CanReEnrollFingerprint : CanAddNewFingerprint;

            if (isAllowed)
            {
                // Reloads so IsSelectedFingerEnrolled reflects the backend before it is passed to
                // the wizard.
                await LoadEnrolledFingersAsync(currentUserId).ConfigureAwait(true);
            }

            // check the max fp count
            if (!isAllowed)
            {
                await userInteractionService.DisplayDialogAsync(Translations.MaxFingerprintsReachedTitle, Translations.MaxFingerprintsReachedText, Translations.Ok).ConfigureAwait(true);
                return;
            }

            // IsSelectedFingerEnrolled.Value is safe to read here because EnrolledFingers is never
            // null after initialization. Besides the user, the functions permission, the selected
            // finger and its enrolled state, two false flags are passed.
            FingerEnrollmentData enrollmentData = new FingerEnrollmentData(currentUserId, false, false, isModificationFunctionsAllowed, selectedFinger, IsSelectedFingerEnrolled.Value);
            // The wizard decides the next page, and this page only follows the result it returns.
            WizardNavigationResult navigateResult = await EnrollAccessPropertyWizard.StartEnrollNewAccessPropertyAsync(enrollmentData).ConfigureAwait(true);

            // Navigate away from this page to the next step
            await NavigationService.NavigateAsync(navigateResult).ConfigureAwait(true);

        }
   
        /// <summary>
        /// Shared by removal and enrollment whenever the AllowModification parameter was false.
        /// </summary>
        async Task ShowEnrollNewFingerPrintErrorDialogAsync()
        {
            await userInteractionService.DisplayDialogAsync(Translations.AddingOrDeleteingAccessPropertyNotAllowedTitle, Translations.AddingOrDeleteingAccessPropertyNotAllowedText, Translations.Ok).ConfigureAwait(true);
        }

    }
}
