/*
 * Handles the page shown after a fingerprint enrollment succeeds, and decides what happens next
 * with the access point's functions. On navigation, HandleOnNavigatedToAsync loads the access
 * point's functions, the system's fingerprint devices and a copy of the wizard's access property
 * id, then enables CanContinue. DoneAsync publishes UpdateApTemplatesEvent and then takes one of
 * three paths: it finishes enrollment, opens the assign-function wizard through AddFunctionsAsync,
 * or assigns every loaded function directly through SaveAsync. Both commands read the state filled
 * during navigation, so they depend on that load having finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentSuccess;

public class EnrollFingerprintSuccessPageViewModel : PageViewModel
{
    #region Services
    private readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;
    private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointServiceClientProvider;
    private readonly IAssignFunctionWizard assignFunctionWizard;
    private readonly IEnrollFingerprintWizard enrollFingerprintWizard;
    private readonly IUserInteractionService userInteractionService;
    private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider;
    private readonly ILogger<EnrollFingerprintSuccessPageViewModel> logger;
    private readonly IEventAggregator eventAggregator;
    private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
    #endregion

    #region Properties
    /// <summary>
    /// Each of these properties reads ServiceClient from its provider on every access, so each call
    /// uses whatever client the provider returns at that moment.
    /// </summary>
    private IAccessPropertyServiceClient AccessPropertyClient => accessPropertyClientProvider.ServiceClient;

    private IAccessPointServiceClient AccessPointClient => accessPointServiceClientProvider.ServiceClient;

    private IDeviceRulesServiceClient DeviceRulesService => deviceRulesServiceProvider.ServiceClient;

    private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
    #endregion

    #region Variables
    /// <summary>
    /// Stays null until HandleOnNavigatedToAsync runs, then holds a list copy of the access point's
    /// functions. SaveAsync sends all of their ids, and AddFunctionsAsync checks whether any exist.
    /// </summary>
    private IList<FunctionOverviewDTO>? functions;

    private bool functionAssignmentNotNeeded;
    /// <summary>
    /// Not read by this class's own logic and only set during navigation: true when the access
    /// point has exactly one function, otherwise equal to the wizard's re-enrollment flag.
    /// </summary>
    public bool FunctionAssignmentNotNeeded
    {
        get => functionAssignmentNotNeeded;
        set => SetProperty(ref functionAssignmentNotNeeded, value);
    }

    private bool canContinue;
    /// <summary>
    /// Becomes true only at the end of a successful navigation load, even when the access property
    /// id is empty; stays false if loading throws.
    /// </summary>
    public bool CanContinue
    {
        get => canContinue;
        set => SetProperty(ref canContinue, value);
    }

    private bool isXlineOrSline;
    public bool IsXlineOrSline
    {
        get => isXlineOrSline;
        set
        {
            SetProperty(ref isXlineOrSline, value);
            // ButtonText is computed from this field and has no setter of its own, so its change
            // must be raised here for bindings to refresh.
            RaisePropertyChanged(nameof(ButtonText));
        }
    }

    /// <summary>
    /// For example, true shows the SelectFunctionPageTitle text and false shows the Done text.
    /// </summary>
    public string ButtonText => isXlineOrSline ? Core.Localization.Translations.SelectFunctionPageTitle : Core.Localization.Translations.Done;

    /// <summary>
    /// Starts as an empty list so HasMoreThanOneFpDeviceInSystem returns false until the navigation
    /// load replaces it.
    /// </summary>
    private IEnumerable<DeviceOverviewDTO> fpDevices = new List<DeviceOverviewDTO>();
    #endregion

    #region Commands
    public ICommand DoneCommand { get; set; }

    public ICommand AddFunctionsCommand { get; set; }
    #endregion

    public EnrollFingerprintSuccessPageViewModel(
        IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider,
        IServiceClientProvider<IAccessPointServiceClient> accessPointServiceClientProvider,
        IAssignFunctionWizard assignFunctionWizard,
        IEnrollFingerprintWizard enrollFingerprintWizard,
        IUserInteractionService userInteractionService,
        IBaseServices baseServices,
        IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider,
        IEventAggregator eventAggregator,
        IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
        ILogger<EnrollFingerprintSuccessPageViewModel> logger) : base(baseServices)
    {
        this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
        this.accessPointServiceClientProvider = accessPointServiceClientProvider ?? throw new ArgumentNullException(nameof(accessPointServiceClientProvider));
        this.assignFunctionWizard = assignFunctionWizard ?? throw new ArgumentNullException(nameof(assignFunctionWizard));
        this.enrollFingerprintWizard = enrollFingerprintWizard ?? throw new ArgumentNullException(nameof(enrollFingerprintWizard));
        this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        this.deviceRulesServiceProvider = deviceRulesServiceProvider ?? throw new ArgumentNullException(nameof(deviceRulesServiceProvider));
        this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Done goes through the base LoadingCommand helper, while add-functions uses CreateCommand
        // with a bool-returning task.
        DoneCommand       = LoadingCommand(DoneAsync);
        AddFunctionsCommand = this.CreateCommand(AddFunctionsAsync);
    }

    /// <summary>
    /// Snapshot of the wizard's AccessPropertyId taken on navigation; SaveAsync falls back to it
    /// when the wizard's value is Guid.Empty at save time.
    /// </summary>
    Guid accessPropertyIdTemp;

    /// <summary>
    /// Navigation callbacks are void, so this is async void; a caller cannot await it, which is why
    /// every failure of the load is caught here, logged and shown as a connection error.
    /// </summary>
    public override async void OnNavigatedTo(INavigationParameters parameters)
    {
        base.OnNavigatedTo(parameters);
        try
        {
            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error loading data on navigation");
            await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Order matters: functions are loaded first because the assignment flag depends on their
    /// count, and CanContinue is set last so the page enables continuing only once all fields are
    /// filled.
    /// </summary>
    internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
    {
        var functions = await AccessPointClient.GetFunctionsForAccessPointAsync(enrollFingerprintWizard.FingerPrintEnrollmentData.AccessPointId).ConfigureAwait(true);
        this.functions = new List<FunctionOverviewDTO>(functions);

        // Example: one function gives true; three functions with IsReEnrollment false gives false.
        if (this.functions.Count == 1)
        {
            FunctionAssignmentNotNeeded = true;
        }
        else
        {
            FunctionAssignmentNotNeeded = enrollFingerprintWizard.FingerPrintEnrollmentData.IsReEnrollment;
        }

        var result = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
        // Keeps only devices whose type the shared helper classifies as fingerprint. Their count
        // later decides whether Done opens the assignment wizard.
        this.fpDevices = result.Where(d => callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsFingerprint(d.DeviceType)).ToList();

        accessPropertyIdTemp = enrollFingerprintWizard.AccessPropertyId;

        // An empty id is only logged; loading continues and CanContinue still becomes true.
        if (accessPropertyIdTemp == Guid.Empty)
        {
            logger.LogError("EnrollFingerprintSuccessPageViewModel.HandleOnNavigatedToAsync: AccessPropertyId is Guid.Empty.");
        }
        CanContinue = true;
    }

    /// <summary>
    /// Returns true only when functions exist and the assignment wizard was started. It returns
    /// false on the no-functions path or when anything throws.
    /// </summary>
    private async Task<bool> AddFunctionsAsync()
    {
        var success = false;
        try
            {
            WizardNavigationResult result;
            if (functions.Any())
            {
                // The finger's display text is found by using the Finger value's name as a
                // resource key in the current culture.
                var data = new AssignFunctionData(enrollFingerprintWizard.AccessPropertyId,
                    enrollFingerprintWizard.FingerPrintEnrollmentData.UserId,
                    Translations.ResourceManager.GetString(enrollFingerprintWizard.FingerPrintEnrollmentData.Finger.ToString(), System.Globalization.CultureInfo.CurrentCulture),
                    enrollFingerprintWizard.FingerPrintEnrollmentData.AccessPointId,
                    enrollFingerprintWizard.FingerPrintEnrollmentData.Finger);
                result = assignFunctionWizard.StartFunctionAssignment(data);
                success = true;
            }
            else
            {
                result = assignFunctionWizard.NoFunctionsAvailable();
            }

            // Enrollment is finished in both branches before navigating. The navigation target is
            // the assignment result, not FinishEnrollment's result.
            enrollFingerprintWizard.FinishEnrollment();

            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error adding funtion after enrollment");
            await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
        }
        return success;
    }

    private async Task DoneAsync()
    {
        try
        {
            // A publish failure is only logged, so completing the enrollment still proceeds.
            eventAggregator.GetEvent<UpdateApTemplatesEvent>().Publish();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Cannot publish UpdateApTemplatesEvent event");
        }
        // When the enrollment data does not ask for function assignment, the flow ends here with
        // the wizard's finish navigation.
        if (!enrollFingerprintWizard.FingerPrintEnrollmentData.AssignFunction)
        {
            var result = enrollFingerprintWizard.FinishEnrollment();
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
        else
        {
            // Setting the property here also updates ButtonText before the branch below is chosen.
            IsXlineOrSline = await IsXlineOrSlineAsync().ConfigureAwait(true);

            // Example: an access point with a single standard reader and only one fingerprint
            // device in the system takes the direct save path. Either an Xline/Sline device or two
            // fingerprint devices opens the wizard instead.
            if (IsXlineOrSline || HasMoreThanOneFpDeviceInSystem())
            {
                await AddFunctionsAsync().ConfigureAwait(true);
            }
            else
            {
                // On save failure, it navigates to AssignFunctionFailedPage with no parameters and
                // does not finish the enrollment.
                var result = await SaveAsync().ConfigureAwait(true) ? enrollFingerprintWizard.FinishEnrollment()
                    : new WizardNavigationResult("AssignFunctionFailedPage", null);
                await NavigationService.NavigateAsync(result).ConfigureAwait(true);
            }
        }
    }

    /// <summary>
    /// Assigns every loaded function to the access property at once. Returns true unless either
    /// remote call throws. An exception in the assignment skips the device rules update.
    /// </summary>
    private async Task<bool> SaveAsync()
    {
        logger.LogInformation("EnrollFingerprintSuccessPageViewModel.SaveAsync: entering method.");
        bool success = true;
        try
        {
            var functionApAccessPropertyAssignmentDto = new FunctionApAccessPropertyAssignmentDto()
            {
                AccessPointId = enrollFingerprintWizard.FingerPrintEnrollmentData.AccessPointId,
                FunctionIds = functions.Select(f => f.Id).ToArray()
            };

            var accessPropertyId = assignFunctionWizard.AssignFunctionData == null
                ? enrollFingerprintWizard.AccessPropertyId
                : enrollFingerprintWizard.AccessPropertyId;

            // Uses the id captured on navigation when the wizard's id is empty at this point, and
            // logs a warning.
            if(accessPropertyId == Guid.Empty)
            {
                accessPropertyId = accessPropertyIdTemp;
                logger.LogWarning($"EnrollFingerprintSuccessPageViewModel.SaveAsync: setting AccessProperty from accessPropertyIdTemp[{accessPropertyIdTemp}]");
            }

            await AccessPropertyClient.AssignAccessPropertyToFunctionsAndAccessPointAsync(
                accessPropertyId,
                functionApAccessPropertyAssignmentDto).ConfigureAwait(true);
            // Called only after the assignment call returns without throwing.
            await DeviceRulesService.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
        }
        catch(Exception ex)
        {
            logger.LogError(ex, "Failed to save assigned functions");
            success = false;
        }

        return success;
    }

    /// <summary>
    /// Returns false when either device collection is null or the call throws, so a lookup failure
    /// sends Done toward the direct save path unless the system has two or more fingerprint
    /// devices.
    /// </summary>
    private async Task<bool> IsXlineOrSlineAsync()
    {
        try
        {
            var result = await AccessPointClient.GetDevicesForAccessPointAsync(enrollFingerprintWizard.FingerPrintEnrollmentData.AccessPointId).ConfigureAwait(true);

            if (result?.IdentificationDevices == null || result?.ActorDevices == null)
            {
                return false;
            }

            // An identification device counts if it is Xline or Sline, but an actor device counts
            // only if it is Xline.
            return result.IdentificationDevices.Any(x => callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsXline(x.DeviceType) || callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsSline(x.DeviceType)) ||
                result.ActorDevices.Any(x => callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsXline(x.DeviceType));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error: Cannot get GetDevicesForAccessPointAsync");
            return false;
        }
    }

    private bool HasMoreThanOneFpDeviceInSystem()
    {
        // Counts the fingerprint devices captured at the last navigation load, with no new remote
        // call.
        return fpDevices.Count() >= 2;
    }
}
