/*
 * Decides which onboarding page comes next when a device is set up in local mode, by overriding
 * the device-wizard steps of its base class. A device search ends in FinishSearchDevices, which
 * either goes straight into SelectDevice for one suitable device or hands the list to the base
 * device selection. SelectDevice then sends the chosen device to the comfort-mode, onboarding,
 * update or account page. The selected device lives in the shared stateService and the app-wide
 * connection in appState, and ExitOnboardingAsync disconnects and clears both before returning to
 * the welcome page.
 */
using System;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.Common.Wizard;
using System.Collections.Generic;
using Prism.Navigation;
using System.Linq;
using Prism.Common;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;

#nullable disable

using callerio.biOnyx.Mobile.Core;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard.LocalMode
{
    public class LmOnboardingDeviceWizard: OnboardingDeviceWizard
    {
        /// <summary>
        /// Only its XSLineLocalmodeOnboardingAllowed flag is read here; when it is set, XS and
        /// premium-mode gateway devices may also take the local onboarding and update routes in
        /// SelectDevice.
        /// </summary>
        readonly TestConfiguration testConfiguration;
        /// <summary>
        /// Used only on exit, to drop the stored default device.
        /// </summary>
        readonly IKnownConnectedDevicesService knownConnectedDevicesClient;

        /// <summary>
        /// Devices not in chargeable-plus mode go to the upgrade page instead of the page the base
        /// class would choose.
        /// </summary>
        protected override string GetAfterDeviceSelectedPage(IDeviceConnection device) => device.IsChargeablePlusMode ?
            base.GetAfterDeviceSelectedPage(device) : "UpgradeToComfortModePage";

        public LmOnboardingDeviceWizard(IOnboardingStateService stateService, IAppStateService appStateService, INoBackupKeyManager noBackupKeyManager, TestConfiguration testConfiguration, IKnownConnectedDevicesService knownConnectedDevicesClient) : base(stateService, appStateService, noBackupKeyManager)
        {
            this.testConfiguration = testConfiguration ?? throw new ArgumentNullException(nameof(testConfiguration));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
        }

        public override WizardNavigationResult ConnectDevice()
        {
            // Always the local initialization page, whatever device is selected; the base class's
            // connect step is not used.
            return new WizardNavigationResult("LocalModeInitializeDevicePage", null);
        }

        public override WizardNavigationResult FinishSearchDevices(IEnumerable<IDeviceConnection> devices, bool moveToXLine = false, bool ignoreChargeablePlusMode = false)
        {
            if (devices == null) throw new ArgumentNullException(nameof(devices));

            // An empty search ends on the proximity hint when the caller asked for it, otherwise
            // on the no-device page.
            if (devices.Any())
            {
                // use special logic when only one device is found
                if (devices.Count() == 1 && devices.First().ApiVersion >= 1 && devices.First().IsLocalmodeSupported)
                {
                    // Example: a single device with ApiVersion 1 and local mode support skips the
                    // selection list; a device with ApiVersion 0, or a search that found two
                    // devices, goes to the list instead.
                    var device = devices.First();
                    // The found device becomes the app-wide connection, so the app and the wizard
                    // use the same connection.
                    appState.CurrentDeviceConnection = device;
                    return SelectDevice(device);
                }
                // normal handling (display device selection)
                else
                {
                    // Stored for the base class's selection page to show.
                    deviceList = devices;
                    return GoToDeviceSelection();
                }
            }

            if (moveToXLine)
                return new WizardNavigationResult("MoveNearXLinePage", null);

            return new WizardNavigationResult("NoDeviceFoundPage", null);
        }

        public override WizardNavigationResult SelectDevice(IDeviceConnection device)
        {
            // The comfort-mode marker is cleared first, so a value left by an earlier selection
            // can't carry over; only the controller branch and the account branch set it again.
            stateService.SelectedDevice = device;
            stateService.SelectedDeviceComfortModeRequired = null;

            // comfort mode required
            switch (device.OnboardingType)
            {
                // These three controller types always stop on the comfort-mode page, before any
                // onboarding or update check.
                case OnboardingDeviceType.ControllerUnpaired:
                case OnboardingDeviceType.ControllerChargeable:
                case OnboardingDeviceType.ControllerPairedUnpaired:
                    stateService.SelectedDeviceComfortModeRequired = device;
                    return new WizardNavigationResult("ComfortModeRequiredPage", null);
            }

            // don't redirect on premium devices or special onboard cases (XS)
            if (device.IsLocalModeOnboardingNeeded)
            {
                // Example: an XS device that needs onboarding, with the test flag off, fails this
                // test, then fails the same test for the update below and ends on the account
                // page.
                if (testConfiguration.XSLineLocalmodeOnboardingAllowed || (device.OnboardingType != OnboardingDeviceType.XS && device.OnboardingType != OnboardingDeviceType.GatewayPremiumMode))
                    return GetSelectDeviceStepResult(device);
            }

            // update required is checked before logging in (account required)
            if (device.IsLocalModeUpdateNeeded)
            {
                if (testConfiguration.XSLineLocalmodeOnboardingAllowed || (device.OnboardingType != OnboardingDeviceType.XS && device.OnboardingType != OnboardingDeviceType.GatewayPremiumMode))
                {
                    // Read by the onboarding mode page to start a minimal firmware update on this
                    // connection.
                    var p = new NavigationParameters
                    {
                        { "UpdateRequired", true },
                        { "DeviceConnection", device },
                        { "FirmwareUpdateType", FirmwareUpdateType.Minimal }
                    };
                    return new WizardNavigationResult("OnboardingModePage", p);
                }
            }

            // otherwise continue with account required
            stateService.SelectedDeviceComfortModeRequired = device;
            return new WizardNavigationResult("AccountRequiredPage", null);
        }

        public override async Task<WizardNavigationResult> ExitOnboardingAsync()
        {
            // Runs first, so the device is no longer remembered as default even if one of the
            // disconnects below throws.
            knownConnectedDevicesClient.RemoveDefaultDevice();

            // ConfigureAwait(true) resumes on the captured context after each disconnect, so the
            // state writes that follow run there. SelectedDevice is set to null only when it was
            // connected; otherwise it stays as it is until Reset.
            if (stateService.SelectedDevice != null && stateService.SelectedDevice.IsConnected)
            {
                await stateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                stateService.SelectedDevice = null;
            }

            // The app-wide connection may be the same object as the selected device
            // (FinishSearchDevices assigns it so); the IsConnected check guards this second
            // disconnect.
            if (appState.CurrentDeviceConnection != null && appState.CurrentDeviceConnection.IsConnected)
            {
                await appState.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
            }

            // Cleared even when it had already dropped, so a later search uses the device it finds.
            appState.CurrentDeviceConnection = null;

            stateService.Reset();

            // The leading slash makes Prism navigate by absolute URI, which replaces the
            // navigation stack instead of pushing onto it.
            return new WizardNavigationResult("/BionyxWelcomePage", null);
        }

        public override WizardNavigationResult OnboardingSuccess()
        {
            stateService.Reset();

            // Also absolute, so the wizard pages are not left on the stack behind the dashboard.
            return new WizardNavigationResult("/DashboardMainPage", null);
        }
    }
}
