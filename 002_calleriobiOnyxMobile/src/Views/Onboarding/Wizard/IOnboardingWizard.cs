using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard
{
    /// <summary>
    /// Leads through the onboarding of a device; the connectivity and device steps are in its
    /// parts, the shared state in its state service. Each call returns where to navigate next.
    /// </summary>
    public interface IOnboardingWizard
    {
        IOnboardingConnectivityWizard Connectivity { get; }

        IOnboardingDeviceWizard Device { get; }

        IOnboardingStateService StateService { get; }

        WizardNavigationResult StartOnboarding();

        WizardNavigationResult StartOnboardingLocalMode();

        Task<WizardNavigationResult> StartOnboardingWithDeviceAsync(DeviceOverviewDTO device);

        Task<WizardNavigationResult> ExitOnboardingAsync();

        WizardNavigationResult OnboardingSuccess();

        Task<WizardNavigationResult> OnboardingModeAsync();

        WizardNavigationResult StartSetupSelf();

        /// <summary>
        /// The user who does not know the actor continues without an electrician.
        /// </summary>
        WizardNavigationResult ContactElectrician();

        WizardNavigationResult MoveNearXLineInfo(INavigationParameters parameters = null);

        WizardNavigationResult SearchDevices(INavigationParameters parameters = null);

        WizardNavigationResult LocationCreatedAndNamed(bool locationCreated);

        WizardNavigationResult WifiNetworkRequiredRead();

        WizardNavigationResult StartDeviceReplacement(string name, string serialNumber, DeviceInformationDTO deviceInfo);
    }
}
