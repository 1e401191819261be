using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard
{
    /// <summary>
    /// Onboarding process of the device
    /// </summary>
    /// <seealso cref="IOnboardingDeviceWizard" />
    public class OnboardingDeviceWizard : IOnboardingDeviceWizard
    {
        /// <summary>
        /// Shared wizard state. The wizard reads and writes the selected device, the state machine
        /// value and the mode flags here rather than holding its own copies.
        /// </summary>
        protected readonly IOnboardingStateService stateService;
        protected readonly IAppStateService appState;
        private readonly INoBackupKeyManager noBackupKeyManager;
        /// <summary>
        /// Only set when a search result needs a manual choice. GoToDeviceSelection reads it later,
        /// so it must be assigned before that call.
        /// </summary>
        protected IEnumerable<IDeviceConnection> deviceList; // used in select device page

        /// <summary>
        /// Gets a value indicating whether this instance has secondary device.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has secondary device; otherwise, <c>false</c>.
        /// </value>
        public bool HasSecondaryDevice => stateService?.SelectedDevice?.SecondaryDevice != null;

        /// <summary>
        /// Initializes a new instance of the <see cref="OnboardingDeviceWizard" /> class.
        /// </summary>
        /// <param name="stateService">The state service.</param>
        /// <param name="appStateService">The application state service.</param>
        /// <param name="noBackupKeyManager">The no backup key manager.</param>
        /// <exception cref="System.ArgumentNullException">
        /// stateService
        /// or
        /// appStateService
        /// </exception>
        public OnboardingDeviceWizard(IOnboardingStateService stateService, IAppStateService appStateService,
            INoBackupKeyManager noBackupKeyManager)
        {
            // All three dependencies are required. A null throws here instead of failing later in
            // the middle of a wizard step.
            this.stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
            appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.noBackupKeyManager = noBackupKeyManager ?? throw new ArgumentNullException(nameof(noBackupKeyManager));
        }

        /// <summary>
        /// Connects the device.
        /// </summary>
        /// <returns></returns>
        public virtual WizardNavigationResult ConnectDevice()
        {
            // Only Wifi connections branch further. Every other connection type goes to the Wifi
            // scan page so the device can be put on a network first.
            if (stateService.SelectedDevice.ConnectionType == ConnectionType.Wifi)
            {
                // In replacement mode the device is linked to the cloud in place of an existing
                // one, so the regular connect-to-network page is skipped.
                return stateService.ReplacementMode
                    ? new WizardNavigationResult(NavigationConstants.Onboarding.Device.Connectivity.ConnectAndReplaceToCloud)
                    : new WizardNavigationResult(NavigationConstants.Onboarding.Device.Connectivity.GetConnectToNetwork(stateService.SelectedDevice));
            }

            return new WizardNavigationResult(NavigationConstants.Onboarding.Device.Connectivity.ScanWifi);
        }

        /// <summary>
        /// Handles the onNamedDevice action of the wizard
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="selectedAccessPoint">The selected access point.</param>
        /// <returns>
        /// The page where to navigate
        /// </returns>
        public WizardNavigationResult NamedDevice(string name, AccessPointOverviewDTO selectedAccessPoint)
        {
            // The name is written onto the selected connection itself. Calling this with no device
            // selected is a wizard order error, so it throws instead of navigating.
            if (stateService.SelectedDevice != null)
            {
                stateService.SelectedDevice.Name = name;
            }
            else
            {
                throw new InvalidOperationException("no device selected!");
            }

            // The relay page only gets a preselected access point when one was chosen. Otherwise
            // the parameters stay null.
            NavigationParameters param = selectedAccessPoint != null
                ? new NavigationParameters
                {
                    { "ChosenAccessPointsForRelay", new List<AccessPointOverviewDTO>() { selectedAccessPoint } }
                }
                : null;

            // Only stand-alone controllers need relay setup. Combi units and gateways go straight
            // to the success page, even though the device type mapping may classify them as
            // controllers.
            if (stateService.SelectedDevice.OnboardingType != OnboardingDeviceType.TwoDevicesCombi
                && stateService.SelectedDevice.OnboardingType.ToDeviceType().IsController()
                && stateService.SelectedDevice.OnboardingType != OnboardingDeviceType.Gateway)
            {
                return new WizardNavigationResult(NavigationConstants.Onboarding.Device.RelaySetup, param);
            }

            return new WizardNavigationResult(NavigationConstants.Onboarding.Device.OnboardingSuccess, param);
        }

        /// <summary>
        /// Handles the onNamedSecondaryDevice action of the wizard
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="selectedAccessPoint">The selected accesspoint</param>
        /// <returns>
        /// The page where to navigate
        /// </returns>
        public WizardNavigationResult NamedSecondaryDevice(string name, AccessPointOverviewDTO selectedAccessPoint)
        {
            // Requires SelectedDevice to be set. A null SelectedDevice throws
            // NullReferenceException here, not the InvalidOperationException below.
            if (stateService.SelectedDevice.SecondaryDevice != null)
            {
                stateService.SelectedDevice.SecondaryDevice.Name = name;
            }
            else
            {
                throw new InvalidOperationException("no secondary device selected!");
            }

            // The access point list is always built here, so it holds one entry even when
            // selectedAccessPoint is null.
            NavigationParameters param = new NavigationParameters
            {
                { "ChosenAccessPointsForRelay",  new List<AccessPointOverviewDTO>() { selectedAccessPoint } }
            };

            // Unlike NamedDevice, this check does not exclude Gateway, so a gateway that maps to a
            // controller type is sent to relay setup.
            if (stateService.SelectedDevice.OnboardingType != OnboardingDeviceType.TwoDevicesCombi
                && stateService.SelectedDevice.OnboardingType.ToDeviceType().IsController())
            {
                return new WizardNavigationResult(NavigationConstants.Onboarding.Device.RelaySetup, param);
            }

            return new WizardNavigationResult(NavigationConstants.Onboarding.Device.OnboardingSuccess, param);
        }

        /// <summary>
        /// Handles the onAddTo action of the wizard
        /// </summary>
        /// <param name="accessPoint">The selected access point.</param>
        /// <param name="selectedDevice">The selected device.</param>
        /// <returns>
        /// The page where to navigate
        /// </returns>
        /// <exception cref="System.ArgumentNullException">accessPoint</exception>
        public WizardNavigationResult AddToAccessPoint(AccessPointOverviewDTO accessPoint, DeviceOverviewDTO selectedDevice)
        {
            if (accessPoint == null)
            {
                throw new ArgumentNullException(nameof(accessPoint));
            }

            NavigationParameters param = new NavigationParameters
            {
                {NavigationConstants.Onboarding.Device.Parameters.ChoosenAccessPointForNamingDevice, accessPoint}
            };
            // The device is optional. The naming page only receives it when the caller has one.
            if (selectedDevice != null)
            {
                param.Add("SelectedDevice", selectedDevice);
            }

            // Always asks the naming page to prefill suggested names.
            param.Add("UseSuggestedDeviceNames", true);
            return new WizardNavigationResult(NavigationConstants.Onboarding.Device.NameDevice, param);
        }

        /// <summary>
        /// Finish search devices action of the wizzard
        /// </summary>
        /// <param name="devices">The found devices.</param>
        /// <param name="moveToXLine">if set to <c>true</c> [move to xline].</param>
        /// <param name="ignoreChargeablePlusMode">If true, chargeable devices [com only] will enter normal onbording, without cutting of the abox</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">devices</exception>
        public virtual WizardNavigationResult FinishSearchDevices(IEnumerable<IDeviceConnection> devices,
            bool moveToXLine = false, bool ignoreChargeablePlusMode = false)
        {
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            // Auto-selection happens only for exactly one device with ApiVersion of at least 1.
            // Several devices, or one older device, send the user to manual selection.
            if (devices.Any())
            {
                if (devices.Count() > 1 || devices.First().ApiVersion < 1)
                {
                    deviceList = devices;
                    return GoToDeviceSelection();
                }

                var device = devices.First();
                // A chargeable device in plus mode needs the user's explicit choice unless the
                // caller opts out.
                if (device.IsChargeablePlusMode && !ignoreChargeablePlusMode)
                {
                    deviceList = devices;
                    return GoToDeviceSelection();
                }

                // The found device becomes the app-wide connection, so the app and the wizard
                // use the same connection.
                appState.CurrentDeviceConnection = device;
                return SelectDevice(device);
            }

            // An empty result either asks the user to move closer or reports that nothing was
            // found.
            if (moveToXLine)
            {
                return new WizardNavigationResult("MoveNearXLinePage");
            }

            return new WizardNavigationResult(NavigationConstants.Onboarding.Device.NoDeviceFound);
        }

        /// <summary>
        /// Goes to choose from multiple device types.
        /// </summary>
        /// <returns></returns>
        public async Task<WizardNavigationResult> GoToChooseDeviceAsync()
        {
            // Starting from device type choice always means a regular onboarding, so any leftover
            // replacement flag is cleared.
            stateService.ReplacementMode = false;
            // The result is false when the user cancels the backup hint dialog. The wizard then
            // navigates one level back instead of searching.
            if (!await noBackupKeyManager.ShowResetBackupHintDialogWhenNoBackupKeyAsync().ConfigureAwait(true))
            {
                // cancel the process according to user input 
                return new WizardNavigationResult("../");
            }

            NavigationParameters param = new NavigationParameters
            {
                { NavigationConstants.Onboarding.Device.Parameters.MoveNearXLine, true }
            };
            return new WizardNavigationResult(NavigationConstants.Device.SearchDeviceForOnboarding, param);
        }

        /// <summary>
        /// Search devices action of the wizard
        /// </summary>
        /// <param name="parameters">The navigation parameters.</param>
        public WizardNavigationResult SearchDevices(INavigationParameters parameters = null)
        {
            return new WizardNavigationResult(NavigationConstants.Device.SearchDeviceForOnboarding, parameters);
        }

        /// <summary>
        /// Goes to search controllers.
        /// </summary>
        public WizardNavigationResult GoToSearchControllers()
        {
            // The controller search is also a regular onboarding, not a replacement.
            stateService.ReplacementMode = false;
            return new WizardNavigationResult(NavigationConstants.Device.SearchDeviceForOnboarding);
        }

        /// <summary>
        /// Handles the onSelectedDevice of wizard
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        /// The page the wizard should navigate to
        /// </returns>
        public virtual WizardNavigationResult SelectDevice(IDeviceConnection device)
        {
            // Must be set before GetSelectDeviceStepResult, which reads the device from
            // stateService rather than from its argument.
            stateService.SelectedDevice = device;
            return GetSelectDeviceStepResult(device);
        }

        /// <summary>
        /// Actions the on user confirmed actor connection.
        /// </summary>
        /// <returns></returns>
        public WizardNavigationResult ActOnUserConfirmedActorConnection()
        {
            return new WizardNavigationResult(NavigationConstants.Onboarding.Device.ActivateActorCommissioningMode);
        }

        /// <summary>
        /// Open page where the user can choose another type of device than the automatically suggested type.
        /// </summary>
        /// <returns></returns>
        public WizardNavigationResult ChooseOtherDevice()
        {
            NavigationParameters param = new NavigationParameters();

            return new WizardNavigationResult(NavigationConstants.Device.SearchDeviceForOnboarding, param);
        }

        /// <summary>
        /// Navigation to the device selection page
        /// if <see cref="deviceList" /> is not empty or otherwise to search devices.<br />
        /// <see cref="deviceList" /> passed as parameter to the device selection page.
        /// </summary>
        public WizardNavigationResult GoToDeviceSelection()
        {
            // With nothing to choose from, this falls back to the search page instead of showing
            // an empty selection list.
            if (deviceList == null || !deviceList.Any())
            {
                return ChooseOtherDevice();
            }

            var param = new NavigationParameters { { "DeviceList", deviceList } };

            return new WizardNavigationResult("SelectDevicePage", param);
        }

        /// <summary>
        /// Gets the page for x-line user attention after device is selected
        /// </summary>
        /// <param name="device">The selected device.</param>
        /// <returns>The next page to navigate to</returns>
        protected virtual string GetAfterDeviceSelectedPage(IDeviceConnection device)
        {
            // Subclasses override this to insert their own page after selection. The base class
            // always goes to the onboarding mode page.
            return NavigationConstants.Onboarding.Device.OnboardingMode;
        }

        /// <summary>
        /// Gets the result of the select device step.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>result according to the selected step</returns>
        protected WizardNavigationResult GetSelectDeviceStepResult(IDeviceConnection device)
        {
            // In the Wifi-change-via-BLE flow, onboarding type checks are skipped and the wizard
            // goes straight to connecting.
            if (stateService.ChangeWifiViaBleMode)
            {
                return ConnectDevice();
            }

            // check if device supports onboarding
            switch (stateService.SelectedDevice.OnboardingType)
            {
                case OnboardingDeviceType.IndependentUidPlate:
                case OnboardingDeviceType.Port:
                    // The firmware update takes priority. The state value is not changed until the
                    // update has been handled.
                    if (stateService.SelectedDevice.IsBleUpdatePossible && stateService.SelectedDevice.IsComfortModeUpdateNeeded)
                    {
                        NavigationParameters param2 = new NavigationParameters
                        {
                            { FirmwareUpdateConstants.UpdateRequired, true },
                            { FirmwareUpdateConstants.DeviceConnection, stateService.SelectedDevice },
                            { FirmwareUpdateConstants.FirmwareUpdateType, FirmwareUpdateType.Minimal }
                        };
                        return new WizardNavigationResult(NavigationConstants.Onboarding.Device.OnboardingMode, param2);
                    }

                    // The state records whether the fingerprint is paired after a controller, or
                    // is the first device onboarded.
                    if (stateService.CurrentOnboardingState == OnboardingState.Controller)
                    {
                        stateService.CurrentOnboardingState = OnboardingState.FingerprintAfterController;
                    }
                    else
                    {
                        stateService.CurrentOnboardingState = OnboardingState.Fingerprint;
                    }

                    return new WizardNavigationResult(GetAfterDeviceSelectedPage(device));

                case OnboardingDeviceType.DController:
                    // Mirrors the fingerprint case: a controller selected while in the fingerprint
                    // state is the second device of a pair.
                    if (stateService.CurrentOnboardingState == OnboardingState.Fingerprint)
                    {
                        stateService.CurrentOnboardingState = OnboardingState.ControllerAfterFingerprint;
                    }
                    else
                    {
                        stateService.CurrentOnboardingState = OnboardingState.Controller;
                    }

                    return new WizardNavigationResult(NavigationConstants.Onboarding.Device.NoConnectionToFingerprint);

                case OnboardingDeviceType.TwoDevicesCombi:

                    // needed to detect if this is a fingerprint or a controller
                    stateService.CurrentOnboardingState = OnboardingState.DLineCombi;

                    // Without secondary device information the combi cannot be onboarded as a
                    // pair, so the user is sent to the no-connection page.
                    if (stateService.SelectedDevice.ProductionDeviceTypeInfo?.SecondaryDevice == null)
                    {
                        return new WizardNavigationResult(NavigationConstants.Onboarding.Device.NoConnectionToFingerprint);
                    }

                    // Combi units check IsBleUpdateRequired, while fingerprint types check
                    // IsComfortModeUpdateNeeded.
                    if (stateService.SelectedDevice.IsBleUpdatePossible && stateService.SelectedDevice.IsBleUpdateRequired)
                    {
                        NavigationParameters param2 = new NavigationParameters
                        {
                            { FirmwareUpdateConstants.UpdateRequired, true },
                            { FirmwareUpdateConstants.DeviceConnection, stateService.SelectedDevice },
                            { FirmwareUpdateConstants.FirmwareUpdateType, FirmwareUpdateType.Minimal }
                        };
                        return new WizardNavigationResult(NavigationConstants.Onboarding.Device.OnboardingMode, param2);
                    }

                    return new WizardNavigationResult(GetAfterDeviceSelectedPage(device));

                case OnboardingDeviceType.VSystemCombi:
                case OnboardingDeviceType.OperaCombi:
                    stateService.CurrentOnboardingState = OnboardingState.Combi;
                    if (stateService.SelectedDevice.IsBleUpdatePossible && stateService.SelectedDevice.IsBleUpdateRequired)
                    {
                        NavigationParameters param2 = new NavigationParameters
                        {
                            { FirmwareUpdateConstants.UpdateRequired, true },
                            { FirmwareUpdateConstants.DeviceConnection, stateService.SelectedDevice },
                            { FirmwareUpdateConstants.FirmwareUpdateType, FirmwareUpdateType.Minimal }
                        };
                        return new WizardNavigationResult(NavigationConstants.Onboarding.Device.OnboardingMode, param2);
                    }

                    return new WizardNavigationResult(GetAfterDeviceSelectedPage(device));

                case OnboardingDeviceType.Gateway:
                    stateService.CurrentOnboardingState = OnboardingState.Gateway;
                    return new WizardNavigationResult(GetAfterDeviceSelectedPage(device));

                // An unsupported onboarding type ends the wizard: state is cleared and the user
                // returns to the device overview.
                default:
                    stateService.Reset();
                    return new WizardNavigationResult("/DashboardMainPage?selectedTab=DeviceOverviewPage");
            }
        }

        /// <summary>
        /// get the configured selected LM enabled device
        /// </summary>
        /// <returns></returns>
        public virtual IDeviceConnection GetSelectedLMDevice()
        {
            return stateService.SelectedDeviceComfortModeRequired;
        }

        /// <summary>
        /// remove all references to this LM device
        /// </summary>
        public virtual void ResetSelectedLMDevice()
        {
            stateService.SelectedDeviceComfortModeRequired = null;
        }

        /// <summary>
        /// Exits onboarding and navigates to main page
        /// </summary>
        /// <returns></returns>
        public virtual async Task<WizardNavigationResult> ExitOnboardingAsync()
        {
            // Both the wizard device and the app-wide connection are disconnected. The wizard device
            // is cleared only if it was connected, and stateService.Reset then clears it anyway.
            if (stateService.SelectedDevice != null && stateService.SelectedDevice.IsConnected)
            {
                await stateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                stateService.SelectedDevice = null;
            }

            // This may be the same connection that was just closed. Its IsConnected check then
            // prevents a second disconnect.
            if (appState.CurrentDeviceConnection != null && appState.CurrentDeviceConnection.IsConnected)
            {
                await appState.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
            }

            // Cleared even when it had already dropped, so a later search uses the device it finds.
            appState.CurrentDeviceConnection = null;

            stateService.Reset();

            return new WizardNavigationResult("/DashboardMainPage?selectedTab=DeviceOverviewPage");
        }

        /// <summary>
        /// Called after onboarding is sucessfully done
        /// </summary>
        /// <returns>The next page to navigate to</returns>
        public virtual WizardNavigationResult OnboardingSuccess()
        {
            // Cleared before the Reset below. The route is chosen first because Reset clears
            // DidSystemKeyChangeDuringOnboarding.
            stateService.SelectedDevice = null; // this is no longer necessary
            WizardNavigationResult result;
            // display backup code
            if (stateService.DidSystemKeyChangeDuringOnboarding)
            {
                NavigationParameters param = new NavigationParameters
                {
                    { NavigationConstants.Backup.Parameters.OverrideInfoText, Translations.SecureBackupCodeMessage }
                };
                result = new WizardNavigationResult("WriteDownBackupCodePage", param);
            }
            else
            {
                result = new WizardNavigationResult("/DashboardMainPage");
            }

            // Must run after the branch above, or the system key flag would already be false.
            stateService.Reset();

            return result;
        }
    }
}
