/*
 * Drives the top level of the onboarding wizard: each method turns a user action into the next
 * page name plus optional navigation parameters. Entry points reset the shared StateService and
 * set flags on the app state, then pick a page or go through SearchDevices, which chooses the
 * search page from those flags. Device-specific steps, exit and success go to the device wizard
 * supplied by a provider. Resuming an unfinished device builds a DeviceConnectionMock from the
 * server's device overview, so later steps find a SelectedDevice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using Prism.Common;
using Prism.Navigation;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode;

#nullable disable

using callerio.biOnyx.Mobile.Core;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard
{
    public class OnboardingWizard : IOnboardingWizard
    {
        readonly IAppStateService appStateService;
        /// <summary>
        /// Read on every access to Device and not cached here, so the device wizard in use is
        /// whichever one the provider returns at that moment.
        /// </summary>
        readonly IServiceClientProvider<IOnboardingDeviceWizard> onboardingDeviceWizardProvider;
        readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        readonly IDeviceOnboardingCommandService onboardingCommandService;

        /// <summary>
        /// Read the same way; used only to fetch the inner devices of a combination device.
        /// </summary>
        IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        public IOnboardingConnectivityWizard Connectivity { get; }
        public IOnboardingDeviceWizard Device => onboardingDeviceWizardProvider.ServiceClient;
        public IOnboardingStateService StateService { get; }


        public OnboardingWizard(IOnboardingStateService stateService, IOnboardingConnectivityWizard onboardingConnectivityWizard, IDeviceOnboardingCommandService onboardingCommandService, IServiceClientProvider<IOnboardingDeviceWizard> onboardingDeviceWizardProvider, IAppStateService appStateService, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider)
        {
            Connectivity = onboardingConnectivityWizard ?? throw new ArgumentNullException(nameof(onboardingConnectivityWizard));

            StateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.onboardingCommandService = onboardingCommandService ?? throw new ArgumentNullException(nameof(onboardingCommandService));
            this.onboardingDeviceWizardProvider = onboardingDeviceWizardProvider ?? throw new ArgumentNullException(nameof(onboardingDeviceWizardProvider));
        }

        public WizardNavigationResult StartOnboarding()
        {
            StateService.Reset();
            // With Migrate set, the user goes straight to connecting the device;
            // OnboardingModeAsync clears the flag once the mode has been sent.
            return appStateService.Migrate ? new WizardNavigationResult("ConnectDeviceBionyxPage", null) : new WizardNavigationResult("SetupChoicePage", null);
        }

        public WizardNavigationResult StartOnboardingLocalMode()
        {
            StateService.Reset();
            // Set before the search, so later steps read the local out-of-box mode from the app
            // state.
            appStateService.OnboardingMode = OnboardingMode.LocalModeOOBX;
            // Forwarded unchanged to whichever search page SearchDevices picks.
            var parameters = new NavigationParameters
            {
                { "MoveNearXLine", true }
            };
            return SearchDevices(parameters);
        }

        public async Task<WizardNavigationResult> StartOnboardingWithDeviceAsync(DeviceOverviewDTO device)
        {
            StateService.Reset();
            // The combination lookup runs first. Only when it returns Unknown is the device
            // treated as a single device, and that setup throws InvalidOperationException for any
            // type outside its switch.
            var type = await SetupData4UnfinshedCombiDeviceAsync(device).ConfigureAwait(true);
            if (type == OnboardingState.Unknown)
            {
                type = SetupData4UnfinshedSingleDevice(device);
            }

            var parameters = new NavigationParameters();
            // Example: a non-combination CONTROLLER_PAIRED yields Fingerprint and goes to
            // AddToAccessPointPage; a non-combination GATEWAY yields Gateway and goes to
            // NameDevicePage. Every combination device goes to AddToAccessPointPage, whatever the
            // state.
            if (device.IsCombinationDevice || OnboardingState.Fingerprint.Equals(type))
            {
                parameters.Add("SelectedDevice", device);
                return new WizardNavigationResult("AddToAccessPointPage", parameters);
            }
            else
            {
                parameters.Add("UseSuggestedDeviceNames", false);
                return new WizardNavigationResult("NameDevicePage", parameters);
            }
        }

        public async Task<WizardNavigationResult> ExitOnboardingAsync()
        {
            return await Device.ExitOnboardingAsync().ConfigureAwait(true);
        }

        public WizardNavigationResult OnboardingSuccess()
        {
            return Device.OnboardingSuccess();
        }

        public async Task<WizardNavigationResult> OnboardingModeAsync()
        {
            // A null or disconnected device ends on the no-device page, and Migrate is left
            // untouched.
            if (StateService.SelectedDevice != null && StateService.SelectedDevice.IsConnected)
            {
                if (appStateService.Migrate)
                {
                    // Migrate is cleared only after the command completes; if the command throws,
                    // the flag stays set and the exception reaches the caller.
                    await onboardingCommandService.SetOnboardingModeAsync(StateService.SelectedDevice, appStateService.OnboardingMode).ConfigureAwait(true);
                    // The device is in the mode now; a later change of system must not start onboarding again.
                    appStateService.Migrate = false;
                    // Returns the device wizard's connect step; for LmOnboardingDeviceWizard this
                    // is LocalModeInitializeDevicePage.
                    return Device.ConnectDevice();
                }
                else
                {
                    return new WizardNavigationResult("ConnectedDevicePage", null);
                }
            }
            else
            {
                return new WizardNavigationResult("NoDeviceFoundPage", null);
            }
        }

        public WizardNavigationResult StartSetupSelf()
        {
            // Clears the flag that StartDeviceReplacement sets, so this path does not carry the
            // replacement flag.
            StateService.ReplacementMode = false;
            return new WizardNavigationResult("WelcomePage", null);
        }

        /// <summary>
        /// Continuing alone after the hint to contact an electrician searches the controllers, as
        /// a regular onboarding.
        /// </summary>
        public WizardNavigationResult ContactElectrician()
        {
            return Device.GoToSearchControllers();
        }

        public WizardNavigationResult MoveNearXLineInfo(INavigationParameters parameters = null)
        {
            // The parameters are passed through untouched, and no state changes.
            return new WizardNavigationResult("MoveNearXLinePage", parameters);
        }

        public WizardNavigationResult SearchDevices(INavigationParameters parameters = null)
        {
            // The checks run in this order, so a pending BLE update wins over a Wi-Fi change, and
            // both win over onboarding. The parameters reach whichever page is chosen.
            if (appStateService.BleUpdateInProgress)
            {
                // One-shot flag: it is cleared as it is consumed, so the next search goes to one
                // of the other pages.
                appStateService.BleUpdateInProgress = false;
                return new WizardNavigationResult("SearchDeviceForBleUpdatePage", parameters);
            }
            else if (StateService.ChangeWifiViaBleMode)
            {
                return new WizardNavigationResult("SearchDeviceForWifiChangePage", parameters);
            }
            else
            {
                return new WizardNavigationResult("SearchDeviceForOnboardingPage", parameters);
            }
        }

        public WizardNavigationResult LocationCreatedAndNamed(bool locationCreated)
        {
            StateService.Reset();
            // Reset runs for both outcomes. Only a created location goes on to the Wi-Fi
            // requirement; otherwise the user is back at the welcome page.
            return locationCreated ? new WizardNavigationResult("WifiNetworkRequiredPage", null) : new WizardNavigationResult("WelcomePage", null);
        }

        /// <summary>
        /// The same search as the local-mode start, but it neither resets state nor changes the
        /// onboarding mode.
        /// </summary>
        public WizardNavigationResult WifiNetworkRequiredRead()
        {
            var parameters = new NavigationParameters
            {
                { "MoveNearXLine", true }
            };
            return SearchDevices(parameters);
        }

        public WizardNavigationResult StartDeviceReplacement(string name, string serialNumber, DeviceInformationDTO deviceInfo)
        {
            // As every start of the wizard: a Wi-Fi change left by Back leaves its mode set.
            StateService.Reset();
            // Holds every device of the replaced unit, the main one included, and becomes
            // SecondaryReplacedDevice.
            var lis = new List<CreateDeviceDTO>();

            // NumOfRelays is fixed to 0 for the main device and for each connected one.
            var device = new CreateDeviceDTO()
            {
                Name = name,
                SerialNumber = serialNumber,
                DeviceType = deviceInfo.Type,
                NumOfRelays = 0,
            };

            // PrimaryReplacedDevice is set for each controller met, main device first, so the last
            // controller wins. Example: main controller A with connected [fingerprint F,
            // controller B] ends with Primary = B and a list of three. If no device is a
            // controller, it is not assigned here.
            if (DeviceTypeHelper.IsController(deviceInfo.Type))
            {
                StateService.PrimaryReplacedDevice = device;
            }

            lis.Add(device);

            foreach (var tmp in deviceInfo.ConnectedDevices)
            {
                var tmpDevice = new CreateDeviceDTO()
                {
                    Name = tmp.Name,
                    SerialNumber = tmp.DeviceId,
                    DeviceType = tmp.DeviceType,
                    NumOfRelays = 0,
                };

                if (DeviceTypeHelper.IsController(tmp.DeviceType))
                {
                    StateService.PrimaryReplacedDevice = tmpDevice;
                }

                lis.Add(tmpDevice);
            }

            StateService.SecondaryReplacedDevice = lis;
            StateService.ReplacementMode = true;
            // Called with no parameters, so the search page gets no proximity hint.
            return SearchDevices();
        }

        #region Setup Device For Availabe Devices

        /// <summary>
        /// Maps the server's device type to an onboarding type and the step to resume at, stores
        /// both, and returns the stored state. Example: CONTROLLER_CHARGEABLE gives
        /// ControllerChargeable and Controller, and both D-line types give DLinePaired and
        /// DLineCombi.
        /// </summary>
        OnboardingState SetupData4UnfinshedSingleDevice(DeviceOverviewDTO device)
        {
            OnboardingDeviceType onboardingDeviceType;
            switch (device.DeviceType)
            {
                // Controller Paired
                case DeviceTypeEnum.CONTROLLER_PAIRED:
                    onboardingDeviceType = OnboardingDeviceType.ControllerPairedUnpaired;
                    StateService.CurrentOnboardingState = OnboardingState.Fingerprint;
                    break;
                // Controller Unpaired
                case DeviceTypeEnum.CONTROLLER_UNPAIRED:
                    onboardingDeviceType = OnboardingDeviceType.ControllerUnpaired;
                    StateService.CurrentOnboardingState = OnboardingState.Fingerprint;
                    break;

                case DeviceTypeEnum.CONTROLLER_CHARGEABLE:
                    onboardingDeviceType = OnboardingDeviceType.ControllerChargeable;
                    StateService.CurrentOnboardingState = OnboardingState.Controller;
                    break;
                // DLine
                case DeviceTypeEnum.D_LINE_PAIRED:
                case DeviceTypeEnum.D_LINE_UNPAIRED:
                    onboardingDeviceType = OnboardingDeviceType.DLinePaired;
                    StateService.CurrentOnboardingState = OnboardingState.DLineCombi;
                    break;

                // Gateway
                case DeviceTypeEnum.GATEWAY:
                    onboardingDeviceType = OnboardingDeviceType.Gateway;
                    StateService.CurrentOnboardingState = OnboardingState.Gateway;
                    break;

                default:
                    // Any type not listed stops the resume with this exception, which propagates
                    // out of StartOnboardingWithDeviceAsync.
                    throw new InvalidOperationException($"OnboardingDeviceType: {device.DeviceType} is not supported!");
            }

            // The selected device is a DeviceConnectionMock filled from the overview, not a
            // connection found by a device search, so later steps reading
            // StateService.SelectedDevice get its name, serial and onboarding type.
            StateService.SelectedDevice = new DeviceConnectionMock()
            {
                Name = device.Name,
                SerialNumber = device.Id,
                OnboardingType = onboardingDeviceType
            };

            return StateService.CurrentOnboardingState;
        }

        /// <summary>
        /// Only combination devices are handled. For any other device, or for a fingerprint whose
        /// unit has no controller, it returns Unknown so the caller falls back to single-device
        /// setup. Unlike that path, it does not write CurrentOnboardingState.
        /// </summary>
        async Task<OnboardingState> SetupData4UnfinshedCombiDeviceAsync(DeviceOverviewDTO device)
        {
            DeviceOverviewShortDTO controller = null;
            DeviceOverviewShortDTO fp = null;

            // If combination device, then find inner devices.
            if (device.IsCombinationDevice)
            {
                // One server call lists the devices inside the unit; if several controllers or
                // fingerprints are listed, the last of each is kept.
                var innerDevices = await DeviceClient.GetDeviceInformationAsync(device.Id, true).ConfigureAwait(true);

                foreach (var tmp in innerDevices.ConnectedDevices)
                {
                    // If controller, set as controller
                    if (DeviceTypeHelper.IsController(tmp.DeviceType))
                    {
                        controller = tmp;
                    }
                    // If fingerprint, set as fingerprint
                    else if (DeviceTypeHelper.IsFingerprint(tmp.DeviceType))
                    {
                        fp = tmp;
                    }
                }

                // Controller
                if (DeviceTypeHelper.IsController(device.DeviceType))
                {
                    // fp may still be null here when the unit lists no fingerprint.
                    StateService.SelectedDevice = new DeviceConnectionMock()
                    {
                        Name = device.Name,
                        SerialNumber = device.Id,
                        OnboardingType = DeviceTypeHelper.IsDline(device.DeviceType) ? OnboardingDeviceType.DLinePaired : OnboardingDeviceType.ControllerChargeable,
                        SecondaryDevice = fp
                    };

                    return DeviceTypeHelper.IsDline(device.DeviceType) ? OnboardingState.DLineCombi : OnboardingState.Controller;
                }
                // Fingerprint
                else if (DeviceTypeHelper.IsFingerprint(device.DeviceType) && controller != null)
                {
                    // The selected device itself becomes the secondary device, replacing any
                    // fingerprint found in the list.
                    fp = new DeviceOverviewShortDTO()
                    {
                        Name = device.Name,
                        DeviceId = device.Id,
                        DeviceType = device.DeviceType
                    };

                    // The connection is named after the controller found in the unit, while the
                    // onboarding type comes from the fingerprint's own device type.
                    StateService.SelectedDevice = new DeviceConnectionMock()
                    {
                        Name = controller.Name,
                        SerialNumber = controller.DeviceId,
                        OnboardingType = DeviceTypeHelper.IsDline(device.DeviceType) ? OnboardingDeviceType.DLinePaired : OnboardingDeviceType.ControllerChargeable,
                        SecondaryDevice = fp
                    };

                    return DeviceTypeHelper.IsDline(device.DeviceType) ? OnboardingState.DLineCombi : OnboardingState.Controller;
                }
            }

            // Default
            return OnboardingState.Unknown;
        }

        #endregion
    }
}
