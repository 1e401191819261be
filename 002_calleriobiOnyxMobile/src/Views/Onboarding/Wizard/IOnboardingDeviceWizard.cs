using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard
{
    /// <summary>
    /// The device steps of the onboarding: search, select, connect, name and place the device.
    /// </summary>
    public interface IOnboardingDeviceWizard
    {
        /// <summary>
        /// Gets a value indicating whether the selected device has a secondary device.
        /// </summary>
        bool HasSecondaryDevice { get; }

        WizardNavigationResult ConnectDevice();

        WizardNavigationResult NamedDevice(string name, AccessPointOverviewDTO selectedAccessPoint);

        WizardNavigationResult NamedSecondaryDevice(string name, AccessPointOverviewDTO selectedAccessPoint);

        WizardNavigationResult AddToAccessPoint(AccessPointOverviewDTO accessPoint, DeviceOverviewDTO selectedDevice);

        WizardNavigationResult FinishSearchDevices(IEnumerable<IDeviceConnection> devices,
            bool moveToXLine = false, bool ignoreChargeablePlusMode = false);

        Task<WizardNavigationResult> GoToChooseDeviceAsync();

        WizardNavigationResult SearchDevices(INavigationParameters parameters = null);

        WizardNavigationResult GoToSearchControllers();

        WizardNavigationResult SelectDevice(IDeviceConnection device);

        WizardNavigationResult GoToDeviceSelection();

        /// <summary>
        /// The user confirmed that the actor shows its green light: its commissioning mode is
        /// activated next.
        /// </summary>
        WizardNavigationResult ActOnUserConfirmedActorConnection();

        /// <summary>
        /// The device kept for a local-mode onboarding that can be continued, or null.
        /// </summary>
        IDeviceConnection GetSelectedLMDevice();

        void ResetSelectedLMDevice();

        Task<WizardNavigationResult> ExitOnboardingAsync();

        WizardNavigationResult OnboardingSuccess();
    }
}
