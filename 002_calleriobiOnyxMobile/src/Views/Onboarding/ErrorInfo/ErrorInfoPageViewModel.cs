/*
 * Runs the onboarding error page. On arrival it reads the device id, the failed connection state
 * and the firmware version from the navigation parameters. It shows the serial numbers of the
 * device selected in the wizard and then disconnects that device. Two commands leave the page.
 * Restart goes to the device detail page when a device id was passed, and otherwise back to device
 * selection inside the wizard. Exit asks for confirmation, disconnects, resets the wizard state
 * and returns to the dashboard. The wizard's StateService supplies the selected device on every
 * path.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ErrorInfo
{
    public class ErrorInfoPageViewModel : PageViewModel
    {
        private string infoText;
        private string fwVersion;
        private string serialNumbers;
        /// <summary>
        /// Set only from the "DeviceId" navigation parameter; while it stays null,
        /// RestartOnboardingAsync takes the wizard path instead of the device detail path.
        /// </summary>
        private string deviceId;
        private IDeviceConnection deviceConnection;

        private readonly IOnboardingWizard onboardingWizard;

        public string InfoText
        {
            get => infoText;
            private set => SetProperty(ref infoText, value);
        }

        public string FwVersion
        {
            get => fwVersion;
            private set => SetProperty(ref fwVersion, value);
        }

        public string SerialNumbers
        {
            get => serialNumbers;
            private set => SetProperty(ref serialNumbers, value);
        }

        public IDeviceConnection DeviceConnection
        {
            get => deviceConnection;
            private set => SetProperty(ref deviceConnection, value);
        }

        public ICommand RestartOnboardingCommand { get; }

        public ICommand ExitCommand { get; }

        public ErrorInfoPageViewModel(IBaseServices baseServices, IOnboardingWizard onboardingWizard)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));

            RestartOnboardingCommand = this.CreateCommand(RestartOnboardingAsync);
            ExitCommand = this.CreateCommand(ExitAsync);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.TryGetValue("DeviceId", out string devId))
            {
                deviceId = devId;
            }

            if (parameters.TryGetValue("DeviceConnectionState", out string devConnectionState))
            {
                // Inserts the reported connection state into the localized ErrorOccuredAt
                // template, using the current culture.
                InfoText = string.Format(CultureInfo.CurrentCulture, Translations.ErrorOccuredAt, devConnectionState);
            }

            // A missing or empty version leaves FwVersion unchanged.
            if (parameters.TryGetValue("PrimaryDeviceSwVersion", out string fwVersion) &&
                !string.IsNullOrEmpty(fwVersion))
            {
                FwVersion = fwVersion;
            }

            DeviceConnection = onboardingWizard.StateService.SelectedDevice;
            // Starts with the primary serial number. A non-empty secondary device id is appended
            // on its own line, so "A1" and "B2" become "A1\nB2".
            SerialNumbers = DeviceConnection.SerialNumber;

            if (DeviceConnection.SecondaryDevice != null && !string.IsNullOrEmpty(DeviceConnection.SecondaryDevice.DeviceId))
            {
                SerialNumbers += "\n";
                SerialNumbers += DeviceConnection.SecondaryDevice.DeviceId;
            }

            // Disconnects only after the page properties are filled, so the displayed details are
            // captured before the connection closes; ConfigureAwait(true) resumes on the captured
            // context.
            if (onboardingWizard.StateService.SelectedDevice != null)
            {
                await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
            }
        }

        private async Task RestartOnboardingAsync()
        {
            // A known device id means the flow started from an existing device, so restart returns
            // to that device's detail page.
            if (deviceId != null)
            {
                if (onboardingWizard.StateService.ChangeWifiViaBleMode)
                {
                    // In Wi-Fi-change-via-BLE mode the device is disconnected only when its secure
                    // JSON-RPC client exists.
                    if (onboardingWizard.StateService?.SelectedDevice?.JsonRpcClientSecure != null)
                    {
                        await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                    }
                }

                // The dashboard overview path is passed as BackNavigationPath together with the
                // selected device id.
                NavigationParameters parameters = new NavigationParameters
                {
                    { "SelectedDeviceId", deviceId },
                    { "BackNavigationPath", "/DashboardMainPage?selectedTab=DeviceOverviewPage" }
                };
                await NavigationService.NavigateAsync("DeviceDetailPage", parameters).ConfigureAwait(true);
            }
            else
            {
                // Wizard path: disconnect if a device is selected, switch connectivity to choosing
                // another network, then navigate to the result that SelectDevice builds.
                if (onboardingWizard.StateService.SelectedDevice != null)
                {
                    await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
                }

                onboardingWizard.Connectivity.ChooseOtherNetwork();
                var navigationResult = onboardingWizard.Device.SelectDevice(onboardingWizard.StateService.SelectedDevice);
                // Flags the navigation as going back by adding IsGoingBackBool to the parameters
                // SelectDevice returned.
                navigationResult.Parameters.Add("IsGoingBackBool", true);
                await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
            }
        }

        private async Task ExitAsync()
        {
            // Returns without any change if the user answers No to the cancel-onboarding dialog.
            if (!await BaseServices.UserInteractionService.DisplayDialogAsync(Translations.DeviceUnconfigured,
                Translations.CancelOnboardingTitle,
                Translations.Yes,
                Translations.No).ConfigureAwait(true))
            {
                return;
            }

            // Disconnects only a device that is present and still connected.
            if (onboardingWizard.StateService?.SelectedDevice != null && onboardingWizard.StateService.SelectedDevice.IsConnected)
            {
                await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
            }

            // Clears the wizard state before navigating to the absolute dashboard route, so a
            // later onboarding does not see this device.
            onboardingWizard.StateService.Reset();
            await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage", null).ConfigureAwait(true);
        }
    }
}
