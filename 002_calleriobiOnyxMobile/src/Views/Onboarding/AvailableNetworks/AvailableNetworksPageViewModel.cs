/*
 * Drives the page that lists the Wi-Fi networks a device can see and lets the user pick one. It
 * runs in two modes, chosen by whether a DeviceId navigation parameter arrived. Without it, the
 * page is in onboarding mode and reads the device from the onboarding wizard's state. With it, the
 * page is in settings mode: it fetches device details from the device service and rescans either
 * through that service or, when ChangeWifiViaBleMode is set, through the device's secure JSON-RPC
 * client. OnNavigatedTo has to run first, because it stores deviceId and the later selection,
 * refresh and back navigation all read it. Raw WifiInfo records are turned into
 * WifiNetworkViewModel rows, and a missing or empty result leads to NoNetworkFoundPage.
 */
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Models.IoT;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AvailableNetworks
{
    public class AvailableNetworksPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IDeviceOnboardingCommandService deviceOnboardingCommandService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<AvailableNetworksPageViewModel> logger;

        private IList<WifiNetworkViewModel> wirelessNetworks;
        private string availableNetworksInfoText;
        private string deviceId;

        /// <summary>
        /// All five injected services except baseServices are checked for null here; baseServices
        /// goes to the base class unchecked. The commands are built once, and every row built later
        /// receives this same ConnectNetworkCommand instance.
        /// </summary>
        public AvailableNetworksPageViewModel(
            IOnboardingWizard onboardingWizard,
            IDeviceOnboardingCommandService deviceOnboardingCommandService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<AvailableNetworksPageViewModel> logger)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.deviceOnboardingCommandService = deviceOnboardingCommandService ?? throw new ArgumentNullException(nameof(deviceOnboardingCommandService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ConnectNetworkCommand = this.CreateCommand<WifiNetworkViewModel>(OnNetworkSelectedAsync);
            RefreshCommand = this.CreateCommand(RefreshAvailableNetworksAsync);
            BackCommand = this.CreateCommand(NavigateBackAsync);
        }

        /// <summary>
        /// The list view's height is 84 units per row; for example, 5 networks give 420. The
        /// null-conditional makes the result null while WirelessNetworks is null, and the int?
        /// converts implicitly to double?.
        /// </summary>
        public double? WirelessNetworksCollectionHeight => WirelessNetworks?.Count * 84;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// True once a DeviceId has been stored, and it stays true for the life of this instance,
        /// since deviceId is never reset.
        /// </summary>
        private bool IsWifiSettingsRequest => deviceId != null;

        public string AvailableNetworksInfoText
        {
            get => availableNetworksInfoText;
            set => SetProperty(ref availableNetworksInfoText, value);
        }

        public IList<WifiNetworkViewModel> WirelessNetworks
        {
            get => wirelessNetworks;
            set
            {
                SetProperty(ref wirelessNetworks, value);
                // The height depends on the list, so its change notification is raised by hand. It
                // is raised even when SetProperty saw the same reference and changed nothing.
                RaisePropertyChanged(nameof(WirelessNetworksCollectionHeight));
            }
        }

        public ICommand ConnectNetworkCommand { get; }

        public ICommand RefreshCommand { get; }

        public ICommand BackCommand { get; }

        /// <summary>
        /// The override is async void, so any exception escaping it would reach no caller. The
        /// catch logs the failure and shows it as a connection error instead.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "AvailableNetworksPageViewModel: Navigation handling failed");
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// deviceId is only overwritten when the parameter is present, so a navigation without it
        /// keeps any earlier value.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("DeviceId", out string parameter))
            {
                deviceId = parameter;
            }

            string deviceType;
            if (deviceId == null)
            {
                // In onboarding mode, the name shown is a Translations resource keyed by the enum
                // name of the selected device's OnboardingType. ResourceManager.GetString returns
                // null for a missing key, which then formats as empty text.
                deviceType = Translations.ResourceManager.GetString(
                                              onboardingWizard.StateService.SelectedDevice.OnboardingType.ToString(),
                                              CultureInfo.InvariantCulture);
            }
            else
            {
                // In settings mode, the device type comes from the service and is shown as its raw
                // enum name, without translation.
                var deviceDetails = await DeviceClient.GetDeviceDetailsAsync(deviceId).ConfigureAwait(true);
                deviceType = deviceDetails.DeviceType.ToString();
            }

            AvailableNetworksInfoText = string.Format(CultureInfo.InvariantCulture, Translations.AvailableNetworksInfo, deviceType);

            // Only null counts as "no networks" here; an empty list passes this check and shows an
            // empty page. In both modes the list is read from the wizard's connectivity state, and
            // this method does not scan.
            if (onboardingWizard.Connectivity.AvailableNetworks == null)
            {
                logger.LogWarning("AvailableNetworksPageViewMode: No available networks found");

                await NavigationService.NavigateAsync("NoNetworkFoundPage").ConfigureAwait(true);

                return;
            }

            WirelessNetworks = CreateWifiNetworksFromAvailableNetworks(onboardingWizard.Connectivity.AvailableNetworks);
        }

        /// <summary>
        /// A row that cannot connect does not navigate; a dialog explains why instead. Weak is
        /// tested first, so a weak network that is also unsecured shows the weak-signal text. Every
        /// other failing strength, Unknown included, gets the not-secure text.
        /// </summary>
        private async Task OnNetworkSelectedAsync(WifiNetworkViewModel wifiNetworkViewModel)
        {
            if (!wifiNetworkViewModel.CanConnect)
            {
                string title, message;
                if (wifiNetworkViewModel.ConnectionStrength == ConnectionStrength.Weak)
                {
                    title = Translations.WeakSignalTitle;
                    message = Translations.WeakSignalDetail;
                }
                else
                {
                    title = Translations.NetworkNotSecureTitle;
                    message = Translations.NetworkNotSecureDetail;
                }

                await userInteractionService.DisplayDialogAsync(
                     title,
                     message,
                     Translations.Ok)
                    .ConfigureAwait(true);
                return;
            }

            // The step name travels as a structured log argument alongside the trackable event
            // name.
            logger.LogInformation(
                      TrackableEvent.SelectNetwork.ToString(),
                      new Dictionary<string, string>
                      {
                          { "Step", nameof(OnboardingStateSteps.SelectNetwork) }
                      });

            // The wizard chooses the next page from the selected SSID. In settings mode, DeviceId
            // is forwarded so the next page can stay in that mode.
            var parameter = onboardingWizard.Connectivity.SelectNetwork(wifiNetworkViewModel.SsId);
            var parameters = new NavigationParameters();
            if (IsWifiSettingsRequest)
            {
                parameters.Add("DeviceId", deviceId);
            }

            await NavigationService.NavigateAsync(parameter.NavigationUrl, parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// The list is cleared before scanning, so old rows disappear while the page is busy. Each
        /// branch stores its results in the wizard's connectivity state before building rows, so
        /// later steps see the refreshed list.
        /// </summary>
        private async Task RefreshAvailableNetworksAsync()
        {
            try
            {
                IsBusy = true;
                WirelessNetworks = new List<WifiNetworkViewModel>();
                if (IsWifiSettingsRequest)
                {
                    IEnumerable<WifiInfo> wifis;
                    if (onboardingWizard.StateService.ChangeWifiViaBleMode)
                    {
                        // The secure client is opened only when none exists yet. The call right
                        // after this assumes ConnectForWifiLostAsync has set JsonRpcClientSecure.
                        if (onboardingWizard.StateService.SelectedDevice.JsonRpcClientSecure == null)
                        {
                            await onboardingWizard.StateService.SelectedDevice.ConnectForWifiLostAsync().ConfigureAwait(true);
                        }

                        var result = await onboardingWizard.StateService.SelectedDevice.JsonRpcClientSecure.GetAvailableWifisAsync().ConfigureAwait(true);
                        // JSON-RPC results carry security as a string and signal strength as RSSI,
                        // so helpers map them onto the shared enums. Both settings-mode branches
                        // fix State to Unknown. The projection is deferred, so it runs again each
                        // time wifis is enumerated.
                        wifis = result.Networks.Select(w => new WifiInfo
                        {
                            Ssid = w.Ssid,
                            Security = NetworkSecurityHelper.GetSecurityFromString(w.Security),
                            ConnectionStrength = ConnectionStrengthHelper.GetConnectionStrengthFromRssiValue(w.Rssi),
                            State = Shared.Models.DTO.Device.WifiState.Unknown
                        });
                    }
                    else
                    {
                        var availableNetworks = await DeviceClient.GetAvailableWifisAsync(deviceId).ConfigureAwait(true);
                        wifis = availableNetworks.Select(w => new WifiInfo
                        {
                            Ssid = w.Ssid,
                            Security = w.Security,
                            ConnectionStrength = w.ConnectionStrength,
                            State = Shared.Models.DTO.Device.WifiState.Unknown
                        });
                    }

                    onboardingWizard.Connectivity.UpdateAvailableNetworks(wifis);
                    WirelessNetworks = CreateWifiNetworksFromAvailableNetworks(wifis);
                }
                else
                {
                    var availableNetworks = await deviceOnboardingCommandService.GetAvailableWifisAsync(onboardingWizard.StateService.SelectedDevice).ConfigureAwait(true);
                    onboardingWizard.Connectivity.UpdateAvailableNetworks(availableNetworks);
                    WirelessNetworks = CreateWifiNetworksFromAvailableNetworks(availableNetworks);
                }

                // This runs inside the try block. Returning here keeps the same check after the
                // finally block from navigating to the no-network page a second time.
                if (!WirelessNetworks.Any())
                {
                    await NavigationService.NavigateAsync("NoNetworkFoundPage").ConfigureAwait(true);
                    return;
                }
            }
            catch (Exception ex)
            {
                // On any scan failure the error is shown and the page navigates back. Returning
                // here keeps the empty list left earlier from triggering the check after the
                // finally block.
                await userInteractionService.DisplayErrorAsync(
                    Translations.WifiScanErrorTitle,
                    Translations.WifiScanErrorMessage,
                    ex).ConfigureAwait(true);
                await NavigateBackAsync().ConfigureAwait(true);
                return;
            }
            finally
            {
                // This finally block runs on every way out of the try, including both early
                // returns and the error path.
                DeactivateBusyDelayed(0);
            }

            if (!WirelessNetworks.Any())
            {
                await NavigationService.NavigateAsync("NoNetworkFoundPage").ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Null or empty input returns an empty list rather than null, so the Any() checks after a
        /// refresh always have a list to test. Entries with a null or empty SSID are dropped,
        /// because the row constructor rejects a null SSID. For example, three networks where one
        /// has an empty SSID yield two rows.
        /// </summary>
        private IList<WifiNetworkViewModel> CreateWifiNetworksFromAvailableNetworks(
            IEnumerable<WifiInfo> availableNetworks)
        {
            if (availableNetworks != null && availableNetworks.Any())
            {
                return availableNetworks
                    .Where(x => !string.IsNullOrEmpty(x.Ssid))
                    .Select(info => new WifiNetworkViewModel(info.Ssid, info.Security, info.ConnectionStrength, ConnectNetworkCommand))
                    .ToList();
            }
            else
            {
                return new List<WifiNetworkViewModel>();
            }
        }

        /// <summary>
        /// Settings mode closes the secure client if one exists, but only when ChangeWifiViaBleMode
        /// is set. It then returns to the device detail page and passes a back path to the
        /// dashboard's device tab. Onboarding mode disconnects any selected device, tells the
        /// wizard to choose another network, and navigates wherever the wizard's SelectDevice
        /// result points, flagged with IsGoingBackBool.
        /// </summary>
        private async Task NavigateBackAsync()
        {
            if (deviceId != null)
            {
                if (onboardingWizard.StateService.ChangeWifiViaBleMode)
                {
                    if (onboardingWizard.StateService?.SelectedDevice?.JsonRpcClientSecure != null)
                    {
                        await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                    }
                }

                var parameters = new NavigationParameters
                {
                    { "SelectedDeviceId", deviceId },
                    { "BackNavigationPath", "/DashboardMainPage?selectedTab=DeviceOverviewPage" }
                };
                await NavigationService.NavigateAsync("DeviceDetailPage", parameters).ConfigureAwait(true);
            }
            else
            {
                if (onboardingWizard.StateService.SelectedDevice != null)
                {
                    await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                }

                onboardingWizard.Connectivity.ChooseOtherNetwork();
                var result = onboardingWizard.Device.SelectDevice(onboardingWizard.StateService.SelectedDevice);
                result.Parameters.Add("IsGoingBackBool", true);
                await NavigationService.NavigateAsync(result).ConfigureAwait(true);
            }
        }
    }
}
