/*
 * Runs the onboarding step where each relay of the selected controller is given a function, one
 * relay at a time. When the page is first shown it loads the device's relays and functions,
 * creates any missing functions on the service and builds one RelayFunctionViewModel per relay.
 * Each relay is shown through the shared EditRelayFunctionViewModel. Next and Back save the shown
 * function and then move the index; on the last relay, Next saves every function, refreshes the
 * device rules and opens the success page. A clone taken when a relay is shown, plus the
 * RelayEdited set, decides whether a save call is needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using callerio.biOnyx.Shared.Device;

using callerio.biOnyx.Device.DeviceCommunication.Exceptions;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.DeviceCommunication;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Exceptions;
using callerio.biOnyx.Shared.Extensions;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;

using Microsoft.Extensions.Logging;

using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    public class RelaySetupPageViewModel : PageViewModel
    {
        #region Fields

        private readonly IOnboardingWizard onboardingWizard;

        private readonly ILogger<RelaySetupPageViewModel> logger;

        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;

        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesClientProvider;

        private readonly IUserInteractionService userInteractionService;

        // Keeps track of which devices have been edited based on their RelayId to just save the current function name
        private readonly HashSet<int> RelayEdited = new HashSet<int>();

        /// <summary>
        /// Starts with the image for the first relay; ShowRelayFunction switches between this name
        /// and a second one depending on the index.
        /// </summary>
        private string relaySetupImage = "relay_onboarding_controller";

        /// <summary>
        /// Clone of the relay function taken in ShowRelayFunction. UpdateFunctionAsync compares
        /// against it to detect changes, and NextAsync passes its Name as the previous name when
        /// validating.
        /// </summary>
        private RelayFunctionViewModel currentDisplayRelayFunction;

        private string relaySetupInfo;

        private string relaySetupCounter;

        /// <summary>
        /// Index into RelayFunctions of the relay on screen. HandleOnNavigatedToAsync reuses it
        /// once the list is loaded, so returning from another page shows the same relay.
        /// </summary>
        private int currentRelayFunctionIndex;

        private bool isFirstRelayFunction;

        private bool isLastRelayFunction;

        /// <summary>
        /// Stays null until the first successful load; a null list after loading sends the user
        /// back to the dashboard.
        /// </summary>
        private ObservableCollection<RelayFunctionViewModel> relayFunctions;
        #endregion

        #region Constructors

        public RelaySetupPageViewModel(
            IUserInteractionService userInteractionService,
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesClientProvider,
            IOnboardingWizard onboardingWizard,
            IBaseServices baseServices,
            ILogger<RelaySetupPageViewModel> logger,
            EditRelayFunctionViewModel editRelayFunctionViewModel)
            : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));

            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));

            this.deviceRulesClientProvider =
                deviceRulesClientProvider ?? throw new ArgumentNullException(nameof(deviceRulesClientProvider));

            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));

            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.EditRelayFunctionViewModel = editRelayFunctionViewModel ?? throw new ArgumentNullException(nameof(editRelayFunctionViewModel));

            this.RegisterEditRelayFunctionViewModelPropertyChangedEvent();

            // Starts busy so that CanContinue is false until HandleOnNavigatedToAsync has finished
            // loading and clears the flag.
            this.EditRelayFunctionViewModel.IsBusy = true;

            this.NextCommand = this.CreateCommand(this.NextAsync);
            this.BackCommand = this.CreateCommand(this.BackAsync);

            this.AddAccessPointCommand = this.CreateCommand(this.AddAccessPointAsync);
            // The command parameter comes in as object; RemoveAccessPoint ignores anything that is
            // not an AccessPointOverviewDTO.
            this.RemoveAccessPointCommand = this.CreateCommand<object>(this.RemoveAccessPoint);

            // ShowAddToAccessPoint has no setter and depends on the editor's function, so it is
            // re-raised whenever any other property of this view model changes.
            this.PropertyChanged += this.RelaySetupPageViewModel_PropertyChanged;
        }

        private void RelaySetupPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Without this check, raising ShowAddToAccessPoint would re-enter this handler and
            // recurse without end.
            if (e.PropertyName != nameof(this.ShowAddToAccessPoint))
            {
                this.RaisePropertyChanged(nameof(this.ShowAddToAccessPoint));
            }
        }

        #endregion

        #region INavigationAware implementation

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The task is not awaited, so OnNavigatedTo returns before loading finishes; the
            // IsBusy flags cover the wait.
            this.HandleOnNavigatedToAsync(parameters);
        }

        #endregion

        #region INavigationAware implementation

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Detaches the handler the constructor attached, so IsBusy changes on the editor no
            // longer raise CanContinue here.
            this.UnregisterEditRelayFunctionViewModelPropertyChangedEvent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each access reads the client from its provider instead of keeping a reference.
        /// </summary>
        private IFunctionServiceClient FunctionClient => this.functionClientProvider.ServiceClient;

        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        private IDeviceRulesServiceClient DeviceRulesServiceClient => this.deviceRulesClientProvider.ServiceClient;

        public string RelaySetupInfo
        {
            get => this.relaySetupInfo;
            set => this.SetProperty(ref this.relaySetupInfo, value);
        }

        public string RelaySetupCounter
        {
            get => this.relaySetupCounter;
            set => this.SetProperty(ref this.relaySetupCounter, value);
        }

        public string RelaySetupImage
        {
            get => this.relaySetupImage;
            set => this.SetProperty(ref this.relaySetupImage, value);
        }

        public bool IsFirstRelayFunction
        {
            get => this.isFirstRelayFunction;
            set => this.SetProperty(ref this.isFirstRelayFunction, value);
        }

        public bool IsLastRelayFunction
        {
            get => this.isLastRelayFunction;
            set => this.SetProperty(ref this.isLastRelayFunction, value);
        }

        /// <summary>
        /// Follows the editor's busy flag; EditRelayFunctionViewModel_PropertyChanged raises the
        /// change notification.
        /// </summary>
        public bool CanContinue => !this.EditRelayFunctionViewModel.IsBusy;

        public EditRelayFunctionViewModel EditRelayFunctionViewModel { get; set; }

        public ObservableCollection<RelayFunctionViewModel> RelayFunctions
        {
            get => this.relayFunctions;
            set => this.SetProperty(ref this.relayFunctions, value);
        }

        /// <summary>
        /// This is the function's own collection, not a copy, so RemoveAccessPoint edits the
        /// function directly. It is null while no function is loaded.
        /// </summary>
        public ObservableCollection<AccessPointOverviewDTO> CurrentRelayFunctionAccessPoints =>
            this.EditRelayFunctionViewModel.RelayFunction?.AccessPoints;

        /// <summary>
        /// True when no function is loaded or its type is anything other than Undefined, including
        /// a null FunctionType. A relay created here with number other than 0 has type Undefined,
        /// which hides the add option until its type changes.
        /// </summary>
        public bool ShowAddToAccessPoint => this.EditRelayFunctionViewModel.RelayFunction is null || this.EditRelayFunctionViewModel.RelayFunction.FunctionType?.Type != FunctionTypeEnum.Undefined;

        #endregion

        #region Commands

        public ICommand NextCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public ICommand AddAccessPointCommand { get; set; }

        public ICommand RemoveAccessPointCommand { get; set; }

        #endregion

        /// <summary>
        /// Uses the same "ChosenRelayForEdit" key that HandleOnNavigatedToAsync reads when the edit
        /// page returns.
        /// </summary>
        public void InitEditRelay(RelayFunctionViewModel relayFunctionViewModel)
        {
            var navParam2 = new NavigationParameters { { "ChosenRelayForEdit", relayFunctionViewModel } };
            this.EditRelayFunctionViewModel.CustomInitialize(navParam2);
        }

        #region Private Helper

        /// <summary>
        /// Steps run in a fixed order: check the device type, apply any returned access points,
        /// mark an edited relay, load the relays once, then show the current relay or leave the
        /// page.
        /// </summary>
        public async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            this.IsBusy = true;
            // The device comes from the wizard's shared state, and UpdateFunctionAsync reads the
            // same value.
            var selectedDevice = this.onboardingWizard.StateService.SelectedDevice;

            // Ensure we got a controller!
            if (!DeviceTypeHelper.IsController(selectedDevice.OnboardingType.ToDeviceType()))
            {
                this.logger.LogDebug($"The specified device '{selectedDevice.SerialNumber}' is not of type 'Actor'");
                throw new InvalidDeviceTypeException($"The specified device '{selectedDevice.SerialNumber}' is not of type 'Actor'");
            }

            // The access point page returns its list under this key. When the key is absent, the
            // list is empty; when present, it is applied to the currently loaded function.
            if (!parameters.TryGetValue<List<AccessPointOverviewDTO>>("ChosenAccessPointsForRelay", out var selectedAccessPoints))
            {
                // With no returned list, newly created functions and view models start with no
                // access points.
                selectedAccessPoints = new List<AccessPointOverviewDTO>();
            }
            else
            {
                if (this.EditRelayFunctionViewModel.RelayFunction != null)
                {
                    // Only the function on screen receives the returned list; the other relays
                    // keep their own collections.
                    this.EditRelayFunctionViewModel.RelayFunction.AccessPoints = new ObservableCollection<AccessPointOverviewDTO>(selectedAccessPoints);
                }
            }

            // The relay Id goes into RelayEdited so that the next save of that relay happens even
            // when the function still equals its clone.
            if (parameters.TryGetValue<RelayFunctionViewModel>("ChosenRelayForEdit", out var functionEditedOptional)
                && functionEditedOptional?.Relay?.Id is int functionEditedId)
            {
                this.RelayEdited.Add(functionEditedId);
            }

            // The list is loaded only on the first navigation. Later returns, for example from the
            // access point page, keep the list and the current index.
            if (this.RelayFunctions == null)
            {
                try
                {
                    this.logger.LogDebug("Creating RelayFunction");
                    this.RelayFunctions = await this.CreateRelayFunctionsAsync(selectedDevice, selectedAccessPoints).ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    // On failure RelayFunctions stays null, so the check below navigates to the
                    // dashboard.
                    this.IsBusy = false;
                    this.logger.LogDebug("Error while creating RelayFunction");
                    await this.userInteractionService.DisplayErrorAsync(
                        Translations.GetRelaysErrorTitle,
                        string.Format(CultureInfo.CurrentCulture, Translations.GetRelaysErrorMessage, selectedDevice.SerialNumber),
                        exception).ConfigureAwait(true);
                }
            }

            if (this.RelayFunctions == null)
            {
                // The leading slash makes this an absolute Prism navigation, which replaces the
                // page stack with the dashboard on its device overview tab.
                await this.NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
            }
            else
            {
                this.ShowRelayFunction(this.currentRelayFunctionIndex);
            }

            this.IsBusy = false;
            // Clearing the flag raises CanContinue through the editor's PropertyChanged handler.
            this.EditRelayFunctionViewModel.IsBusy = false;
        }

        private async Task NextAsync()
        {
            this.IsBusy = true;
            try
            {
                // Validation receives the name from the clone as the old name, plus the edited
                // name and the type. When it fails, the editor shows a duplicate-name flag and the
                // current relay stays on screen without a save.
                if (!await FunctionHelper.ValidateFunctionNameAsync(this.FunctionClient, this.currentDisplayRelayFunction.Name, this.EditRelayFunctionViewModel.RelayFunction.Name, this.EditRelayFunctionViewModel.RelayFunction.FunctionType.Type).ConfigureAwait(true))
                {
                    this.EditRelayFunctionViewModel.FunctionNameExistsAlready = true;
                    return;
                }

                // On the last relay every relay is saved, not only the one on screen.
                if (this.IsLastRelayFunction)
                {
                    // Update all functions that are currently visualized
                    var updatedRelayFunctions = await this.UpdateFunctionsAsync().ConfigureAwait(true);

                    // The success page receives the saved functions under "RelayFunctions", in
                    // relay order.
                    var successParameters = new NavigationParameters { { "RelayFunctions", updatedRelayFunctions } };

                    await this.NavigationService.NavigateAsync("OnboardingSuccessPage", successParameters).ConfigureAwait(true);
                }
                else
                {
                    await this.UpdateFunctionAsync(this.EditRelayFunctionViewModel.RelayFunction).ConfigureAwait(true);
                    // A failed save throws to the catch below, so the index stays on this relay.
                    this.ShowRelayFunction(++this.currentRelayFunctionIndex);
                }
            }
            catch (Exception e)
            {
                // Busy is cleared before the dialog so the error appears over an idle page;
                // finally clears it again.
                this.IsBusy = false;
                await this.userInteractionService.DisplayErrorAsync(
                    Translations.SaveFunctionErrorTitle,
                    Translations.SaveFunctionErrorMessage,
                    e).ConfigureAwait(true);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private async Task BackAsync()
        {
            this.IsBusy = true;
            try
            {
                // On the first relay Back asks whether to abort. Answering No leaves the page
                // unchanged.
                if (this.IsFirstRelayFunction)
                {
                    // See onboarding specification: The back navigation on the first relay asks if the user wants to abort the onboarding.
                    if (await this.userInteractionService.DisplayDialogAsync(
                            Translations.DeviceUnconfigured,
                            Translations.CancelOnboardingTitle,
                            Translations.Yes,
                            Translations.No).ConfigureAwait(true))
                    {
                        // The wizard supplies the navigation target used to leave onboarding.
                        var parameter = await this.onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
                        await this.NavigationService.NavigateAsync(parameter).ConfigureAwait(true);
                    }
                }
                else
                {
                    // The function is saved before moving back; if the save throws, the index is
                    // unchanged.
                    await this.UpdateFunctionAsync(this.EditRelayFunctionViewModel.RelayFunction).ConfigureAwait(true);
                    // This branch runs only when the index is not 0, and the index only moves by
                    // one, so it stays at 0 or above.
                    this.ShowRelayFunction(--this.currentRelayFunctionIndex);
                }
            }
            catch (Exception e)
            {
                this.IsBusy = false;
                await this.userInteractionService.DisplayErrorAsync(
                    Translations.SaveFunctionErrorTitle,
                    Translations.SaveFunctionErrorMessage,
                    e).ConfigureAwait(true);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Sets the first and last flags, loads the relay into the editor, takes the baseline clone
        /// used for change detection, and updates the texts and image.
        /// </summary>
        private void ShowRelayFunction(int relayIndex)
        {
            this.IsFirstRelayFunction = relayIndex == 0;
            // Uses >= so a device with one relay is both first and last: with Count 1 and index 0,
            // Back asks to abort and Next saves everything.
            this.IsLastRelayFunction = relayIndex >= this.RelayFunctions.Count - 1;

            // The editor must be loaded before the texts below, because they read the editor's
            // RelayFunction.Number.
            this.InitEditRelay(this.RelayFunctions[relayIndex]);

            this.currentDisplayRelayFunction = (RelayFunctionViewModel)this.RelayFunctions[relayIndex].Clone();

            // Number is zero-based and shown one-based, so relay number 0 appears as 1.
            this.RelaySetupInfo = string.Format(CultureInfo.CurrentCulture, Translations.RelaySetupInfo, this.EditRelayFunctionViewModel.RelayFunction.Number + 1);
            this.RelaySetupCounter =
                string.Format(CultureInfo.CurrentCulture, Translations.RelaySetupCounter, this.EditRelayFunctionViewModel.RelayFunction.Number + 1);

            if (this.IsFirstRelayFunction)
            {
                // The first relay shows the initial image; every later relay shows the second one.
                this.RelaySetupImage = "relay_onboarding_controller";
            }
            else
            {
                this.RelaySetupImage = "relay_onboarding_controller_2";
            }
        }

        /// <summary>
        /// Makes sure each relay has exactly one function on the service, creating the missing ones
        /// in a single batch. It then wraps each relay with its function in display order.
        /// </summary>
        private async Task<ObservableCollection<RelayFunctionViewModel>> CreateRelayFunctionsAsync(
            IDeviceConnection selectedDevice,
            List<AccessPointOverviewDTO> selectedAccessPoints)
        {
            // A null response from either service call becomes an empty collection, so a device
            // with no relays produces an empty list.
            var relays = (await this.DeviceClient.GetRelaysAsync(selectedDevice.SerialNumber).ConfigureAwait(true))?.ToArray()
                         ?? Array.Empty<RelayOverviewDTO>();

            var functionsForDevice = (await this.FunctionClient.GetFunctionsForDeviceAsync(selectedDevice.SerialNumber).ConfigureAwait(true))?.ToList()
                                     ?? new List<FunctionOverviewDTO>();

            var missingFunctions = new List<FunctionCreationDTO>();

            foreach (var relay in relays)
            {
                // SingleOrDefault throws if two functions share a relay Id; that exception reaches
                // the catch in HandleOnNavigatedToAsync.
                if (functionsForDevice.SingleOrDefault(f => f.RelayId == relay.Id) == null)
                {
                    // Relay number 0 gets UnlockRFIDKey, Momentary operation and the default name.
                    // Every other relay gets an Undefined type and operation with the "no
                    // function" name.
                    var functionType = relay.Number == 0 ? FunctionTypeEnum.UnlockRFIDKey : FunctionTypeEnum.Undefined;
                    missingFunctions.Add(
                        new FunctionCreationDTO()
                        {
                            DeviceId = selectedDevice.SerialNumber,
                            Name = await FunctionHelper.CreateValidFunctionNameAsync(
                                (relay.Number == 0 ? Translations.RelayDefaultName : Translations.RelayNoFunction),
                                this.FunctionClient,
                                functionType: functionType).ConfigureAwait(true),
                            FunctionType = functionType,
                            RelayOperation = relay.Number == 0 ? RelayOperationEnum.Momentary : RelayOperationEnum.Undefined,
                            RelayId = relay.Id,
                            RelayDuration = 3000,
                            AccessPointIds = new List<int>(selectedAccessPoints.Select(ap => ap.Id))
                        });
                }
            }

            // The service is called only when something is missing. The created functions are
            // appended so the Single lookup below finds one function per relay.
            if (missingFunctions.Count != 0)
            {
                var function = await this.FunctionClient.CreateFunctionsAsync(missingFunctions).ConfigureAwait(true);
                functionsForDevice.AddRange(function);
            }

            var relayFunctionViewModels = new ObservableCollection<RelayFunctionViewModel>();
            foreach (var relay in relays)
            {
                // Single throws if creation returned no function for a relay; that exception
                // reaches the caller's catch.
                var relayFunction = functionsForDevice.Single(f => f.RelayId == relay.Id);
                var relayFunctionViewModel = RelayFunctionViewModel.CreateRelayFunctionWithKnownFunction(relay, relayFunction, this.FunctionClient, this.userInteractionService);
                // Each relay gets its own collection built from the same selected access points.
                relayFunctionViewModel.AccessPoints = new ObservableCollection<AccessPointOverviewDTO>(selectedAccessPoints);

                relayFunctionViewModels.Add(relayFunctionViewModel);
            }

            return relayFunctionViewModels;
        }

        /// <summary>
        /// Saves the relays in list order. The first failing save throws and stops the loop, so
        /// later relays are not saved.
        /// </summary>
        private async Task<IEnumerable<FunctionOverviewDTO>> UpdateFunctionsAsync()
        {
            var functions = new List<FunctionOverviewDTO>();
            foreach (var relayFunctionViewModel in this.RelayFunctions)
            {
                functions.Add(await this.UpdateFunctionAsync(relayFunctionViewModel).ConfigureAwait(true));
            }

            // The device rules are refreshed once, after every function is saved, and only while
            // the last relay is shown.
            if (this.IsLastRelayFunction)
            {
                await this.DeviceRulesServiceClient.UpdateDeviceRulesSharedDocumentByDeviceIdAsync(this.onboardingWizard.StateService.SelectedDevice.SerialNumber).ConfigureAwait(true);
            }

            return functions;
        }

        /// <summary>
        /// Builds the function payload from the view model and sends it only when the relay is in
        /// RelayEdited or differs from the clone taken when the current relay was shown.
        /// </summary>
        private async Task<FunctionOverviewDTO> UpdateFunctionAsync(RelayFunctionViewModel relayFunctionViewModel)
        {
            var deviceSerialNumber = this.onboardingWizard.StateService.SelectedDevice.SerialNumber;
            // The payload is built even when no save happens, so the caller still gets an entry
            // for every relay.
            FunctionOverviewDTO function = new FunctionOverviewAccessPointDTO()
            {
                Id = relayFunctionViewModel.FunctionId,
                Name = relayFunctionViewModel.Name,
                DeviceId = deviceSerialNumber,
                AccessPoints = relayFunctionViewModel.AccessPoints,
                RelayId = relayFunctionViewModel.Relay.Id,
                Type = relayFunctionViewModel.FunctionType.Type,
                Operation = relayFunctionViewModel.Operation?.RelayOperation ?? RelayOperationEnum.Undefined,
                Duration = relayFunctionViewModel.Duration
            };

            // Only save the function if the Name was changed or the device was edited
            if (this.RelayEdited.Contains(relayFunctionViewModel.Relay.Id)
                || !this.currentDisplayRelayFunction.Equals(relayFunctionViewModel))
            {
                // A failed save throws on to the caller, which shows the error.
                await this.FunctionClient.UpdateFunctionAsync((FunctionOverviewAccessPointDTO)function, function.DeviceId).ConfigureAwait(true);

                // Remove this device from the list since the name should only be saved once
                this.RelayEdited.Remove(relayFunctionViewModel.Relay.Id);
            }

            // The return value is the built payload, not a service response.
            return function;
        }

        #endregion

        #region AccessPoint commands and property changed handlers

        private async Task AddAccessPointAsync()
        {
            // Passes a copy of the current list. The access point page sends its result back under
            // the same key, which HandleOnNavigatedToAsync applies.
            var parameters = new NavigationParameters { { "ChosenAccessPointsForRelay", this.CurrentRelayFunctionAccessPoints.ToList() } };

            await this.NavigationService.NavigateAsync("AddAccessPointToRelayPage", parameters).ConfigureAwait(true);
        }

        private void RemoveAccessPoint(object accessPointToRemove)
        {
            if (accessPointToRemove is AccessPointOverviewDTO accessPoint)
            {
                // Removing from the function's own collection changes what the next save sends.
                this.CurrentRelayFunctionAccessPoints.Remove(accessPoint);
            }
        }

        private void EditRelayFunctionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the editor's IsBusy is passed on, as a CanContinue change.
            if (e.PropertyName == nameof(this.EditRelayFunctionViewModel.IsBusy))
            {
                this.RaisePropertyChanged(nameof(this.CanContinue));
            }
        }

        private void RegisterEditRelayFunctionViewModelPropertyChangedEvent()
        {
            // Detaching first keeps repeated calls from attaching the handler twice.
            this.UnregisterEditRelayFunctionViewModelPropertyChangedEvent();
            this.EditRelayFunctionViewModel.PropertyChanged += this.EditRelayFunctionViewModel_PropertyChanged;
        }

        private void UnregisterEditRelayFunctionViewModelPropertyChangedEvent()
        {
            this.EditRelayFunctionViewModel.PropertyChanged -= this.EditRelayFunctionViewModel_PropertyChanged;
        }

        #endregion
    }
}
