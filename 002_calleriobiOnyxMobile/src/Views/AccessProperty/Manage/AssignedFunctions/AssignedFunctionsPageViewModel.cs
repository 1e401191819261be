/*
 * Drives the page that shows, per access point, the functions assigned to one access property:
 * either a finger passed in as "SelectedAccessProperty" or the current user's smartphone property
 * loaded from the local-mode cache. Initialize reads the navigation parameters first.
 * OnNavigatedTo then loads access points, devices, functions and webhooks into
 * FunctionsForAccessPoint, and CalculateAssignments records a baseline in oldAssignments and
 * oldEmptyAssignments. Adding functions is a round trip: AddFunctionsAsync stores
 * AddSelectedAccessPointId and opens the list page, and the next HandleOnNavigatedToAsync attaches
 * the returned functions to that access point. Saving recomputes the assignments, sends only lists
 * that differ from the baseline, refreshes device rules and asks each affected access point to
 * resynchronise; after every change to the list, the plus button and placeholder entries are
 * rebuilt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.FingerSelection;
using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty.Assignment;
using callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.TimeSchedule;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Models;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Manage.AssignedFunctions
{
    public class AssignedFunctionsPageViewModel : PageViewModel, IInitialize
    {
        /// <summary>
        /// Prefix for the warning logged in
        /// TriggerUpdateAccesspropertiesOnAccessPointIdentificationDevicesAsync.
        /// </summary>
        private const string Tag = "AssignedFunctionsPageViewModel";

        /// <summary>
        /// Each client is held as a provider, and the private properties below read ServiceClient
        /// from it on every use.
        /// </summary>
        private readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesClientProvider;
        private readonly IAssignFunctionWizard assignFunctionWizard;
        private readonly INewUserWizard newUserWizard;
        private readonly IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider;
        private readonly ILogger<AssignedFunctionsPageViewModel> logger;
        private readonly IServiceClientProvider<IAccessPropertyAssignmentServiceClient>
            accessPropertyAssignmentClientProvider;

        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly IServiceClientProvider<ITimeScheduleService> timeScheduleServiceProvider;

        /// <summary>
        /// Filled from the finger's FingerId in CheckAndRetrieveParameters: the absolute value of
        /// its numeric id, and the hand from FingerId.IsRightHand().
        /// </summary>
        private int selectedFinger;
        private bool isRightHand;
        private bool isSmartphoneAssignment;
        private bool isCreateUserWizard;
        /// <summary>
        /// Set by the two save methods and read right after them by OnSaveAsync and OnContinueAsync
        /// to pick the next page or dialog.
        /// </summary>
        private bool noFunctionsAssigned = false;
        /// <summary>
        /// Only ever switched to true, from the "DisableNavigatingOnDone" parameter; when set, Save
        /// skips the no-functions dialog and always goes back.
        /// </summary>
        private bool disableNavigatingOnDone = false;
        /// <summary>
        /// Source of the access property id when IsSmartphoneAssignment is false;
        /// CheckAndRetrieveParameters requires it on that path.
        /// </summary>
        private FingerDTO accessProperty;
        /// <summary>
        /// Loaded in GetAssignedFunctionsAsync as the single smartphone property of UserId; its Id
        /// is used for all smartphone saves.
        /// </summary>
        private Core.LocalMode.DataModel.AccessProperty smartphoneAccessProperty;
        private List<AssignedFunctionsViewModel> functionsForAccessPoint;
        /// <summary>
        /// Baseline from the last load or successful send. While these stay null, both save methods
        /// return true without sending anything.
        /// </summary>
        private List<FunctionApAccessPropertyAssignmentDto> oldAssignments;
        private List<FunctionApAccessPropertyAssignmentDto> oldEmptyAssignments;
        /// <summary>
        /// Access point whose plus button opened the list page; cleared in the finally block of
        /// HandleOnNavigatedToAsync once the returned functions are attached.
        /// </summary>
        private int? AddSelectedAccessPointId;

        private readonly IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookServiceClientProvider;

        /// <summary>
        /// Every dependency except baseServices is null-checked here; baseServices goes to the base
        /// class. The add and remove commands cast their payload to FunctionViewModel, so another
        /// payload type fails the cast.
        /// </summary>
        public AssignedFunctionsPageViewModel(IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider, IUserInteractionService userInteractionService, IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider, IBaseServices baseServices, IAssignFunctionWizard assignFunctionWizard, IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesClientProvider, IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider, ILogger<AssignedFunctionsPageViewModel> logger, IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookServiceClientProvider, IServiceClientProvider<IAccessPropertyAssignmentServiceClient> accessPropertyAssignmentClientProvider, IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider, INewUserWizard newUserWizard, IServiceClientProvider<ITimeScheduleService> timeScheduleServiceProvider)
            : base(baseServices)
        {
            this.assignFunctionWizard = assignFunctionWizard ?? throw new ArgumentNullException(nameof(assignFunctionWizard));
            this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.deviceRulesClientProvider = deviceRulesClientProvider ?? throw new ArgumentNullException(nameof(deviceRulesClientProvider));
            this.templateSharingClientProvider = templateSharingClientProvider ?? throw new ArgumentNullException(nameof(templateSharingClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.functionWebhookServiceClientProvider = functionWebhookServiceClientProvider ?? throw new ArgumentNullException(nameof(functionWebhookServiceClientProvider));
            this.accessPropertyAssignmentClientProvider = accessPropertyAssignmentClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyAssignmentClientProvider));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));
            this.timeScheduleServiceProvider = timeScheduleServiceProvider ?? throw new ArgumentNullException(nameof(timeScheduleServiceProvider));

            // Back uses CreateCommand rather than LoadingCommand; BackAsync sets IsBusy itself
            // around the save.
            BackCommand = this.CreateCommand(BackAsync);
            AddFunctionsCommand = LoadingCommand<object>(async payload => await AddFunctionsAsync((FunctionViewModel)payload));
            RemoveFunctionCommand = LoadingCommand<object>(async payload => await RemoveFunctionAsync((FunctionViewModel)payload));
            SaveCommand = LoadingCommand(OnSaveAsync);
            ContinueCommand = LoadingCommand(OnContinueAsync);
        }

        private IAccessPropertyServiceClient AccessPropertyClient => accessPropertyClientProvider.ServiceClient;

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        private IAccessPropertySharingServiceClient TemplateSharingServiceClient => templateSharingClientProvider.ServiceClient;
        private IDeviceRulesServiceClient DeviceRulesServiceClient => deviceRulesClientProvider.ServiceClient;
        private IAccessPropertyAssignmentServiceClient AccessPropertyAssignmentServiceClient =>
            accessPropertyAssignmentClientProvider.ServiceClient;

        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;
        private ITimeScheduleService TimeScheduleService => timeScheduleServiceProvider.ServiceClient;
        private IFunctionWebhookServiceClient FunctionWebhookServiceClient => functionWebhookServiceClientProvider.ServiceClient;

        public Guid UserId { get; set; }

        /// <summary>
        /// Hides the base member of the same name so the value raises change notification through
        /// SetProperty.
        /// </summary>
        public new bool IsRightHand
        {
            get => isRightHand;
            set => SetProperty(ref isRightHand, value);
        }

        public bool IsSmartphoneAssignment
        {
            get => isSmartphoneAssignment;
            set => SetProperty(ref isSmartphoneAssignment, value);
        }

        public bool IsCreateUserWizard
        {
            get => isCreateUserWizard;
            set => SetProperty(ref isCreateUserWizard, value);
        }

        public new int SelectedFinger
        {
            get => selectedFinger;
            set => SetProperty(ref selectedFinger, value);
        }

        /// <summary>
        /// One entry per access point with identification devices. Edits inside the list do not go
        /// through this setter, so RemoveFunctionAsync raises the change notification by hand.
        /// </summary>
        public List<AssignedFunctionsViewModel> FunctionsForAccessPoint
        {
            get => functionsForAccessPoint;
            set => SetProperty(ref functionsForAccessPoint, value);
        }

        /// <summary>
        /// Only set on the smartphone path, from StateSynchronizer.LoadFromCacheAsync.
        /// </summary>
        public Core.LocalMode.DataModel.LocalModeSystem LocalModeSystem { get; set; }

        public ICommand BackCommand { get;  }

        public ICommand AddFunctionsCommand { get; }

        public ICommand RemoveFunctionCommand { get; }

        public ICommandAdapter SaveCommand { get; }

        public ICommandAdapter ContinueCommand { get; }

        /// <summary>
        /// Prism calls this before OnNavigatedTo, so the user id, flags and access property are in
        /// place before the list loads.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            CheckAndRetrieveParameters(parameters);
        }

        /// <summary>
        /// True only when some access point holds an entry that is neither dummy nor placeholder; a
        /// null list makes the comparison null == true, which is false.
        /// </summary>
        internal bool CanSave()
        {
            return FunctionsForAccessPoint?
                .Select(x => x.Function)
                .Any(function => function.Any(x => !x.IsDummy && !x.IsPlaceHolder)) == true;
        }

        /// <summary>
        /// When disableNavigatingOnDone is set, the save runs without the no-functions alert and
        /// the page always goes back. Otherwise the page stays when the save reports true (Back
        /// picked in the no-functions dialog, or the save failed). When it reports false, the
        /// wizard decides the next page, which depends on whether the save found no functions.
        /// </summary>
        private async Task OnSaveAsync()
        {
            // The no-functions dialog is shown only when disableNavigatingOnDone is false, because
            // its negation is passed as showAlertWhenNoFunctions.
            if (await AssignFunctionsToAccessPropertyAsync(!disableNavigatingOnDone).ConfigureAwait(true)
                || disableNavigatingOnDone)
            {
                if (disableNavigatingOnDone)
                {
                    await NavigationService.GoBackAsync();
                }

                return;
            }

            // True when the save ran with no assigned functions at all and the user chose Continue
            // in the dialog.
            if (noFunctionsAssigned)
            {
                var endWizardResult = assignFunctionWizard.FinishFunctionAssignment();
                await NavigationService.NavigateAsync(endWizardResult);
            }
            else
            {
                var finishAssigment = assignFunctionWizard.AssignedFunctions(true);
                await NavigationService.NavigateAsync(finishAssigment);
            }
        }

        /// <summary>
        /// Continue in the create-user wizard: saves through SaveNewlyAssignFunctionsAsync. With no
        /// functions it shows a dialog that only has Ok and stays on the page; otherwise the wizard
        /// moves on for UserId.
        /// </summary>
        private async Task OnContinueAsync()
        {
            // The returned bool is ignored; the outcome is read from noFunctionsAssigned, which
            // this call sets to true on an empty list and to false before sending.
            await SaveNewlyAssignFunctionsAsync();
            if (noFunctionsAssigned)
            {
                await userInteractionService.DisplayDialogAsync(Translations.NoFunctionAssignedTitle, Translations.NoFunctionAssignedSmartphoneMessage, Translations.Ok);
                return;
            }

            var navigationResult =  newUserWizard.AssignedFunctionForUser(UserId);
            await NavigationService.NavigateAsync(navigationResult);
            
        }

        /// <summary>
        /// Leaves the wizard for the detail page of UserId without saving anything.
        /// </summary>
        private async Task BackToUserDetailsAsync()
        {
            var navigationParameters = new NavigationParameters {{"SelectedUserId", UserId}};
            await NavigationService.NavigateAsync(nameof(Views.Users.UserDetail.UserDetailPage), navigationParameters);
        }

        /// <summary>
        /// Prism calls this override as async void, so failures cannot reach the caller;
        /// HandleOnNavigatedToAsync catches its own exceptions.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
           base.OnNavigatedTo(parameters);
           await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }


        /// <summary>
        /// Runs on the first arrival and again on each return from the assign-functions list page.
        /// IsBusy is cleared on every path, including both catch blocks.
        /// </summary>
        public async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            IsBusy = true;
            RaisePropertyChanged(nameof(IsCreateUserWizard));

            try
            {
                // Present when coming back from the list page, under the same key that
                // AddFunctionsAsync sends out. Only entries whose IsValid() is true are attached.
                if (parameters.TryGetValue("AssignedFunctions", out List<FunctionViewModel> assignedFunctions))
                {
                    var validFunctions = assignedFunctions.Where(x => x.IsValid());
                    
                    // The test does not depend on the function, so all valid functions go to the
                    // single group whose AccessPoint.Id equals AddSelectedAccessPointId. Each gets
                    // that id as its Payload.
                    foreach (var accessPoint in FunctionsForAccessPoint)
                    {
                        foreach (var function in validFunctions)
                        {
                            // Comparing the nullable id with an int is false when the id is null,
                            // so an arrival that AddFunctionsAsync did not start attaches nothing.
                            if (AddSelectedAccessPointId == accessPoint.AccessPoint.Id)
                            {
                                function.Payload = accessPoint.AccessPoint.Id;
                                function.IsEnabled = true;
                                accessPoint.Function.Add(function);
                            }
                        }
                    }
                }

                // Loads from the services only when there is no list yet. Returning from the list
                // page keeps the unsaved edits in memory; an empty list, such as when no access
                // point has identification devices, is loaded again on every arrival.
                if (FunctionsForAccessPoint == null || !FunctionsForAccessPoint.Any())
                {
                    await GetAccessPointsForFunctionsListAsync();
                }

                // Runs after the merge, so the plus button disappears once an access point reaches
                // its total and its placeholder gives way to real entries.
                await AddPlusButtonAndPlaceHolderAsync(FunctionsForAccessPoint);

                IsBusy = false;
            }
            catch (ForbiddenException)
            {
                IsBusy = false;
                await NavigationService.NavigateAsync(nameof(Views.SystemChoice.SystemForbidden.UserLoggedOutPage));
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex);
            }
            finally
            {
                // Clearing the id keeps a later arrival from attaching functions to the same
                // access point again.
                SaveCommand.RaiseCanExecuteChanged();
                AddSelectedAccessPointId = null;
            }
        }

        /// <summary>
        /// Reads the parameters in a fixed order. On the smartphone path it returns early, so
        /// "SelectedAccessProperty" and "DisableNavigatingOnDone" are neither read nor required
        /// there.
        /// </summary>
        private void CheckAndRetrieveParameters(INavigationParameters parameters)
        {
            if (parameters != null && parameters.TryGetValue("SelectedUserId", out Guid selectedUserId))
            {
                this.UserId = selectedUserId;
            }

            // True only when the key exists and holds true; a missing key or null parameters gives
            // false.
            IsCreateUserWizard = parameters != null && parameters.TryGetValue("IsCreateUserWizard", out bool IsCreateUserWizardValue) && IsCreateUserWizardValue;
            RaisePropertyChanged(nameof(IsCreateUserWizard));

            if (parameters?.TryGetValue("IsSmartphoneAssignment", out bool isSmartphoneAssignment) == true && isSmartphoneAssignment)
            {
                this.IsSmartphoneAssignment = true;
                return;
            }

            if (parameters != null && parameters.TryGetValue("SelectedAccessProperty", out FingerDTO accessProperty))
            {
                this.accessProperty = accessProperty;
                // For example, a FingerId whose numeric value is -3 gives SelectedFinger 3; which
                // hand it belongs to comes from IsRightHand().
                this.SelectedFinger = Math.Abs((int)this.accessProperty.FingerId);
                this.IsRightHand = this.accessProperty.FingerId.IsRightHand();
            }
            else
            {
                // A missing finger is passed to ExceptionHelper.ThrowNewArgumentNullException with
                // the key name "SelectedAccessProperty".
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAccessProperty");
            }

            if (parameters?.TryGetValue("DisableNavigatingOnDone", out bool disableNavigatingOnDone) == true && disableNavigatingOnDone)
            {
                this.disableNavigatingOnDone = disableNavigatingOnDone;
            }
        }

        /// <summary>
        /// Returns two lists: the functions assigned to the access property, each carrying its
        /// access points, and webhook/access-point pairs for assignments whose function id is not
        /// among those functions.
        /// </summary>
        private async Task<Tuple<List<FunctionOverviewAccessPointDTO>, List<WebhookAccessPointsOverview>>> GetAssignedFunctionsAsync(ICollection<AccessPointOverviewDTO> accessPointOverviewDTOs, IEnumerable<EncryptedFunctionWebhookDTO> functionWebhooks)
        {
            Guid accessPropertyId;

            if (IsSmartphoneAssignment)
            { 
                LocalModeSystem = await StateSynchronizer.LoadFromCacheAsync();

                // Single requires exactly one smartphone access property for UserId in the cache;
                // zero or several throw, and HandleOnNavigatedToAsync reports that as a connection
                // error.
                smartphoneAccessProperty = LocalModeSystem.AccessProperties
                    .Single(ap => ap.UserId == UserId && ap.Type == AccessPropertyTypeEnum.Smartphone);

                accessPropertyId = smartphoneAccessProperty.Id;
            }
            else
            {
                accessPropertyId = accessProperty.AccessPropertyId;
            }
            
            var functions = (await AccessPropertyClient.GetFunctionsForAccessPropertyAsync(accessPropertyId, true)).ToList();
            
            var currentAssignments = (await AccessPropertyAssignmentServiceClient.GetAccessPropertyAssignmentsAsync(
                new AccessPropertyAssignmentFilterDto(new HashSet<Guid>() { accessPropertyId }, null, null)));

            var webhooksWithAccessPoints = new List<WebhookAccessPointsOverview>();
            // The webhook pass runs only when some assignment's FunctionId is missing from
            // functions. For example, with functions {5, 7} and assignments to 5 and 9, it runs
            // over both assignments, and each one yields a pair only when a webhook with that
            // FunctionId exists and its access point is in the overview.
            if (currentAssignments.Any(x => functions.Exists(y => y.Id == x.FunctionId) is false))
            {
                foreach (var assignment in currentAssignments)
                {
                    var webhook =
                        functionWebhooks.FirstOrDefault(x => x.FunctionId == assignment.FunctionId);

                    var accessPoints = accessPointOverviewDTOs
                        .Where(x => x.Id == assignment.AccessPoint).ToList();
                    
                    if (webhook != default && accessPoints.Count > 0)
                    {
                        webhooksWithAccessPoints.Add(new WebhookAccessPointsOverview(webhook, accessPoints));
                    }
                }
            }

           
            return new Tuple<List<FunctionOverviewAccessPointDTO>, List<WebhookAccessPointsOverview>>(functions.ToList(),
                webhooksWithAccessPoints);
        }

        /// <summary>
        /// Builds FunctionsForAccessPoint with sequential requests: devices and functions are
        /// fetched one access point at a time, so N access points cost 2N calls after the three
        /// initial ones.
        /// </summary>
        private async Task GetAccessPointsForFunctionsListAsync()
        {
            var functions = new List<AssignedFunctionsViewModel>();

            var accessPoints = await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync();
            var functionWebhooks = await FunctionWebhookServiceClient.GetEncryptedFunctionWebhooksAsync();
            var assignedFunctionsAndWebhooks =
                await GetAssignedFunctionsAsync(accessPoints.ToList(), functionWebhooks);

            foreach (var accessPoint in accessPoints)
            {
                var devicesOfAccesspoint = await AccessPointClient.GetDevicesForAccessPointAsync(accessPoint.Id);

                var functionviewmodels = GetFunctionViewModels(accessPoint, assignedFunctionsAndWebhooks);

                var accessPointFunctions = await AccessPointClient.GetFunctionsForAccessPointAsync(accessPoint.Id);
                // The webhook count is added for every access point, not only webhooks assigned
                // there: 4 functions on the access point plus 2 webhooks gives 6.
                // AddPlusButtonAsync compares this total with the valid entries.
                var totalFunctionAmountForAccessPoint = accessPointFunctions.Count() + functionWebhooks.Count();

                // Access points without identification devices get no group, so they never appear
                // on the page and never take part in a save.
                if (devicesOfAccesspoint.IdentificationDevices.Count != 0)
                {
                    functions.Add(new AssignedFunctionsViewModel(accessPoint, devicesOfAccesspoint,
                        new ObservableCollection<FunctionViewModel>(functionviewmodels),
                        totalFunctionAmountForAccessPoint, IsSmartphoneAssignment));
                }
            }

            FunctionsForAccessPoint = functions;
            
            // Records the loaded state as the baseline. Until this runs, both save methods return
            // true early.
            CalculateAssignments(FunctionsForAccessPoint, out oldAssignments, out oldEmptyAssignments);
        }

        /// <summary>
        /// Existing functions and webhooks for one access point are listed enabled but not
        /// editable, functions first, then webhooks.
        /// </summary>
        private static List<FunctionViewModel> GetFunctionViewModels(AccessPointOverviewDTO accessPoint,
            Tuple<List<FunctionOverviewAccessPointDTO>, List<WebhookAccessPointsOverview>>
                assignedFunctionsAndWebhooks)
        {
            var functionviewmodels = new List<FunctionViewModel>();

            //add assigned functions
            var assignedFunctionsAndWebhooksAssignedToCurrentAccessPoint = assignedFunctionsAndWebhooks.Item1.Where(x => x.AccessPoints.Any(y=>y.Id ==accessPoint.Id));

            foreach (var ap in assignedFunctionsAndWebhooksAssignedToCurrentAccessPoint)
            {
                var viewModel = new FunctionViewModel(ap)
                {
                    IsEnabled = true,
                    IsEditable = false
                };

                functionviewmodels.Add(viewModel);
            }
            
            //add webhooks
            var assignedAccessPointWebhooks = assignedFunctionsAndWebhooks.Item2.Where(x => x.AccessPoints.Any(y=>y.Id ==accessPoint.Id));
            foreach (var ap in assignedAccessPointWebhooks)
            {
                var viewModel = new FunctionViewModel(ap.FunctionWebhook)
                {
                    IsEnabled = true,
                    IsEditable = false
                };
                functionviewmodels.Add(viewModel);
            }

            return functionviewmodels;
        }

        /// <summary>
        /// The order matters: AddPlaceHolder counts only valid or placeholder entries, so an access
        /// point holding just the plus button still gets a placeholder.
        /// </summary>
        private async Task AddPlusButtonAndPlaceHolderAsync(List<AssignedFunctionsViewModel> functions)
        {
            await AddPlusButtonAsync(functions);
            AddPlaceHolder(functions);
        }

        /// <summary>
        /// Shows at most one plus button per access point, placed first in the list. It appears
        /// while the valid entries are fewer than the total, or when the total is 0, and is removed
        /// once they reach it.
        /// </summary>
        private async Task AddPlusButtonAsync(List<AssignedFunctionsViewModel> functions)
        {
            foreach (var assignment in functions)
            {
                var validFunctions = assignment.Function.Count(fw => fw.IsValid());

                if (validFunctions < assignment.TotalFunctionAmountForAccessPoint ||
                    assignment.TotalFunctionAmountForAccessPoint == 0)
                {
                    var isAlreadyDummy = assignment.Function.Any(f => f.IsDummy);
                    if (!isAlreadyDummy)
                    {
                        // Awaited inside the loop, so the time-schedule check runs for one access
                        // point at a time.
                        assignment.Function.Insert(0, await CreatePlusButtonAsync(assignment));
                    }
                }
                else
                {
                    //Remove plus Button
                    assignment.Function.Remove(assignment.Function.FirstOrDefault(f => f.IsDummy));
                }
            }
        }

        /// <summary>
        /// Builds the plus button for one access point. Its Payload holds the access point id,
        /// which AddFunctionsAsync later casts back to int.
        /// </summary>
        private async Task<FunctionViewModel> CreatePlusButtonAsync(AssignedFunctionsViewModel function)
        {
            var functionModel = new FunctionViewModel(new FunctionOverviewAccessPointDTO())
            {
                Payload = function.AccessPoint.Id,
                OperationName = function.AccessPoint.Name,
                IsDummy = true,
                
            };
            
            // The service result is negated: when it reports that assignment must be prevented for
            // the group's device, the button is disabled, and tapping it shows the schedule dialog
            // instead of the list.
            var isEnabled = await TimeScheduleService.PreventFunctionAssignmentAsync(function.Device.DeviceId);
            functionModel.IsEnabled = !isEnabled;

            return functionModel;
        }

        /// <summary>
        /// Keeps exactly one placeholder in an access point that has no valid entries, and removes
        /// the first placeholder once a valid entry exists.
        /// </summary>
        private static void AddPlaceHolder(List<AssignedFunctionsViewModel> functions)
        {
            foreach (var assignment in functions)
            {
                var validFunctions =
                    assignment.Function.Count(function => function.IsValid() ||function.IsPlaceHolder);

                // No valid entry and no placeholder: one is appended after any plus button, and
                // the group is done.
                if (validFunctions == 0)
                {
                    var functionModel = new FunctionViewModel(new FunctionOverviewAccessPointDTO())
                    {
                        OperationName = assignment.AccessPoint.Name,
                        IsPlaceHolder = true
                    };
                    assignment.Function.Add(functionModel);
                    continue;
                }

                if (assignment.Function.Any(function => function.IsValid()))
                {
                    if (assignment.Function.Any(function => function.IsPlaceHolder))
                    {
                        assignment.Function.Remove(assignment.Function.FirstOrDefault(function => function.IsPlaceHolder));
                    }
                }
            }
        }

        private async Task BackAsync()
        {
            IsBusy = true;

            try
            {
                // Create-user wizard only: returns to user details and skips the save below.
                if (IsCreateUserWizard)
                {
                    await BackToUserDetailsAsync();
                    return;
                }
                
                // In the user wizard, Back skips saving. Elsewhere, the page goes back only when
                // the save returned false: the list was never loaded or the save went through.
                if (!await AssignFunctionsToAccessPropertyAsync(showAlertWhenNoFunctions: true).ConfigureAwait(true))
                {
                    await NavigationService.GoBackAsync();
                }
            }
            finally
            {
                IsBusy = false;
            }
            
        }

        /// <summary>
        /// Sends the current assignments only when they differ from the snapshot taken at load or
        /// the last save. Returns true when the caller should not simply go back: no baseline
        /// snapshot, the user picked Back in the no-functions dialog, or the save failed (the error
        /// handler returning null). Returns false when the list was never loaded or the save went
        /// through.
        /// </summary>
        private async Task<bool> AssignFunctionsToAccessPropertyAsync(bool showAlertWhenNoFunctions = true)
        {
            // No loaded list means nothing to save; false lets BackAsync go back.
            if (FunctionsForAccessPoint == null) return false;
            // Rebuilds both lists from the current page state so they can be compared with the
            // baseline.
            CalculateAssignments(FunctionsForAccessPoint, out var assignments, out var emptyAssignments);

            if (oldEmptyAssignments == null || oldAssignments == null)
            {
                return true;
            }

            // An empty assignments list means no access point holds a valid function;
            // emptyAssignments then has one entry per access point.
            if (!assignments.Any() && showAlertWhenNoFunctions)
            {
                noFunctionsAssigned = true;
                var alertMessage = IsSmartphoneAssignment
                    ? Translations.NoFunctionAssignedSmartphoneMessage
                    : Translations.NoFunctionAssignedMessage;

                // The call answers false when the second button, Back, is chosen; the flag is
                // reset so OnSaveAsync does not treat the save as finished.
                if (!await userInteractionService.DisplayDialogAsync(Translations.NoFunctionAssignedTitle,
                        alertMessage,
                        Translations.Continue, Translations.Back))
                {
                    noFunctionsAssigned = false;
                    return true;
                }
            }

            // Both lists are checked against their own baselines so the additions and the
            // clearings can be sent separately.
            var functionApAccessPropertyAssignmentDtoIEnumerableEqualityComparer =
                new FunctionApAccessPropertyAssignmentDtoIEnumerableEqualityComparer();
            bool areAssignmentsEqual =
                functionApAccessPropertyAssignmentDtoIEnumerableEqualityComparer.Equals(oldAssignments,
                    assignments);
            bool areEmptyAssignmentsEqual =
                functionApAccessPropertyAssignmentDtoIEnumerableEqualityComparer.Equals(oldEmptyAssignments,
                    emptyAssignments);

            return await ExceptionHelper.HandleForbiddenAndShowDataAccessErrorOnExceptionAsync(async () =>
            {
                var accessPropertyId = IsSmartphoneAssignment
                    ? smartphoneAccessProperty.Id
                    : accessProperty.AccessPropertyId;

                // When anything differs, every access point in the list is sent again, not only
                // the changed ones. The baseline moves only after the loop, so a failure midway
                // leaves it unchanged and the next save resends all of them.
                if (!areAssignmentsEqual)
                {
                    foreach (var assignment in assignments)
                    {
                        await AccessPropertyClient.AssignAccessPropertyToFunctionsAndAccessPointAsync(
                            accessPropertyId, assignment);
                    }

                    oldAssignments = assignments;
                }

                if (!areEmptyAssignmentsEqual)
                {
                    foreach (var emptyAssignment in emptyAssignments)
                    {
                        await AccessPropertyClient.AssignAccessPropertyToFunctionsAndAccessPointAsync(
                            accessPropertyId, emptyAssignment);
                    }

                    oldEmptyAssignments = emptyAssignments;
                }

                // Device rules and synchronisation run once, and only when something was sent.
                // Both full lists are passed, so every listed access point gets a sync request.
                if (!areAssignmentsEqual || !areEmptyAssignmentsEqual)
                {
                    await DeviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync();
                    await TriggerUpdateAccesspropertiesOnAccessPointIdentificationDevicesAsync(assignments, emptyAssignments);
                }
            }, NavigationService, userInteractionService) == null;
        }

        /// <summary>
        /// Wizard save for the smartphone property: there is no baseline comparison, no sending of
        /// empty assignments and no device-rule update. Exceptions are not caught here, and every
        /// path that returns gives true.
        /// </summary>
        private async Task<bool> SaveNewlyAssignFunctionsAsync()
        {
            if (FunctionsForAccessPoint == null) return false;
            CalculateAssignments(FunctionsForAccessPoint, out var assignments, out var emptyAssignments);

            if (oldEmptyAssignments == null || oldAssignments == null)
            {
                return true;
            }

            if (!assignments.Any())
            {
                noFunctionsAssigned = true;
                return true;
            }

            noFunctionsAssigned = false;

            foreach (var assignment in assignments)
            {
                await AccessPropertyClient.AssignAccessPropertyToFunctionsAndAccessPointAsync(smartphoneAccessProperty.Id,
                    assignment);
            }

            return true;
        }

        /// <summary>
        /// Opens the function list for the access point in the tapped plus button's Payload. A
        /// disabled plus button shows the time-schedule dialog instead.
        /// </summary>
        private async Task AddFunctionsAsync(FunctionViewModel function)
        {
            try
            {
                if (function.IsDummy && !function.IsEnabled)
                {
                    await TimeScheduleService.ShowAssignmentNotPossibleDialogAsync();
                    return;
                }

                IsBusy = true;
                string titleText;
                if (IsBionyxMode)
                {
                    // The finger's display name comes from a resource looked up by
                    // FingerId.ToString() and is inserted into the list title.
                    titleText = string.Format(CultureInfo.CurrentCulture, Translations.AssignFunctionListTitle,
                        Translations.ResourceManager.GetString(accessProperty.FingerId.ToString(), CultureInfo.CurrentCulture));
                }
                else
                {
                    titleText = Translations.Smarthome;
                }

                // Stored so that HandleOnNavigatedToAsync, when the list page returns, adds the
                // chosen functions to this access point.
                AddSelectedAccessPointId = (int)function.Payload;
                List<FunctionViewModel> alreadyAssignedFunctions = new List<FunctionViewModel>();
                // Only valid, non-dummy entries are passed on as already assigned, so the plus
                // button itself is not sent.
                FunctionsForAccessPoint.Where(x => x.AccessPoint.Id == (int)function.Payload)
                    .ForEach(x => alreadyAssignedFunctions.AddRange(x.Function.Where(y => y.IsValid() && !y.IsDummy)));

                var navigationParameters = new NavigationParameters
                {
                    { "TitleText", titleText },
                    { "AssignedFunctions", alreadyAssignedFunctions },
                    { "SelectedAccessPointId", AddSelectedAccessPointId.Value }
                };

                await NavigationService.NavigateAsync(nameof(Views.Function.AssignFunction.List.AssignFunctionsListPage), navigationParameters);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Removes the entry from every access point that contains it, then the finally block
        /// rebuilds the plus button and placeholder, notifies the view and refreshes whether Save
        /// can run. The list is edited in place, hence the manual change notification.
        /// </summary>
        private async Task RemoveFunctionAsync(FunctionViewModel function)
        {
            IsBusy = true;

            try
            {
                foreach (var assignment in FunctionsForAccessPoint)
                {
                    if (assignment.Function.Contains(function))
                    {
                        assignment.Function.Remove(function);
                    }
                }
            }
            finally
            {
                await AddPlusButtonAndPlaceHolderAsync(FunctionsForAccessPoint);
                RaisePropertyChanged(nameof(FunctionsForAccessPoint));
                SaveCommand.RaiseCanExecuteChanged();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Requests one synchronisation per access point found in either list. Duplicates are
        /// removed and the ids sorted: assignments on [3, 1] and empty ones on [3, 2] give calls
        /// for 1, 2 and 3 in that order.
        /// </summary>
        private async Task TriggerUpdateAccesspropertiesOnAccessPointIdentificationDevicesAsync(
            List<FunctionApAccessPropertyAssignmentDto> assignments,
            List<FunctionApAccessPropertyAssignmentDto> emptyAssignments)
        {
            var apIdListOfChangedAssignments = assignments.Select(s => s.AccessPointId).ToList();
            apIdListOfChangedAssignments.AddRange(emptyAssignments.Select(s => s.AccessPointId).ToList());
            apIdListOfChangedAssignments = apIdListOfChangedAssignments.Distinct().ToList();
            apIdListOfChangedAssignments.Sort();

            if (apIdListOfChangedAssignments.Any())
            {
                foreach (var apId in apIdListOfChangedAssignments)
                {
                    try
                    {
                        await TemplateSharingServiceClient
                            .TriggerSynchronizeAccessPropertiesForAccessPointAssignedIdentificationDevicesAsync(
                                apId);
                    }
                    catch (Exception e)
                    {
                        // A failing access point is logged as a warning and the loop goes on, so
                        // one failure neither stops the others nor fails the save.
                        logger.LogWarning(e,
                            $"{Tag}.AssignFunctionsToAccessPropertyAsync: TriggerSynchronizeAccessPropertiesForAccessPointAssignedIdentificationDevicesAsync[{apId}] caued an Exception");
                    }
                }
            }
        }

        /// <summary>
        /// Turns the page state into one DTO per access point. Each access point lands in exactly
        /// one list: assignments when it holds valid functions (for example ids 12 and 15 give
        /// FunctionIds [12, 15]), otherwise emptyAssignments with an empty array. This is how a
        /// save clears an access point.
        /// </summary>
        private static void CalculateAssignments(List<AssignedFunctionsViewModel> functionsForAccessPoint,
            out List<FunctionApAccessPropertyAssignmentDto> assignments,
            out List<FunctionApAccessPropertyAssignmentDto> emptyAssignments)
        {
            assignments = new List<FunctionApAccessPropertyAssignmentDto>();
            emptyAssignments = new List<FunctionApAccessPropertyAssignmentDto>();

            foreach (var assignedFunction in functionsForAccessPoint)
            {
                var assignment = new FunctionApAccessPropertyAssignmentDto
                {
                    AccessPointId = assignedFunction.AccessPoint.Id
                };

                var functionIds = new List<int>();

                foreach (var function in assignedFunction.Function)
                {
                    // Only entries whose IsValid() is true contribute an id.
                    if (function.IsValid())
                    {
                        functionIds.Add(function.Function.Id);
                    }
                }

                if (functionIds.Any())
                {
                    assignment.FunctionIds = functionIds.ToArray();
                    assignments.Add(assignment);
                }
                else
                {
                    assignment.FunctionIds = Array.Empty<int>();
                    emptyAssignments.Add(assignment);
                }
            }
        }
    }
}
