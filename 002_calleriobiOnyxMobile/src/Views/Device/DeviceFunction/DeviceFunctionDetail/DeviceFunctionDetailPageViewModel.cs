/*
 * Backs a page that shows one relay function of a device, with its relay, its access points and
 * the actions on them. On each arrival, HandleOnNavigatedToAsync reads the device id and function
 * from the navigation parameters, loads the relay and access points from the service clients, and
 * then checks whether the user may edit functions. Pages opened from here get the current relay
 * function and access points as navigation parameters. When they return "ChosenRelayForEdit" or
 * "ChosenAccessPointsForRelay", those values replace the shown state. The fields deviceId,
 * function, CurrentRelayFunction and CurrentRelayFunctionAccessPoints are the state shared between
 * these steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Helper;
using Prism.Navigation;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail
{
    public class DeviceFunctionDetailPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userServiceClientProvider;
        private readonly IAppStateService appStateService;

        private ObservableCollection<AccessPointOverviewDTO> currentRelayFunctionAccessPoints;
        private RelayFunctionViewModel currentRelayFunction;
        private string header;
        private string relayHeader;
        private string deviceId;
        private bool showButtonPermission;
        private bool isFastFingerAssignmentEnabled;
        private FunctionOverviewDTO function;

        /// <summary>
        /// These properties read the provider's ServiceClient on every access instead of holding
        /// one client for the view model's lifetime.
        /// </summary>
        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        private IFunctionServiceClient FunctionClient => functionClientProvider.ServiceClient;

        private IUserServiceClient UserClient => userServiceClientProvider.ServiceClient;

        public RelayFunctionViewModel CurrentRelayFunction
        {
            get => currentRelayFunction;
            set
            {
                // TestCommand is derived from CurrentRelayFunction, so its change is raised here
                // as well; without it a bound test button would keep the old relay's command.
                SetProperty(ref currentRelayFunction, value);
                RaisePropertyChanged(nameof(TestCommand));
            }
        }

        public ObservableCollection<AccessPointOverviewDTO> CurrentRelayFunctionAccessPoints
        {
            get => currentRelayFunctionAccessPoints;
            set => SetProperty(ref currentRelayFunctionAccessPoints, value);
        }

        public string RelayHeader
        {
            get => relayHeader;
            set => SetProperty(ref relayHeader, value);
        }

        public string Header
        {
            get => header;
            set => SetProperty(ref header, value);
        }

        public bool ShowButtonPermission
        {
            get => showButtonPermission;
            set => SetProperty(ref showButtonPermission, value);
        }
        
        public bool IsFastFingerAssignmentEnabled
        {
            get => isFastFingerAssignmentEnabled;
            set => SetProperty(ref isFastFingerAssignmentEnabled, value);
        }

        public ICommand AuthorizedPersonsCommand { get; set; }

        public ICommand EditCommand { get; set; }

        /// <summary>
        /// Null when no relay function is set or it has no operation.
        /// </summary>
        public ICommand TestCommand => CurrentRelayFunction?.Operation?.Operation;

        public ICommand DoneCommand { get; set; }

        public ICommand AddAccessPointCommand { get; set; }

        public ICommand RemoveAccessPointCommand { get; set; }

        public ICommand GoBackCommand { get; }

        public DeviceFunctionDetailPageViewModel(
            IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IUserServiceClient> userServiceClientProvider,
            IAppStateService appStateService,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            TestConfiguration testConfiguration)
            : base(baseServices)
        {
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userServiceClientProvider = userServiceClientProvider ?? throw new ArgumentNullException(nameof(userServiceClientProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            // Set once at construction: true only when the test configuration flag is on and the
            // app is not in CompleteOnboarding mode. It gates AuthorizedPersonsAsync.
            this.IsFastFingerAssignmentEnabled = testConfiguration.EnableFastFingerAssignment 
                                                 && appStateService.OnboardingMode != SetOnboardingMode.OnboardingMode.CompleteOnboarding;
            // Raised explicitly, so bindings are notified even when the setter left the value
            // unchanged.
            this.RaisePropertyChanged(nameof(this.IsFastFingerAssignmentEnabled));

            AuthorizedPersonsCommand = this.CreateCommand(AuthorizedPersonsAsync);
            EditCommand = this.CreateCommand(EditFunctionAsync);
            AddAccessPointCommand = this.CreateCommand(AddAccessPointAsync);
            DoneCommand = this.CreateCommand(DoneAsync);
            // Takes the command parameter as object; RemoveAccessPoint filters it by type.
            RemoveAccessPointCommand = this.CreateCommand<object>(RemoveAccessPoint);
            GoBackCommand = this.CreateCommand(GoBackAsync);
        }

        private async Task GoBackAsync()
        {
            // Hands the device id back so the previous page can keep the same device selected.
            var navParams = new NavigationParameters
            {
                { "SelectedDeviceId", deviceId }
            };
            await NavigationService.GoBackAsync(navParams).ConfigureAwait(true);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            try
            {
                // Must run before the load: it sets the deviceId and function fields that the next
                // check and the load depend on.
                RetrieveDeviceDetailsFromParameters(parameters);

                // When coming back from another page without these parameters, the previous values
                // are kept while CurrentRelayFunction exists, so the relay and access points are
                // loaded again.
                if (deviceId != null && function != null)
                    await LoadRelayAndAccesspointsAsync(function, deviceId).ConfigureAwait(true);

                // Runs even when the load was skipped, so the edit permission is refreshed on
                // every arrival.
                await GetUserPermissionAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(exc).ConfigureAwait(true);
            }

            // A relay function returned by the edit page replaces the one just loaded. Device id
            // and function are rebuilt from it, so DoneAsync sends back the edited values.
            if (parameters.TryGetValue("ChosenRelayForEdit", out RelayFunctionViewModel reloadedRelayFunction)
                && reloadedRelayFunction is not null)
            {
                CurrentRelayFunction = reloadedRelayFunction;
                deviceId = reloadedRelayFunction.Relay.ActorDeviceId;
                // OnlineStatus is fixed to Online, and Operation falls back to Pulse when the
                // relay function has no operation.
                function = new FunctionOverviewDTO
                {
                    Duration = reloadedRelayFunction.Duration,
                    Id = reloadedRelayFunction.FunctionId,
                    Name = reloadedRelayFunction.Name,
                    RelayId = reloadedRelayFunction.Relay.Id,
                    OnlineStatus = DeviceOnlineStatus.Online,
                    Operation = reloadedRelayFunction.Operation?.RelayOperation ?? RelayOperationEnum.Pulse,
                    Type = reloadedRelayFunction.FunctionType.Type
                };

                // For Lock functions the access point list is reset to a new, empty collection.
                if (CurrentRelayFunction.FunctionType.Type == FunctionTypeEnum.Lock)
                {
                    // Both properties get the same instance, so later changes through either one
                    // show in the other.
                    CurrentRelayFunction.AccessPoints = CurrentRelayFunctionAccessPoints 
                                                            = new ObservableCollection<AccessPointOverviewDTO>();
                }
            }
            // A list returned by the add page replaces the access points. This needs
            // CurrentRelayFunction to be set, either by the load or by the block above.
            if (parameters.TryGetValue("ChosenAccessPointsForRelay", out List<AccessPointOverviewDTO> accessPoints))
            {
                CurrentRelayFunction.AccessPoints = CurrentRelayFunctionAccessPoints 
                    = new ObservableCollection<AccessPointOverviewDTO>(accessPoints);
            }
        }

        private async Task LoadRelayAndAccesspointsAsync(FunctionOverviewDTO function, string deviceId)
        {
            // The relay is picked by matching function.RelayId; FirstOrDefault yields null when no
            // relay matches.
            var relays = await DeviceClient.GetRelaysAsync(deviceId).ConfigureAwait(true);
            this.CurrentRelayFunction = RelayFunctionViewModel.CreateRelayFunctionWithKnownFunction(
                relays.FirstOrDefault(r => r.Id == function.RelayId),
                function,
                FunctionClient,
                userInteractionService);
            // Number is zero-based; for Number 0 the counter text is formatted with "1".
            this.RelayHeader = string.Format(CultureInfo.InvariantCulture,
                Translations.RelaySetupCounter,
                (CurrentRelayFunction.Number + 1).ToString(CultureInfo.InvariantCulture));
            // For example, the Function text followed by a space and the relay counter text.
            this.Header = Translations.Function + " " + RelayHeader;

            // Access points are fetched by function id, not by device or relay.
            var loadedAccessPoints = 
                await AccessPointClient.GetAccessPointsForFunctionAsync(function.Id).ConfigureAwait(true); 
            // One collection is shared by the view model and the relay function, so
            // RemoveAccessPoint changes both.
            this.CurrentRelayFunction.AccessPoints = CurrentRelayFunctionAccessPoints = new ObservableCollection<AccessPointOverviewDTO>(loadedAccessPoints);
        }
        
        private async Task AuthorizedPersonsAsync()
        {
            // Does nothing when fast finger assignment is disabled.
            if (IsFastFingerAssignmentEnabled)
            {
                var parameters = new NavigationParameters
                {
                    {"ChosenRelayForEdit", CurrentRelayFunction},
                    {"SelectedDeviceId", deviceId}
                };
                
                await NavigationService.NavigateAsync("DeviceFunctionAssignmentsPage", parameters).ConfigureAwait(true);
            }
        }

        private async Task EditFunctionAsync()
        {
            // The live collection is passed, not a copy; the edited relay comes back through
            // "ChosenRelayForEdit" in HandleOnNavigatedToAsync.
            var parameters = new NavigationParameters
            {
                {"ChosenRelayForEdit", CurrentRelayFunction},
                {"CurrentRelayFunctionAccessPoints", currentRelayFunctionAccessPoints}
            };

            await this.NavigationService.NavigateAsync("EditRelayFunctionPage", parameters).ConfigureAwait(true);
        }

        private async Task AddAccessPointAsync()
        {
            var parameters = new NavigationParameters
            {
                {"ChosenAccessPointsForRelay", CurrentRelayFunctionAccessPoints.ToList()},
                {"ChosenRelayForEdit", CurrentRelayFunction}
            };

            await this.NavigationService.NavigateAsync("AddAccessPointToRelayPage", parameters).ConfigureAwait(true);
        }

        private void RemoveAccessPoint(object accessPointToRemove)
        {
            // Parameters of any other type are ignored. Remove uses the collection's equality
            // check and does nothing when the item is not present.
            if (accessPointToRemove is AccessPointOverviewDTO accessPoint)
                CurrentRelayFunctionAccessPoints.Remove(accessPoint);
        }

        private async Task DoneAsync()
        {
            try
            {
                // A fresh copy of the current function is sent back; OnlineStatus is not copied
                // and keeps its default.
                var f = new FunctionOverviewDTO
                {
                    Id = function.Id,
                    Duration = function.Duration,
                    Name = function.Name,
                    RelayId = function.RelayId,
                    Operation = function.Operation,
                    Type = function.Type
                };
                var navParams = new NavigationParameters
                {
                    { "SelectedDeviceId", deviceId },
                    { "SelectedFunction", f}
                };
                await NavigationService.GoBackAsync(navParams).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(exc).ConfigureAwait(true);
            }
            finally
            {
                // Reset whether navigation succeeded or failed.
                IsBusy = false;
            }
        }

        #region Get Device Details From Parameters

        /// <summary>
        /// A missing parameter keeps the previous value only while CurrentRelayFunction exists. On
        /// a first arrival without it, the field becomes null and the load is skipped.
        /// </summary>
        private void RetrieveDeviceDetailsFromParameters(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("SelectedDeviceId", out string id))
                deviceId = id;
            else if (CurrentRelayFunction == null)
                deviceId = null;

            // The local variable shadows the field, hence this.function for the assignment.
            if (parameters.TryGetValue("SelectedFunction", out FunctionOverviewDTO function))
            {
                this.function = function;
            }
            else if (CurrentRelayFunction == null)
            {
                this.function = null;
            }
        }

        #endregion

        private async Task GetUserPermissionAsync()
        {
            // Re-fetched on each arrival rather than cached.
            var user = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

            // True only when the user's system roles grant write access to Functions in the app's
            // current system; this drives whether edit buttons are shown.
            ShowButtonPermission = PermissionHelper.CheckPermissionForUser(user.SystemRoles,
                appStateService.CurrentSystemId,
                PermissionGroupEnum.Functions,
                PermissionTypeEnum.Write);
        }
    }
}
