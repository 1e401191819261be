using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard
{
    /// <summary>
    /// The network steps of the onboarding: scan, choose a network, enter its password, connect.
    /// </summary>
    public interface IOnboardingConnectivityWizard
    {
        /// <summary>
        /// Gets the list of wifi's, which the device could find
        /// </summary>
        IEnumerable<WifiInfo> AvailableNetworks { get; }

        /// <summary>
        /// Gets the wifi on the device, if available
        /// </summary>
        WifiInfo KnownNetwork { get; }

        WifiSettings WifiSettings { get; }

        WizardNavigationResult ScanAvailableNetworks(IEnumerable<WifiInfo> availableNetworks, WifiInfo knownWifi = default);

        void UpdateAvailableNetworks(IEnumerable<WifiInfo> availableNetworks);

        WizardNavigationResult SelectNetwork(string ssid);

        WizardNavigationResult ConnectWithNetwork(
            bool networkConnectionSuccess,
            bool networkTestSuccess,
            bool isWifiSettingsRequest,
            bool isCombiOrIdentificationDevice);

        WizardNavigationResult ChooseOtherNetwork();

        WizardNavigationResult FinishEnterPassword(string password);

        WizardNavigationResult FinishUseKnown();
    }
}
