/*
 * Holds the editable state for one relay function: the selected function type, operation, name and
 * duration. Each edit is mirrored into the RelayFunctionViewModel passed in under the
 * "ChosenRelayForEdit" navigation key. CustomInitialize first builds the list of relay function
 * types. It then loads that relay function, selects its type and operation, copies its name and
 * duration, and starts a background firmware lookup that decides whether the on-time can be
 * changed. Choosing a type rebuilds the possible operations through FunctionTypeViewModel, and the
 * selection command generates a valid name before writing the new type back. A handler on the
 * model's own PropertyChanged event copies Duration, Name and SelectedRelayOperation into
 * RelayFunction, which is the state every path writes to.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using Prism.Mvvm;
using Prism.Navigation;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using System.Collections.ObjectModel;
using AsyncAwaitBestPractices;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    public class EditRelayFunctionViewModel : BaseControlViewModel, ICommandExecutionContext
    {
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;

        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        private readonly IAppStateService appStateService;

        /// <summary>
        /// Stored in seconds; the PropertyChanged handler converts it to milliseconds for
        /// RelayFunction.Duration.
        /// </summary>
        private double duration;

        private string name;

        /// <summary>
        /// Every set of Name clears this flag, and nothing in this class sets it to true.
        /// </summary>
        private bool functionNameExistsAlready;

        private FunctionTypeViewModel selectedFunctionType;

        private RelayOperationViewModel selectedRelayOperation;

        private RelayFunctionViewModel relayFunction;

        private ObservableCollection<RelayOperationViewModel> relayOperations;

        private ObservableCollection<FunctionTypeViewModel> relayFunctionTypes;

        private string relayFunctionPlaceholderText;

        /// <summary>
        /// Stays false until SetupDeviceRelayModificationAsync completes, so the on-time control
        /// shows at half opacity in the meantime.
        /// </summary>
        private bool deviceSupportsRelayOnTimeModification;

        private string relayOnTimeText;

        /// <summary>
        /// Reads the provider's ServiceClient on each access instead of caching it.
        /// </summary>
        private IFunctionServiceClient FunctionServiceClient
        {
            get => functionClientProvider.ServiceClient;
        }

        private IDeviceServiceClient DeviceServiceClient
        {
            get => deviceClientProvider.ServiceClient;
        }

        public RelayFunctionViewModel RelayFunction
        {
            get => relayFunction;
            private set => SetProperty(ref relayFunction, value);
        }

        public double Duration
        {
            get => duration;
            set
            {
                // Any value below half a second is replaced by 3 seconds. For example, 0.4 or a
                // stored duration of 0 becomes 3, while 0.5 is kept.
                if (value < 0.5)
                {
                    value = 3;
                }

                SetProperty(ref duration, value);
                // DurationText is computed, so it needs its own notification on each set, even
                // when SetProperty found no change.
                RaisePropertyChanged(nameof(DurationText));
            }
        }

        /// <summary>
        /// Uses one decimal in the current culture. For example, 2.5 gives "2.5" and then the
        /// localized seconds unit, or "2,5" under a comma-decimal culture.
        /// </summary>
        public string DurationText => string.Format(
            CultureInfo.CurrentCulture,
            "{0:N1} {1}",
            Duration,
            Translations.Sec);

        public string Name
        {
            get => name;
            set
            {
                SetProperty(ref name, value);
                // Any name edit, including a generated one, clears the duplicate-name flag; the
                // handler then copies the name into RelayFunction.
                FunctionNameExistsAlready = false;
            }
        }

        /// <summary>
        /// Set once from the loaded relay function and passed to
        /// FunctionHelper.CreateValidFunctionNameAsync together with the default name.
        /// </summary>
        public string OriginalName { get; set; }

        public bool FunctionNameExistsAlready
        {
            get => functionNameExistsAlready;
            set => SetProperty(ref functionNameExistsAlready, value);
        }

        public bool IsFunctionTypeNone
        {
            // A missing selection counts as no function, so IsRelayOperationDurationVisible is
            // false before any type is chosen.
            get => SelectedFunctionType == null || SelectedFunctionType.Type == FunctionTypeEnum.NoFunction;
        }

        public bool IsRelayOperationDurationVisible
        {
            // The onboarding mode is read from app state on every get, but change notification is
            // raised only from the SelectedFunctionType setter, so a mode change alone does not
            // refresh bindings.
            get => !IsFunctionTypeNone && appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.RelaySetup;
        }

        public ObservableCollection<RelayOperationViewModel> RelayOperations
        {
            get => relayOperations;
            set => SetProperty(ref relayOperations, value);
        }

        public ObservableCollection<FunctionTypeViewModel> RelayFunctionTypes
        {
            get => relayFunctionTypes;
            set => SetProperty(ref relayFunctionTypes, value);
        }

        public FunctionTypeViewModel SelectedFunctionType
        {
            get => selectedFunctionType;

            set
            {
                SetProperty(ref selectedFunctionType, value);
                // The dependent notifications and the rebuild of operations run even when
                // SetProperty found the value unchanged.
                RaisePropertyChanged(nameof(IsFunctionTypeNone));
                RaisePropertyChanged(nameof(IsRelayOperationDurationVisible));
                // Requires RelayFunction to be set, because UpdateRelayOperations reads its
                // FunctionId. Choosing a type also replaces SelectedRelayOperation and, through
                // the handler, RelayFunction.Operation.
                UpdateRelayOperations();
            }
        }

        public RelayOperationViewModel SelectedRelayOperation
        {
            get => selectedRelayOperation;
            set => SetProperty(ref selectedRelayOperation, value);
        }

        public ICommand RelayFunctionTypeSelectionChangedCommand { get; }

        public string RelayFunctionPlaceholderText
        {
            get => relayFunctionPlaceholderText;
            set => SetProperty(ref relayFunctionPlaceholderText, value);
        }

        public bool DeviceSupportsRelayOnTimeModification
        {
            get => deviceSupportsRelayOnTimeModification;
            set
            {
                SetProperty(ref deviceSupportsRelayOnTimeModification, value);
                RaisePropertyChanged(nameof(RelayOnTimeOpacity));
                // Runs whether or not the flag changed, so RelayOnTimeText is filled in once the
                // lookup completes, even when the result is false.
                UpdateRelayOnTimeText();
            }
        }

        public double RelayOnTimeOpacity
        {
            // Full opacity when the device can change the on-time, half when it cannot.
            get => DeviceSupportsRelayOnTimeModification ? 1 : 0.5;
        }

        public string RelayOnTimeText
        {
            get => relayOnTimeText;
            set => SetProperty(ref relayOnTimeText, value);
        }

        public IUserInteractionService UserInteractionService { get; set; }

        public EditRelayFunctionViewModel(IAppStateService appStateService, IServiceClientProvider<IFunctionServiceClient> functionClientProvider, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, IUserInteractionService userInteractionService)
        {
            // Only these three dependencies are null-checked; the user interaction service may be
            // null and is only forwarded to operation view models.
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            UserInteractionService = userInteractionService;

            RelayFunctionTypeSelectionChangedCommand = this.CreateCommand(OnRelayFunctionTypeSelectionChangedAsync);

            // Subscribing to its own event lets one handler mirror edits into RelayFunction, so
            // the individual setters need not do so.
            PropertyChanged += EditRelayFunctionViewModel_PropertyChanged;
        }

        /// <summary>
        /// The handler sets this on every raised Duration change, including the one made while the
        /// relay function is loaded, and this class never resets it.
        /// </summary>
        public bool DurationChanged { get; set; }

        private void EditRelayFunctionViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Edits made before a relay function is loaded are not mirrored anywhere.
            if (RelayFunction == null)
            {
                return;
            }

            if (e.PropertyName.Equals(nameof(Duration), StringComparison.Ordinal))
            {
                DurationChanged = true;
                // Seconds to milliseconds, for example 2.5 becomes 2500; Convert.ToInt32 rounds to
                // the nearest integer, with ties going to the even value.
                var msValue = Convert.ToInt32(Duration * 1000);
                RelayFunction.Duration = msValue;
                return;
            }

            if (e.PropertyName.Equals(nameof(Name), StringComparison.Ordinal))
            {
                RelayFunction.Name = this.Name;
                return;
            }

            if (e.PropertyName.Equals(nameof(SelectedRelayOperation), StringComparison.Ordinal))
            {
                RelayFunction.Operation = SelectedRelayOperation;
                RaisePropertyChanged(nameof(IsFunctionTypeNone));
            }
        }

        public void InitRelayFunctionsFromParameters()
        {
            // Takes every enum value for which IsRelayFunction holds, in declaration order;
            // Distinct drops duplicates that enum aliases would produce.
            RelayFunctionTypes = new ObservableCollection<FunctionTypeViewModel>(Enum.GetValues(typeof(FunctionTypeEnum)).Cast<FunctionTypeEnum>().Where(value => value.IsRelayFunction()).Distinct().Select(functionType => new FunctionTypeViewModel(functionType)));
            // Moves the first entry to the end, so [A, B, C] becomes [B, C, A]. An empty list
            // throws here because index 0 does not exist.
            RelayFunctionTypes.Move(0, RelayFunctionTypes.Count - 1);
        }

        /// <summary>
        /// Initializes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void CustomInitialize(INavigationParameters parameters)
        {
            // The types are built before the null check so the list is filled even without
            // parameters. They are also built before loading, so the selected-type lookup has
            // entries to match against.
            InitRelayFunctionsFromParameters();

            if (parameters == null)
            {
                return;
            }

            // When the key is absent or holds another type, nothing more is loaded and
            // RelayFunction stays null.
            if (parameters.TryGetValue("ChosenRelayForEdit", out RelayFunctionViewModel relayFunctionViewModel))
            {
                SetNewRelayFunctionAndFireDeviceRelayModification(relayFunctionViewModel);
            }
        }

        private void SetNewRelayFunctionAndFireDeviceRelayModification(RelayFunctionViewModel relayFunctionViewModel)
        {
            // Must come first, because the handler ignores changes while RelayFunction is null and
            // UpdateRelayOperations reads its FunctionId.
            RelayFunction = relayFunctionViewModel;

            // Setting the type rebuilds RelayOperations and selects its first entry, which the
            // handler immediately writes into RelayFunction.Operation.
            SelectedFunctionType = RelayFunctionTypes.FirstOrDefault(x => x.Type == relayFunction.FunctionType.Type);
            // Matches against RelayFunction.Operation as it stands after that handler run. With no
            // match, the selection becomes null and the handler copies null into
            // RelayFunction.Operation.
            SelectedRelayOperation = RelayOperations.FirstOrDefault(x => x.RelayOperation == relayFunction.Operation.RelayOperation);

            Name = relayFunction.Name;
            // Kept apart from Name, which the type-selection handler may later overwrite with a
            // generated name.
            OriginalName = relayFunction.Name;
            // Milliseconds to seconds, for example 3000 becomes 3.0; stored values under 500 ms
            // arrive as 3 seconds because of the Duration setter.
            Duration = relayFunction.Duration / 1000.0;

            // Started without awaiting, and exceptions are not rethrown to this caller. Until the
            // version arrives, the on-time flag keeps its default of false.
            SetupDeviceRelayModificationAsync().SafeFireAndForget();
        }

        private void UpdateRelayOperations()
        {
            // Each call produces a new collection of new operation view models; for NoFunction it
            // is empty.
            RelayOperations = SelectedFunctionType.GetPossibleOperations(RelayFunction.FunctionId, FunctionServiceClient, UserInteractionService);

            if (RelayOperations.Any())
            {
                SelectedRelayOperation = RelayOperations[0];
            }
            else
            {
                // With no possible operations, a NoOperation placeholder is selected instead of
                // null, so the handler never writes null into RelayFunction.Operation from here.
                SelectedRelayOperation = new RelayOperationViewModel(callerio.biOnyx.Shared.Models.DTO.Relay.RelayOperationEnum.NoOperation);
            }
        }

        private async Task UpdateRelayFunctionPlaceholderTextAsync()
        {
            // Both stay empty when no type is selected.
            var placeholderText = string.Empty;
            var defaultFunctionName = string.Empty;

            if (SelectedFunctionType != null)
            {
                switch (SelectedFunctionType.Type)
                {
                    case FunctionTypeEnum.Door:
                        placeholderText = Translations.EditRelayFunctionNamePlaceholderDoor;
                        defaultFunctionName = Translations.EditRelayFunctionNameDoor;
                        break;
                    case FunctionTypeEnum.Garage:
                        placeholderText = Translations.EditRelayFunctionNamePlaceholderGarage;
                        defaultFunctionName = Translations.EditRelayFunctionNameGarage;
                        break;
                    case FunctionTypeEnum.Gate:
                        placeholderText = Translations.EditRelayFunctionNamePlaceholderGate;
                        defaultFunctionName = Translations.EditRelayFunctionNameGate;
                        break;
                    case FunctionTypeEnum.AlarmSystem:
                        placeholderText = Translations.EditRelayFunctionNamePlaceholderAlarmSystem;
                        defaultFunctionName = Translations.EditRelayFunctionNameAlarmSystem;
                        break;
                    // Any type not listed, NoFunction included, uses the no-function text for both
                    // the placeholder and the default name.
                    default:
                        placeholderText = Translations.RelayNoFunction;
                        defaultFunctionName = Translations.RelayNoFunction;
                        break;
                }
            }

            RelayFunctionPlaceholderText = placeholderText;
            // Reads SelectedFunctionType.Type, so a type must be selected here.
            // ConfigureAwait(true) resumes on the captured context before Name and its
            // notifications are set.
            var fName = await FunctionHelper.CreateValidFunctionNameAsync(defaultFunctionName, FunctionServiceClient, OriginalName, SelectedFunctionType.Type).ConfigureAwait(true);
            // Setting Name clears the duplicate flag and, through the handler, updates
            // RelayFunction.Name.
            Name = fName;
        }

        private void UpdateRelayOnTimeText()
        {
            // When the device cannot change the on-time, the not-available hint is appended after
            // a space.
            RelayOnTimeText = DeviceSupportsRelayOnTimeModification ? Translations.RelayDuration : Translations.RelayDuration + " " + Translations.OptionNotAvailableHint;
        }

        private async Task SetupDeviceRelayModificationAsync()
        {
            var version = await DeviceServiceClient.GetDeviceVersionAsync(RelayFunction.Relay.ActorDeviceId).ConfigureAwait(true);
            // A firmware cloud API version of 1 or higher counts as support; version 0 gives
            // false.
            DeviceSupportsRelayOnTimeModification = version.FirmwareCloudApiVersion >= 1;
        }

        private async Task OnRelayFunctionTypeSelectionChangedAsync()
        {
            // Compares against the type already stored, so reselecting the current type neither
            // generates a name nor sets IsBusy.
            if (SelectedFunctionType.Type != RelayFunction.FunctionType.Type)
            {
                IsBusy = true;
                try
                {
                    await UpdateRelayFunctionPlaceholderTextAsync().ConfigureAwait(true);
                    // Written after the name, so if name generation fails the stored type is
                    // unchanged and the next selection tries again. The existing
                    // FunctionTypeViewModel is mutated, not replaced, so RelayFunction's
                    // RelayFunctionName notification is not raised here.
                    RelayFunction.FunctionType.Type = SelectedFunctionType.Type;
                }
                finally
                {
                    // IsBusy is reset even if name generation throws.
                    IsBusy = false;
                }
            }
        }
    }

    /// <summary>
    /// Wraps one FunctionTypeEnum value for binding and derives the relay operations, with their
    /// localized names and images, that this type offers.
    /// </summary>
    public class FunctionTypeViewModel : BindableBase
    {
        private FunctionTypeEnum type;

        public FunctionTypeEnum Type
        {
            get => type;
            set => SetProperty(ref type, value);
        }

        public FunctionTypeViewModel(FunctionTypeEnum functionType)
        {
            Type = functionType;
        }

        /// <summary>
        /// Returns an empty collection for NoFunction. Otherwise the function id and both services
        /// are passed to each new operation view model.
        /// </summary>
        public ObservableCollection<RelayOperationViewModel> GetPossibleOperations(int functionId, IFunctionServiceClient functionServiceClient, IUserInteractionService userInteractionService)
        {
            var relayOperations = new ObservableCollection<RelayOperationViewModel>();

            if (Type == FunctionTypeEnum.NoFunction)
            {
                return relayOperations;
            }

            // The filter keeps only ActivateDeactivate, so for any other type the result holds
            // exactly one operation; Distinct collapses enum aliases that share its value.
            relayOperations = new ObservableCollection<RelayOperationViewModel>(Enum.GetValues(typeof(callerio.biOnyx.Shared.Models.DTO.Relay.RelayOperationEnum)).Cast<callerio.biOnyx.Shared.Models.DTO.Relay.RelayOperationEnum>().Where(relayOperation => relayOperation == callerio.biOnyx.Shared.Models.DTO.Relay.RelayOperationEnum.ActivateDeactivate).Distinct().Select(relayOperation => new RelayOperationViewModel(relayOperation, functionId, functionServiceClient, userInteractionService)));

            // set correct localized names for relay operations
            foreach (var relayOperation in relayOperations)
            {
                relayOperation.Name = LocalizationHelper.GetRelayFunctionName(Type, relayOperation.RelayOperation);
                AssignOperationImageToRelayOperation(relayOperation);
            }

            return relayOperations;
        }

        /// <summary>
        /// Leaves Image unchanged for types or operations that are not listed. From
        /// GetPossibleOperations, only the ActivateDeactivate cases are reached.
        /// </summary>
        private void AssignOperationImageToRelayOperation(RelayOperationViewModel relayOperation)
        {
            switch (Type)
            {
                case FunctionTypeEnum.Door:
                    switch (relayOperation.RelayOperation)
                    {
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Activate:
                            relayOperation.Image = "relayOperation_door_activate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Deactivate:
                            relayOperation.Image = "relayOperation_door_deactivate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.ActivateDeactivate:
                            relayOperation.Image = "relayOperation_door_activatedeactivate";
                            break;
                    }

                    break;
                case FunctionTypeEnum.Garage:
                    switch (relayOperation.RelayOperation)
                    {
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Activate:
                            relayOperation.Image = "relayOperation_garagedoor_activate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Deactivate:
                            relayOperation.Image = "relayOperation_garagedoor_deactivate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.ActivateDeactivate:
                            relayOperation.Image = "relayOperation_garagedoor_activatedeactivate";
                            break;
                    }

                    break;
                case FunctionTypeEnum.Gate:
                    switch (relayOperation.RelayOperation)
                    {
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Activate:
                            relayOperation.Image = "relayOperation_gate_activate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Deactivate:
                            relayOperation.Image = "relayOperation_gate_deactivate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.ActivateDeactivate:
                            relayOperation.Image = "relayOperation_gate_activatedeactivate";
                            break;
                    }

                    break;
                case FunctionTypeEnum.AlarmSystem:
                    switch (relayOperation.RelayOperation)
                    {
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Activate:
                            relayOperation.Image = "relayOperation_alarm_activate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.Deactivate:
                            relayOperation.Image = "relayOperation_alarm_deactivate";
                            break;
                        case Shared.Models.DTO.Relay.RelayOperationEnum.ActivateDeactivate:
                            relayOperation.Image = "relayOperation_alarm_activatedeactivate";
                            break;
                    }

                    break;
            }
        }
    }
}
