/*
 * A Prism view model for a device's Wi-Fi settings page. InitializeAsync reads the device id from
 * the navigation parameters, then loads the Wi-Fi connection info and the device information from
 * the device service client. The SSID, signal-strength and caption properties show real values
 * only when HasWifiInfo accepts both results. The change command starts a Bluetooth LE flow when
 * the reported Wi-Fi status is not Online and a cloud flow otherwise, setting a mode flag on the
 * shared onboarding wizard state before navigating.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.IoT.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT;

namespace callerio.biOnyx.Mobile.Views.Device.WifiSettings
{
    [SuppressMessage("SonarQube", "S101:Types should be named in PascalCase", Justification = "biOnyx is no typo")]
    public class WifiSettingsPageViewModel
        : PageViewModel,
            IInitializeAsync
    {
        /// <summary>
        /// Prefix put at the start of every log message written by this view model.
        /// </summary>
        private const string Tag = "WifiSettingsPageViewModel";
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly ILogger<WifiSettingsPageViewModel> logger;

        /// <summary>
        /// Stays null until GetConnectionInfoAsync assigns it through the WifiInfo setter.
        /// </summary>
        private WifiConnectionInfoDTO wifiInfo;

        /// <summary>
        /// Set only by RetrieveDeviceIdFromParameters; every service call and every outgoing
        /// navigation here passes it on.
        /// </summary>
        private string deviceId;
        private DeviceInformationDTO deviceInformation;

        /// <summary>
        /// Read from the provider on each access rather than cached.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        /// <summary>
        /// Its setter raises no change notice for this caption. The DeviceInformation setter does,
        /// and InitializeAsync assigns DeviceInformation after WifiInfo, so the caption is
        /// refreshed once both are loaded.
        /// </summary>
        public string DeviceHasWifiSettingsText
        {
            get
            {
                if (HasWifiInfo())
                {
                    return Translations.ChangeAccessPoint;
                }
                else
                {
                    return Translations.ConnectToWiFiNetwork;
                }
            }
        }

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");

        public WifiConnectionInfoDTO WifiInfo
        {
            get => wifiInfo;
            set
            {
                // SetProperty returns true only when the value actually changed. The dependent
                // notifications are skipped when the new value is null, and until
                // DeviceInformation is also set both properties still report "-".
                if (SetProperty(ref wifiInfo, value) && value != null)
                {
                    RaisePropertyChanged(nameof(ConnectionStrengthText));
                    RaisePropertyChanged(nameof(Ssid));
                }
            }
        }
        public string Ssid
        {
            get
            {
                if (HasWifiInfo())
                {
                    return WifiInfo.Ssid;
                }
                else
                {
                    // Placeholder used whenever HasWifiInfo rejects the current data, for example
                    // when the SSID is blank.
                    return "-";
                }
            }
        }
        public string ConnectionStrengthText
        {
            get
            {
                if (HasWifiInfo())
                {
                    // Any enum value not listed, including ones added later, falls through to
                    // Translations.Unknown.
                    return WifiInfo.ConnectionStrength switch
                    {
                        ConnectionStrength.Weak => Translations.Weak,
                        ConnectionStrength.Average => Translations.Average,
                        ConnectionStrength.Good => Translations.Good,
                        ConnectionStrength.Strong => Translations.Strong,
                        _ => Translations.Unknown,
                    };
                }
                else
                {
                    return "-";
                }
            }
        }

        public ICommand ChangeCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand TogglePasswordVisibilityCommand { get; }

        public DeviceInformationDTO DeviceInformation
        {
            get => deviceInformation;
            set
            {
                // All three dependent notifications are raised even when SetProperty reports no
                // change, because each of them depends on HasWifiInfo, which reads
                // DeviceInformation.
                SetProperty(ref deviceInformation, value);
                RaisePropertyChanged(nameof(DeviceHasWifiSettingsText));
                RaisePropertyChanged(nameof(Ssid));
                RaisePropertyChanged(nameof(ConnectionStrengthText));
            }
        }

        public WifiSettingsPageViewModel(IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                                         IUserInteractionService userInteractionService,
                                         IBaseServices baseServices,
                                         IOnboardingWizard onboardingWizard,
                                         ILogger<WifiSettingsPageViewModel> logger) : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Both commands wrap the private async handlers through the CreateCommand extension on
            // this view model.
            ChangeCommand = this.CreateCommand(OnChangeAsync);
            BackCommand = this.CreateCommand(GoBackAsync);
        }

        /// <summary>
        /// The steps run in order: the device id must be set before either service call can use it.
        /// A ForbiddenException sends the user to UserLoggedOutPage. Any other failure, including
        /// one from a missing parameter, shows a connection error and navigates to DeviceDetailPage
        /// with whatever deviceId holds, which may be null.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                RetrieveDeviceIdFromParameters(parameters);
                await GetConnectionInfoAsync().ConfigureAwait(true);

                var info = await GetDeviceInformationAsync(deviceId).ConfigureAwait(true);
                DeviceInformation = info;
            }
            catch (ForbiddenException)
            {
                // This catch must stay ahead of the general Exception catch; otherwise forbidden
                // responses would be handled as connection errors.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(exception).ConfigureAwait(true);
                var navigationParameters = new NavigationParameters
                {
                    { "SelectedDeviceId", deviceId },
                };
                await NavigationService.NavigateAsync("DeviceDetailPage", navigationParameters).ConfigureAwait(true);
            }
        }

        private void RetrieveDeviceIdFromParameters(INavigationParameters parameters)
        {
            // The value is read as a string under the same SelectedDeviceId key that GoBackAsync
            // and the error path send back.
            if (parameters.TryGetValue("SelectedDeviceId", out string deviceId))
            {
                this.deviceId = deviceId;
            }
            else
            {
                // Reached when the key is absent. Anything thrown here is handled by the general
                // catch in InitializeAsync.
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedDeviceId");
            }
        }

        private async Task GetConnectionInfoAsync()
        {
            var info = await DeviceClient.GetWifiConnectionInfoAsync(deviceId).ConfigureAwait(true);
            // Assigning through the property rather than the field is what raises the Ssid and
            // ConnectionStrengthText notifications.
            WifiInfo = info;
        }

        private async Task<DeviceInformationDTO> GetDeviceInformationAsync(string deviceId)
        {
            return await DeviceClient.GetDeviceInformationAsync(deviceId, true).ConfigureAwait(true);
        }

        private async Task OnChangeAsync()
        {
            // With a null WifiInfo the null-conditional yields null, and null != Online is true,
            // so missing info also takes the BLE flow.
            if (WifiInfo?.OnlineStatus != DeviceOnlineStatus.Online)
            {
                logger.LogInformation($"{Tag} Start change wifi via BLE flow.");
                await HandleWifiChangeViaBleAsync().ConfigureAwait(true);
            }
            else
            {
                logger.LogInformation($"{Tag} Start change wifi via cloud flow.");
                await HandleWifiChangeViaCloudAsync().ConfigureAwait(true);
            }
        }

        private async Task HandleWifiChangeViaBleAsync()
        {
            // The BLE flow needs FirmwareAppApiVersion 8 or higher. A device reporting 7 gets the
            // device-offline dialog instead, and no navigation happens.
            if (deviceInformation.FirmwareAppApiVersion >= 8)
            {
                var navigationUrl = "SearchDeviceForWifiChangePage";
                var navigationParameters = new NavigationParameters
                {
                    { "DeviceId", deviceId },
                    { "ConnectedDevices", deviceInformation.ConnectedDevices.Select(d => d.DeviceId) },
                };
                // For XLineController devices this swaps the target page and appends the wizard's
                // parameters; for every other type it returns without changes.
                HandleChangeWifiViaBleForXlineController(ref navigationUrl, ref navigationParameters);
                // The flag is set before navigating so that the pages reached next can read it
                // from the shared wizard state.
                onboardingWizard.StateService.ChangeWifiViaBleMode = true;
                await NavigationService.NavigateAsync(navigationUrl, navigationParameters).ConfigureAwait(true);
            }
            else
            {
                logger.LogInformation($"{Tag} Change wifi via BLE not supported by device [{deviceInformation.AnonymDeviceId}]");
                await userInteractionService.DisplayDialogAsync(Translations.DeviceOfflineTitle, Translations.DeviceOfflineText, Translations.Ok).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// navigationUrl is reassigned, while navigationParameters is only extended in place
        /// through Add.
        /// </summary>
        private void HandleChangeWifiViaBleForXlineController(ref string navigationUrl, ref NavigationParameters navigationParameters)
        {
            if (deviceInformation.Type != DeviceTypeEnum.XLineController)
                return;

            // The url and parameters are taken from the wizard's result rather than built here.
            WizardNavigationResult wizardNavigationResult = onboardingWizard.MoveNearXLineInfo(null);
            navigationUrl = wizardNavigationResult.NavigationUrl;
            foreach (var parameter in wizardNavigationResult.Parameters)
            {
                navigationParameters.Add(parameter.Key, parameter.Value);
            }
        }

        private async Task HandleWifiChangeViaCloudAsync()
        {
            var navigationParameters = new NavigationParameters
            {
                { "DeviceId", deviceId },
            };
            var navigationUrl = "ScanWifiPage";
            // Mirrors the BLE branch: the cloud-mode flag is set on the wizard state before moving
            // to ScanWifiPage.
            onboardingWizard.StateService.ChangeWifiViaCloudMode = true;
            await NavigationService.NavigateAsync(navigationUrl, navigationParameters).ConfigureAwait(true);
        }

        private async Task GoBackAsync()
        {
            var parameters = new NavigationParameters
            {
                { "SelectedDeviceId", deviceId },
            };
            // The device id goes back under SelectedDeviceId, the key the device pages in this
            // flow read.
            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// All four checks must pass: both DTOs present, the WLAN status Online or
        /// LostWithCachedState, and a non-blank SSID. A status of Online with an SSID of "  " still
        /// returns false, so the page shows "-".
        /// </summary>
        private bool HasWifiInfo()
        {
            return WifiInfo != null
                && DeviceInformation != null
                && (DeviceInformation.WLanConnectionStatus == DeviceConnectionStatus.Online || DeviceInformation.WLanConnectionStatus == DeviceConnectionStatus.LostWithCachedState)
                && !string.IsNullOrWhiteSpace(WifiInfo.Ssid);
        }
    }
}
