/*
 * Lets the user attach the device being onboarded to an access point, either an existing one, a
 * suggestion or a new name. InitializeAsync loads the current system's access points, or offers a
 * Home and a Garage suggestion when there are none. Typing a new name and selecting an entry clear
 * each other, so only one choice is ever active, and ContinueCommand is re-evaluated whenever
 * either changes. Continue creates or checks the access point, assigns the device (and its
 * secondary device), renames the device's first function and navigates to the target returned by
 * the wizard. Back asks for confirmation and then leaves onboarding.
 */
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.SelectIcon;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AddToAccessPoint
{
    public class AddToAccessPointPageViewModel : PageViewModel, IInitializeAsync
    {
        /// <summary>
        /// Prefix for the error log written in UpdateDevicePropertiesAsync.
        /// </summary>
        private const string Tag = nameof(AddToAccessPointPageViewModel);

        private readonly IOnboardingWizard onboardingWizard;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly ILogger<AddToAccessPointPageViewModel> logger;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IServiceClientProvider<IFunctionServiceClient> functionServiceClient;

        private string accessPointTitle;
        private string newAccessPointName;
        private AccessPointTypeEnum newAccessPointType;
        private IList<AccessPointOnboardingOverviewViewModel> accessPoints;
        private AccessPointOnboardingOverviewViewModel selectedAccessPoint;
        /// <summary>
        /// Stays null unless the navigation parameters carry "SelectedDevice". The continue logic
        /// treats null as a combined device, and the value is handed to the wizard's
        /// AddToAccessPoint as it is.
        /// </summary>
        private DeviceOverviewDTO selectedDevice;

        public AddToAccessPointPageViewModel(
            IOnboardingWizard onboardingWizard,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<AddToAccessPointPageViewModel> logger,
            IRuntimePlatform runtimePlatform,
            IServiceClientProvider<IFunctionServiceClient> functionServiceClient)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.functionServiceClient = functionServiceClient;

            ChangeIconCommand = this.CreateCommand(ChangeIconAsync);
            BackCommand = this.CreateCommand(OnBackAsync);
            // Both observed properties feed CanContinue, so the button's enabled state is
            // recomputed whenever the user types a name or picks an entry.
            ContinueCommand = this
                .CreateCommand(SetAccessPointAndNavigateNextPageAsync, CanContinue)
                .ObservesProperty(() => SelectedAccessPoint)
                .ObservesProperty(() => NewAccessPointName);
        }

        /// <summary>
        /// Each row is given 84 units, so three access points give 252. The result is null while
        /// the list is still unset.
        /// </summary>
        public double? AccessPointsCollectionHeight => AccessPoints?.Count * 84;

        public string AccessPointTitle
        {
            get => accessPointTitle;
            set
            {
                SetProperty(ref accessPointTitle, value);
            }
        }

        public string NewAccessPointName
        {
            get => newAccessPointName;
            set
            {
                SetProperty(ref newAccessPointName, value);

                // Picking a non-blank name drops any selected entry. The setter of
                // SelectedAccessPoint writes an empty name back, and that empty name fails this
                // check, so the two setters cannot call each other in a loop.
                if (!string.IsNullOrWhiteSpace(NewAccessPointName))
                {
                    SelectedAccessPoint = null;
                }
            }
        }

        public AccessPointTypeEnum NewAccessPointType
        {
            get => newAccessPointType;
            set
            {
                SetProperty(ref newAccessPointType, value);
            }
        }

        public AccessPointOnboardingOverviewViewModel SelectedAccessPoint
        {
            get => selectedAccessPoint;
            set
            {
                SetProperty(ref selectedAccessPoint, value);

                // Selecting an entry clears the typed name, so the continue logic never sees both
                // a name and a selection.
                if (SelectedAccessPoint != null)
                {
                    NewAccessPointName = string.Empty;
                }
            }
        }

        public IList<AccessPointOnboardingOverviewViewModel> AccessPoints
        {
            get => accessPoints;
            set
            {
                SetProperty(ref accessPoints, value);
                // The height is derived from the list, so the view is told to refresh it whenever
                // the list is replaced.
                RaisePropertyChanged(nameof(AccessPointsCollectionHeight));
            }
        }

        public ICommand ContinueCommand { get; }

        public ICommand ChangeIconCommand { get; set; }

        public ICommand BackCommand { get; }

        /// <summary>
        /// Resolved from the provider on every access rather than cached in a field.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        private IFunctionServiceClient FunctionClient => functionServiceClient.ServiceClient;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Uses the same "SelectedType" key that ChangeIconAsync sends, so a type passed in
            // with the navigation replaces the current icon type.
            if (parameters.TryGetValue("SelectedType", out AccessPointTypeEnum selectedType))
            {
                NewAccessPointType = selectedType;
            }

            if (parameters.TryGetValue("SelectedDevice", out DeviceOverviewDTO device))
            {
                selectedDevice = device;
            }
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Every initialization starts from the Home type, whatever type was set before.
            NewAccessPointType = AccessPointTypeEnum.Home;
            try
            {
                AccessPointTitle = Translations.AccessPoints;
                AccessPoints = await LoadAccessPointsAsync().ConfigureAwait(true);
                // An empty result switches both the title and the list to the two suggestions, so
                // the page never shows an empty list after a successful load.
                if (!AccessPoints.Any())
                {
                    AccessPointTitle = Translations.AssignAccessPointSuggestions;
                    AccessPoints = CreateAccessPointSuggestions();
                }
            }
            catch (Exception ex)
            {
                // On a failure, AccessPoints keeps its previous value and the error is shown
                // through the shared connection-error handling instead of being rethrown.
                logger.LogError(ex.Message);

                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task OnBackAsync()
        {
            var didConfirmCancel = await userInteractionService.DisplayDialogAsync(
                Translations.CancelDeviceOnboardingAccessPointAssignmentTitle,
                Translations.CancelDeviceOnboardingAccessPointAssignmentMessage,
                Translations.Resume,
                Translations.Cancel).ConfigureAwait(true);

            // The dialog result decides the outcome: only false leads to leaving onboarding, and
            // true leaves the user on this page.
            if (!didConfirmCancel)
            {
                runtimePlatform.KeepScreenOn = false;

                // The device overview cache is invalidated before leaving, so later overview reads
                // do not reuse data from before this onboarding attempt.
                DeviceClient.InvalidateOverviewCache();

                if (BaseServices.appStateService.OnboardingMode == OnboardingMode.Setup)
                {
                    // In Setup mode the app returns straight to the dashboard's device tab. The
                    // leading slash makes this an absolute Prism navigation, which replaces the
                    // page stack.
                    await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
                    return;
                }

                // In any other mode the wizard decides where to go. ExitOnboardingAsync is awaited
                // first to get the navigation target.
                await NavigationService.NavigateAsync(await this.onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true)).ConfigureAwait(true);
            }
        }

        private async Task ChangeIconAsync()
        {
            var parameter = new NavigationParameters
            {
                { "SelectedType", NewAccessPointType },
            };

            await NavigationService.NavigateAsync(nameof(SelectIconPage), parameter).ConfigureAwait(true);
        }

        private async Task<IList<AccessPointOnboardingOverviewViewModel>> LoadAccessPointsAsync()
        {
            return (await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true))
                .Select(accessPoint => new AccessPointOnboardingOverviewViewModel(accessPoint)).ToList();
        }

        private IList<AccessPointOnboardingOverviewViewModel> CreateAccessPointSuggestions()
        {
            return new List<AccessPointOnboardingOverviewViewModel>
            {
                new AccessPointOnboardingOverviewViewModel
                (
                    new AccessPointOverviewDTO
                    {
                        Name = Translations.AssignAccessPointHomeSuggestion,
                        AccessPointType = AccessPointTypeEnum.Home
                    }
                ),
                new AccessPointOnboardingOverviewViewModel
                (
                    new AccessPointOverviewDTO
                    {
                        Name = Translations.AssignAccessPointGarageSuggestion,
                        AccessPointType = AccessPointTypeEnum.Garage
                    }
                )
            };
        }

        private bool CanContinue()
        {
            // Continuing is allowed when the typed name passes DisplayNameValidator or when an
            // entry is selected. A whitespace name with no selection keeps the button disabled.
            return DisplayNameValidator.IsValid(NewAccessPointName) || SelectedAccessPoint != null;
        }

        private async Task SetAccessPointAndNavigateNextPageAsync()
        {
            // The typed name and the chosen type are the defaults, and a selected entry overrides
            // both.
            var accessPointName = NewAccessPointName;
            var accessPointType = NewAccessPointType;

            if (SelectedAccessPoint != null)
            {
                accessPointName = SelectedAccessPoint.AccessPoint.Name;
                accessPointType = SelectedAccessPoint.AccessPoint.AccessPointType;
            }

            // With no selection this is always a new access point. A selected suggestion also
            // counts as new, because its IsSuggestion value decides the outcome.
            var isNewAccessPoint = SelectedAccessPoint?.IsSuggestion ?? true;
            logger.LogInformation(TrackableEvent.OnboarderAccessPointCreation.ToString(), new Dictionary<string, string>
            {
                { "Step", "SearchDevices" },
                { "IsNewAccessPoint", $"{isNewAccessPoint}" }
            });

            try
            {
                IsBusy = true;
                AccessPointOverviewDTO accessPoint;

                if (isNewAccessPoint)
                {
                    // The name is checked before creation. A duplicate clears IsBusy before the
                    // dialog and returns, so nothing is created and the page stays usable.
                    var accessPointExists = await AccessPointClient.AccessPointExistsAsync(accessPointName).ConfigureAwait(true);

                    if (accessPointExists)
                    {
                        IsBusy = false;

                        await userInteractionService.DisplayDialogAsync(
                            Translations.AccessPointAlreadyExistsTitle,
                            string.Format(Translations.AccessPointAlreadyExistsText, accessPointName),
                            Translations.Ok).ConfigureAwait(true);

                        return;
                    }

                    accessPoint = await AccessPointClient.CreateAccessPointForLocationAsync(new AccessPointCreationDTO
                    {
                        AccessPointType = accessPointType,
                        Name = accessPointName
                    }).ConfigureAwait(true);
                }
                else
                {
                    accessPoint = SelectedAccessPoint.AccessPoint;
                    var assignedDevices = await AccessPointClient.GetDevicesForAccessPointAsync(accessPoint.Id).ConfigureAwait(true);

                    // This flag depends only on whether a device came in through the navigation
                    // parameters, not on the wizard's device.
                    var devIsCombi = selectedDevice == null;
                    var isCombi = onboardingWizard.StateService.SelectedDevice.IsCombi;
                    var ignoreCheck = false;
                    var devIsController = onboardingWizard.StateService.SelectedDevice?.ProductionDeviceTypeInfo?.PrimaryDevice.IsController() ?? false;
                    var deviceId = onboardingWizard.StateService.SelectedDevice.SerialNumber;
                    var tryAssignCombiCtlToFpDevFromOtherCombiDev = false;

                    // Decision for existing access points. If the wizard device is not combined, a
                    // navigated device that is a controller skips the limit check. If the wizard
                    // device is combined and the navigated device is a controller, the check is
                    // skipped when the access point has at most one identification device.
                    if (!isCombi)
                    {
                        if (!devIsCombi & devIsController)
                        {
                            ignoreCheck = true;
                        }
                    }
                    else if (!devIsCombi & devIsController)
                    {
                        if (assignedDevices is not null && assignedDevices.IdentificationDevices.Count <= 1)
                        {
                            ignoreCheck = true;
                        }

                        // Even when the check was skipped above, the controller's first connected
                        // device is looked up. If that device is not among the access point's
                        // identification devices, the check is forced back on and the flag is set.
                        // For example, an access point holding device X and a controller connected
                        // to Y gives the flag true and the error below.
                        var deviceInformation = await DeviceClient.GetDeviceInformationAsync(deviceId, true).ConfigureAwait(true);
                        if (deviceInformation != null && deviceInformation.ConnectedDevices != null && deviceInformation.ConnectedDevices.Any())
                        {
                            var conDev = deviceInformation.ConnectedDevices[0];
                            if (assignedDevices != null &&
                                assignedDevices.IdentificationDevices.FirstOrDefault(id => id.DeviceId == conDev.DeviceId) == null)
                            {
                                tryAssignCombiCtlToFpDevFromOtherCombiDev = true;
                                ignoreCheck = false;
                            }
                        }
                    }

                    // In every other case, an access point that already has identification devices
                    // rejects a device whose serial number is not among them. For example, access
                    // point devices A and B with device C shows the error. An access point with no
                    // identification devices always accepts.
                    if (!ignoreCheck && assignedDevices != null &&
                        assignedDevices.IdentificationDevices.Any() &&
                        (assignedDevices.IdentificationDevices.FirstOrDefault(dto => dto.DeviceId == deviceId) == null ||
                        tryAssignCombiCtlToFpDevFromOtherCombiDev))
                    {
                        IsBusy = false;

                        await userInteractionService.DisplayDialogAsync(
                            Translations.ErrorAddTooMuchDevicesTitle,
                            Translations.ErrorAddTooMuchDevicesMessage,
                            Translations.Ok).ConfigureAwait(true);

                        return;
                    }
                }

                // Order matters: the server assignment runs first and rethrows on failure, so the
                // function renaming and the navigation only happen after a successful assignment.
                await UpdateDevicePropertiesAsync(onboardingWizard.StateService.SelectedDevice, accessPoint.Id).ConfigureAwait(true);
                runtimePlatform.KeepScreenOn = false;
                await SetFunctionNameBasedOnAccessPointAsync(accessPointName).ConfigureAwait(true);
                // The wizard turns the chosen access point and the navigated device into the next
                // navigation target.
                var result = onboardingWizard.Device.AddToAccessPoint(accessPoint, selectedDevice);
                await NavigationService.NavigateAsync(result).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Any failure from the checks, the creation, the assignment, the renaming or the
                // navigation ends here. IsBusy is cleared so the user can retry.
                IsBusy = false;

                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Renames only the first function returned for the wizard's device, deriving the new name
        /// from the access point name through FunctionHelper with the Lock type. The function's
        /// current access points are fetched and sent back with the update, so its links are kept.
        /// The method returns quietly when there is no device or no function.
        /// </summary>
        private async Task SetFunctionNameBasedOnAccessPointAsync(string accessPointName)
        {
            if (onboardingWizard.StateService.SelectedDevice == null)
            {
                return;
            }

            var functions = await this.FunctionClient.GetFunctionsForDeviceAsync(this.onboardingWizard.StateService.SelectedDevice.SerialNumber).ConfigureAwait(true);
            var firstFunction = functions.FirstOrDefault();
            if (firstFunction == null)
            {
                return;
            }

            var accesspointsForFunctions = await this.AccessPointClient.GetAccessPointsForFunctionAsync(firstFunction.Id).ConfigureAwait(true);
            FunctionOverviewDTO function = firstFunction;
            // The variable points at the same object as firstFunction, so the new name is written
            // onto the fetched function before it is sent back.
            function.Name = await FunctionHelper.CreateValidFunctionNameAsync(accessPointName, FunctionClient, firstFunction.Name, FunctionTypeEnum.Lock).ConfigureAwait(true);
            var functionAccesspointPair = new FunctionOverviewAccessPointDTO(function, accesspointsForFunctions.ToList());
            await this.FunctionClient.UpdateFunctionAsync(functionAccesspointPair, this.onboardingWizard.StateService.SelectedDevice.SerialNumber).ConfigureAwait(true);
        }

        /// <summary>
        /// Sends one assignment request covering the device's serial number and, when present, its
        /// secondary device's id. For example, a device with a secondary device sends two ids.
        /// </summary>
        private async Task UpdateDevicePropertiesAsync(IDeviceConnection device, int accessPointId)
        {
            var deviceIds = new List<string>
                {
                    device.SerialNumber
                };

            var secondaryDevicId = device.SecondaryDevice;

            if (secondaryDevicId != null)
            {
                deviceIds.Add(secondaryDevicId.DeviceId);
            }

            var accessPointAssignmentDTO = new AssignAccessPointToDevicesDTO
            {
                AccessPointId = accessPointId,
                DeviceIds = deviceIds
            };

            // An assignment failure is logged and rethrown, so onboarding stops before the
            // renaming and navigation.
            try
            {
                await DeviceClient.AssignAccessPointToDevicesAsync(accessPointAssignmentDTO).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, Tag + "." + nameof(UpdateDevicePropertiesAsync) + ": Error Assigning Access Point");
                throw;
            }
        }
    }
}
