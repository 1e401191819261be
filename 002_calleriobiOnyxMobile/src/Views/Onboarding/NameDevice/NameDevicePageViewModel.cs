/*
 * Runs the onboarding step where the user names a new device, either accepting a generated name or
 * typing one. InitializeAsync loads the system's device overviews and reads the access point and
 * device from navigation parameters or from the wizard's selected device. It then sets DeviceType,
 * whose setter refreshes the header, guide, hint and suggestion. Saving sends an UpdateDeviceDTO
 * and records the name in wizard state. It then either switches the same page to the device's
 * secondary part or navigates to the page the wizard returns. When suggested names are requested,
 * both saves run without user input.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Shared.Extensions;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;

namespace callerio.biOnyx.Mobile.Views.Onboarding.NameDevice
{
    public class NameDevicePageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<NameDevicePageViewModel> logger;

        /// <summary>
        /// True means the generated DeviceNameSuggestion is the name that gets saved. False means
        /// the typed DeviceName is saved instead.
        /// </summary>
        private bool isSuggestionSelected;
        private bool isTorredex;
        private string header;
        private string guide;
        private string hint;
        private string deviceName;
        private DeviceTypeEnum deviceType;
        /// <summary>
        /// Overwritten in InitializeAsync from the UseSuggestedDeviceNames parameter, which that
        /// method requires.
        /// </summary>
        private bool useSuggestedDeviceNames = true;

        /// <summary>
        /// Device overviews loaded in InitializeAsync and used to skip names that configured
        /// devices already carry. While this is null, no name counts as taken.
        /// </summary>
        private IEnumerable<DeviceOverviewDTO> devices;
        private AccessPointOverviewDTO selectedAccessPoint;

        /// <summary>
        /// Reads the provider on every access rather than caching the client.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// False while the primary device is being named. It becomes true once the primary is saved
        /// and the wizard reports a secondary device, and from then on it selects the secondary's
        /// id, state slot and wizard call.
        /// </summary>
        private bool IsSecondaryDeviceActive { get; set; }

        public string DeviceName
        {
            get => deviceName;
            set
            {
                SetProperty(ref deviceName, value);
                // Typing a name deselects the suggestion, so the typed text is what gets saved.
                IsSuggestionSelected = false;
            }
        }

        /// <summary>
        /// Computed on every read, so it always reflects the current DeviceType, IsTorredex,
        /// SelectedAccessPoint and devices. The setters below raise change notifications for it.
        /// </summary>
        public string DeviceNameSuggestion => CreateDeviceNameSuggestion();

        public bool IsSuggestionSelected
        {
            get => isSuggestionSelected;
            set => SetProperty(ref isSuggestionSelected, value);
        }

        public bool IsTorredex
        {
            get => isTorredex;
            set => SetProperty(ref isTorredex, value);
        }

        public string Header
        {
            get => header;
            set => SetProperty(ref header, value);
        }

        public string Guide
        {
            get => guide;
            set => SetProperty(ref guide, value);
        }

        public string Hint
        {
            get => hint;
            set => SetProperty(ref hint, value);
        }

        public DeviceTypeEnum DeviceType
        {
            get => deviceType;
            set
            {
                // Besides storing the type, this refreshes the texts and the suggestion and
                // preselects the suggestion. That is why switching to the secondary device shows
                // its own suggestion already chosen.
                SetProperty(ref deviceType, value);
                InitTranslations();
                RaisePropertyChanged(nameof(DeviceNameSuggestion));
                IsSuggestionSelected = true;
            }
        }

        public AccessPointOverviewDTO SelectedAccessPoint
        {
            get => selectedAccessPoint;
            set
            {
                // A new access point changes the suggestion's suffix, so it is re-raised and
                // preselected.
                SetProperty(ref selectedAccessPoint, value);
                RaisePropertyChanged(nameof(DeviceNameSuggestion));
                IsSuggestionSelected = true;
            }
        }

        public bool UseSuggestedDeviceNames
        {
            get => useSuggestedDeviceNames;
            set => SetProperty(ref useSuggestedDeviceNames, value);
        }

        public ICommand SaveNameCommand { get; }
        public ICommand ExitCommand { get; }
        public ICommand SelectSuggestionCommand { get; }

        public NameDevicePageViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IOnboardingWizard onboardingWizard,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<NameDevicePageViewModel> logger) : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ExitCommand = this.CreateCommand(OnExitAsync);
            // The Save command is enabled per CanSave, which is re-checked whenever
            // IsSuggestionSelected or DeviceName changes.
            SaveNameCommand = this.CreateCommand(SaveNameAndNavigateNextPageAsync, CanSave)
                .ObservesProperty(() => IsSuggestionSelected)
                .ObservesProperty(() => DeviceName);
            SelectSuggestionCommand = this.CreateCommand(() => IsSuggestionSelected = true);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            ActivateBusyDelayed(1000);

            try
            {
                // Devices are loaded before DeviceType is set, so the suggestion's numbering can
                // see names already in use.
                var deviceOverviews = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
                devices = deviceOverviews;

                if (parameters.TryGetValue("ChoosenAccessPointForNamingDevice", out AccessPointOverviewDTO accessPoint))
                {
                    SelectedAccessPoint = accessPoint;
                }

                if (parameters.TryGetValue("SelectedDevice", out DeviceOverviewDTO selectedDeviceValue))
                {
                    // Torredex must be known before DeviceType is set, because the suggestion that
                    // the setter raises depends on it.
                    await IsTorredexAsync(selectedDeviceValue.Id).ConfigureAwait(true);
                    DeviceType = selectedDeviceValue.DeviceType;
                }
                else
                {
                    // Without a SelectedDevice parameter, the Torredex flag and the type come from
                    // the wizard's selected device, whose onboarding type is converted to a device
                    // type.
                    IsTorredex = onboardingWizard.StateService.SelectedDevice.IsTorredex;
                    DeviceType = onboardingWizard.StateService.SelectedDevice.OnboardingType.ToDeviceType();
                }

                if (parameters.TryGetValue("UseSuggestedDeviceNames", out bool useSuggestion))
                {
                    UseSuggestedDeviceNames = useSuggestion;

                    // The DeviceType setter above has just preselected the suggestion, so this
                    // save uses the generated name without user input.
                    if (useSuggestedDeviceNames)
                    {
                        await SaveNameAndNavigateNextPageAsync().ConfigureAwait(true);
                    }
                }
                else
                {
                    ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "UseSuggestedDeviceNames");
                }

                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();
                logger.LogError(ex.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// If this lookup fails, the device is treated as not Torredex so that naming can still go
        /// ahead with the generic suggestion.
        /// </summary>
        private async Task IsTorredexAsync(string deviceId)
        {
            try
            {
                var torredexDevice = await DeviceClient.IsTorredexAsync(deviceId).ConfigureAwait(true);
                IsTorredex = torredexDevice;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot get device production information form the cloud.");

                IsTorredex = false;
            }
        }

        private async Task OnExitAsync()
        {
            // The wizard is exited only when the dialog returns true. Otherwise the page stays as
            // it is.
            var result = await userInteractionService.DisplayDialogAsync(
                Translations.CancelDeviceOnboardingTitle,
                Translations.CancelDeviceOnboardingMessage,
                Translations.Cancel,
                Translations.Resume)
                .ConfigureAwait(true);

            if (result)
            {
                var wizardResult = await onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
                await NavigationService.NavigateAsync(wizardResult).ConfigureAwait(true);
            }
        }

        private async Task SaveNameAndNavigateNextPageAsync()
        {
            ActivateBusyDelayed(1000);
            // Logs the onboarding progress step before anything is saved.
            logger.LogInformation("OnboardingStep" + TrackableEvent.OnboardingStep15.ToString());

            try
            {
                await SaveNameAsync().ConfigureAwait(true);

                // On the first pass for a device that has a secondary part, the wizard is told the
                // primary name. DeviceType is then switched to the secondary's type and the page
                // is flagged as naming the secondary.
                if (!IsSecondaryDeviceActive && onboardingWizard.Device.HasSecondaryDevice)
                {
                    // Computed after SaveNameAsync, so it is the same name that was just saved.
                    var deviceName = IsSuggestionSelected ? DeviceNameSuggestion : DeviceName;
                    onboardingWizard.Device.NamedDevice(deviceName, SelectedAccessPoint);
                    DeviceType = onboardingWizard.StateService.SelectedDevice.SecondaryDevice.DeviceType;
                    IsSecondaryDeviceActive = true;
                    // Busy is cleared here because the recursive call below sets it again.
                    DeactivateBusyDelayed();

                    if (useSuggestedDeviceNames)
                    {
                        // The recursion runs at most once: IsSecondaryDeviceActive is now true, so
                        // the inner call takes the else branch and navigates on. Without suggested
                        // names, the page instead waits for the user to name the secondary device.
                        await SaveNameAndNavigateNextPageAsync().ConfigureAwait(true);
                    }
                }
                else
                {
                    // Reached for a single device, or after the secondary device has been saved.
                    await NavigateNextPageAsync().ConfigureAwait(true);
                    DeactivateBusyDelayed();
                }
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();
                logger.LogError(ex.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// A selected suggestion can always be saved. A typed name must pass DisplayNameValidator.
        /// </summary>
        private bool CanSave() =>
            IsSuggestionSelected || DisplayNameValidator.IsValid(DeviceName);

        private async Task SaveNameAsync()
        {
            var deviceName = IsSuggestionSelected ? DeviceNameSuggestion : DeviceName;
            // The secondary device is addressed by its DeviceId, and the primary by its
            // SerialNumber.
            var deviceId = IsSecondaryDeviceActive ? onboardingWizard.StateService.SelectedDevice.SecondaryDevice.DeviceId : onboardingWizard.StateService.SelectedDevice.SerialNumber;
            var device = new UpdateDeviceDTO
            {
                Name = deviceName.Truncate(50),
                Id = deviceId,
                DeviceType = DeviceType
            };

            // Wizard state is written before the service call, so it holds the name even if the
            // update throws.
            if (IsSecondaryDeviceActive)
            {
                onboardingWizard.StateService.SecondaryDeviceName = deviceName;
            }
            else
            {
                onboardingWizard.StateService.PrimaryDeviceName = deviceName;
            }

            await DeviceClient.UpdateDeviceAsync(deviceId, device).ConfigureAwait(true);
        }

        private async Task NavigateNextPageAsync()
        {
            var deviceName = IsSuggestionSelected ? DeviceNameSuggestion : DeviceName;

            // The wizard returns the navigation target, with separate calls for the primary and
            // the secondary device.
            var result = IsSecondaryDeviceActive
                ? onboardingWizard.Device.NamedSecondaryDevice(deviceName, SelectedAccessPoint)
                : onboardingWizard.Device.NamedDevice(deviceName, SelectedAccessPoint);

            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        private void InitTranslations()
        {
            // The header, guide and hint templates are filled with either the fingerscanner or the
            // controller word. For a type that is neither, the previous texts stay in place.
            var isFingerprint = DeviceTypeHelper.IsFingerprint(DeviceType);
            var isController = DeviceTypeHelper.IsController(DeviceType);

            var fingerscanner = Translations.Fingerscanner;
            var controller = Translations.ActorName;

            if (isFingerprint)
            {
                Header = string.Format(CultureInfo.CurrentCulture, Translations.NameDevicePageHeader, fingerscanner);
                Guide = string.Format(CultureInfo.CurrentCulture, Translations.NameDevicePageGuide, fingerscanner);
                Hint = string.Format(CultureInfo.CurrentCulture, Translations.NameDeviceHint, fingerscanner);
            }
            else if (isController)
            {
                Header = string.Format(CultureInfo.CurrentCulture, Translations.NameDevicePageHeader, controller);
                Guide = string.Format(CultureInfo.CurrentCulture, Translations.NameDevicePageGuide, controller);
                Hint = string.Format(CultureInfo.CurrentCulture, Translations.NameDeviceHint, controller);
            }
        }

        private string CreateDeviceNameSuggestion()
        {
            // An invalid type yields an empty suggestion, which skips the resource lookup and the
            // numbering.
            if (DeviceType == DeviceTypeEnum.Invalid)
            {
                return string.Empty;
            }

            // The base name is the resource string whose key equals the enum member's name.
            var deviceNameSuggestion = Translations.ResourceManager.GetString(DeviceType.ToString(), CultureInfo.CurrentCulture);

            // A commercial controller always gets the home-access-point suffix, and this case
            // takes precedence over the Torredex names.
            if (DeviceType == DeviceTypeEnum.CommercialController)
            {
                deviceNameSuggestion = $"{ deviceNameSuggestion } { Translations.AssignAccessPointHomeSuggestion }";
            }
            else if (IsTorredex)
            {
                // Torredex devices replace the base name: FP gets the Torredex fingerprint name
                // and every other type gets the Torredex controller name.
                deviceNameSuggestion = DeviceType == DeviceTypeEnum.FP ? Translations.TorredexFingerprint : Translations.TorredexController;
            }

            // A named access point is appended as a suffix. An access point that is null or has a
            // blank name adds nothing.
            if ((SelectedAccessPoint != null) && !string.IsNullOrWhiteSpace(SelectedAccessPoint.Name))
            {
                deviceNameSuggestion = $"{ deviceNameSuggestion } { SelectedAccessPoint.Name }";
            }

            // Appends the first free number, leaving number 1 bare. For example, with base
            // "Controller Garage" and configured devices already called "Controller Garage" and
            // "Controller Garage 2", the loop skips 1 and 2 and returns "Controller Garage 3".
            for (var number = 1; number < int.MaxValue; number++)
            {
                var deviceNameNumbered = number == 1 ? deviceNameSuggestion : $"{deviceNameSuggestion} {number}";

                if (!IsDeviceNameInUse(devices, deviceNameNumbered))
                {
                    return deviceNameNumbered;
                }
            }

            // Reached only if every number in the loop was taken.
            return deviceNameSuggestion;
        }

        /// <summary>
        /// Only configured devices count as holding a name, and names are compared with ==, which
        /// is ordinal and case-sensitive. A null or empty list means no name is in use.
        /// </summary>
        private static bool IsDeviceNameInUse(IEnumerable<DeviceOverviewDTO> devices, string deviceName)
        {
            if ((devices == null) || !devices.Any())
            {
                return false;
            }

            return devices.Any(device => (device.DeviceConfigurationState == DeviceConfigurationStateEnum.Configured) && (device.Name == deviceName));
        }
    }
}
