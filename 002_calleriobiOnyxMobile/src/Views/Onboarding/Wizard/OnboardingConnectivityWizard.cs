/*
 * Holds the Wi-Fi choices of the onboarding flow and turns each user step into the name of the
 * next page. ScanAvailableNetworks stores the scanned list and any known network, SelectNetwork
 * starts a WifiSettings for one listed SSID, the password and known-network finish steps route to
 * a connect page chosen from the shared state service's modes, and ConnectWithNetwork maps
 * connection and internet-test outcomes to a result page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.DeviceCommunication;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Wizard;

public class OnboardingConnectivityWizard : IOnboardingConnectivityWizard
{
    private readonly IOnboardingStateService stateService;

    /// <summary>
    /// Gets the list of wifi's, which the device could find
    /// </summary>
    public IEnumerable<WifiInfo> AvailableNetworks { get; private set; }

    /// <summary>
    /// Gets the wifi on the device, if available
    /// </summary>
    public WifiInfo KnownNetwork { get; private set; }

    public WifiSettings WifiSettings { get; private set; }



    /// <summary>
    /// Initialize an instance of <see cref="OnboardingConnectivityWizard" />
    /// </summary>
    public OnboardingConnectivityWizard(IOnboardingStateService stateService)
    {
        this.stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
    }

    /// <summary>
    /// An empty list wins over a known network: no networks gives NoNetworkFoundPage even when
    /// knownWifi is set; otherwise a known network leads to ConnectWithKnownWifiPage and none to
    /// AvailableNetworksPage.
    /// </summary>
    public WizardNavigationResult ScanAvailableNetworks(IEnumerable<WifiInfo> availableNetworks, WifiInfo knownWifi = default)
    {
        this.AvailableNetworks = availableNetworks ?? throw new ArgumentNullException(nameof(availableNetworks));
        this.KnownNetwork = knownWifi;

        if (!this.AvailableNetworks.Any())
        {
            return new WizardNavigationResult("NoNetworkFoundPage");
        }
        else
        {
            if (this.KnownNetwork != null)
            {
                return new WizardNavigationResult("ConnectWithKnownWifiPage");
            }
            else
            {
                return new WizardNavigationResult("AvailableNetworksPage");
            }
        }
    }

    /// <summary>
    /// A null refresh is ignored and the previous list kept.
    /// </summary>
    public void UpdateAvailableNetworks(IEnumerable<WifiInfo> availableNetworks)
    {
        if (availableNetworks != null)
        {
            this.AvailableNetworks = availableNetworks;
        }
    }

    /// <summary>
    /// Checks in order: a blank or whitespace SSID throws ArgumentNullException, no scanned list
    /// throws InvalidOperationException, and an SSID not in the list throws ArgumentException.
    /// Success replaces WifiSettings with one holding only the SSID.
    /// </summary>
    public WizardNavigationResult SelectNetwork(string ssid)
    {
        if (string.IsNullOrWhiteSpace(ssid))
        {
            throw new ArgumentNullException(nameof(ssid));
        }
        else
        {
            if (this.AvailableNetworks == null)
            {
                throw new InvalidOperationException("Available wifi's not fetched");
            }
            else
            {
                if (!this.AvailableNetworks.Any(wifi => wifi.Ssid == ssid))
                {
                    throw new ArgumentException("Ssid not in available wifi's");
                }
                else
                {
                    this.WifiSettings = new WifiSettings
                    {
                        Ssid = ssid
                    };

                    return new WizardNavigationResult("EnterWifiPasswordPage");
                }
            }
        }
    }

    /// <summary>
    /// Ethernet failures are checked first, so an Ethernet device whose link works but whose
    /// internet test fails gets EthernetConnectionFailedPage, not NoInternetConnectionPage. A null
    /// device is allowed only for a Wi-Fi settings request.
    /// </summary>
    public WizardNavigationResult ConnectWithNetwork(
        bool networkConnectionSuccess,
        bool networkTestSuccess,
        bool isWifiSettingsRequest,
        bool isCombiOrIdentificationDevice)
    {
        if (this.stateService.SelectedDevice == null && isWifiSettingsRequest == false)
        {
            throw new InvalidOperationException("Property 'SelectedDevice' is null.");
        }
        else if (this.stateService.SelectedDevice != null && this.stateService.SelectedDevice.ConnectionType == ConnectionType.Ethernet)
        {
            if (networkConnectionSuccess == false || networkTestSuccess == false)
            {
                return new WizardNavigationResult("EthernetConnectionFailedPage");
            }
        }

        if (networkConnectionSuccess == false)
        {
            return new WizardNavigationResult("NetworkConnectionFailedPage");
        }
        else if (networkTestSuccess == false)
        {
            return new WizardNavigationResult("NoInternetConnectionPage");
        }
        else if (this.stateService.ReplacementMode == true)
        {
            return new WizardNavigationResult("OnboardingSuccessPage");
        }

        if (isWifiSettingsRequest == false)
        {
            if (isCombiOrIdentificationDevice == false)
            {
                return new WizardNavigationResult("NameDevicePage");
            }
            else
            {
                return new WizardNavigationResult("AddToAccessPointPage");
            }
        }
        else
        {
            // A Wi-Fi settings change ends here, so the shared onboarding state is reset.
            this.stateService.Reset();

            return new WizardNavigationResult("WifiSettingsSuccessPage");
        }
    }

    public WizardNavigationResult ChooseOtherNetwork()
    {
        this.WifiSettings = null;

        return new WizardNavigationResult("AvailableNetworksPage");
    }

    /// <summary>
    /// Requires WifiSettings from SelectNetwork; after ChooseOtherNetwork it stays null until a
    /// network is selected again.
    /// </summary>
    public WizardNavigationResult FinishEnterPassword(string password)
    {
        this.WifiSettings.Password = password;
        return NavigateToConnectToNetwork();
    }

    public WizardNavigationResult FinishUseKnown()
    {
        return NavigateToConnectToNetwork();
    }

    /// <summary>
    /// Change-Wi-Fi modes take priority over replacement mode; with neither set, the page name
    /// comes from NavigationConstants for the selected device.
    /// </summary>
    private WizardNavigationResult NavigateToConnectToNetwork()
    {
        if (this.stateService.ChangeWifiViaCloudMode || this.stateService.ChangeWifiViaBleMode)
        {
            return new WizardNavigationResult("ChangeWifiPage");
        }
        else if (this.stateService.ReplacementMode)
        {
            return new WizardNavigationResult("ConnectAndReplaceToCloudPage");
        }

        return new WizardNavigationResult(NavigationConstants.Onboarding.Device.Connectivity.GetConnectToNetwork(this.stateService.SelectedDevice));
    }
}
