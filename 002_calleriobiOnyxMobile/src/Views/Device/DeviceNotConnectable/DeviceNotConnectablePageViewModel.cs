/*
 * Offers a way out or a retry after a device could not be connected. OnNavigatedTo records the
 * connection, the reconnect and invitation flags and the connection token from the navigation
 * parameters. OnRetryAsync later picks a route from them: the reconnect page when reconnecting
 * with a known serial number, otherwise the token connection page when entering an invitation with
 * a token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceNotConnectable
{
    public class DeviceNotConnectablePageViewModel : PageViewModel
    {
        private IDeviceConnection? deviceConnection;
        private bool reconnect;
        private bool enterInvitation;
        private string? qrCodeResult;

        public DeviceNotConnectablePageViewModel(IBaseServices baseServices) : base(baseServices)
        {
        }

        public ICommand ExitCommand => this.CreateCommand(OnExitAsync);

        public ICommand RetryCommand => this.CreateCommand(OnRetryAsync);

        /// <summary>
        /// Each field is set only when its key is present, so values from an earlier navigation
        /// survive if a later one omits them.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("DeviceConnection", out IDeviceConnection connection))
            {
                deviceConnection = connection;
            }

            if (parameters.TryGetValue("Reconnect", out bool reconnectValue))
            {
                reconnect = reconnectValue;
            }

            if (parameters.TryGetValue("EnterInvitation", out bool enterInvitationValue))
            {
                enterInvitation = enterInvitationValue;
            }

            if (parameters.TryGetValue("ConnectionToken", out string connectionToken))
            {
                qrCodeResult = connectionToken;
            }
        }

        private async Task OnExitAsync()
        {
            // The leading slash makes Prism navigate absolutely, replacing the navigation stack
            // with the welcome page.
            await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
        }

        private async Task OnRetryAsync()
        {
            var navParameters = new NavigationParameters();
            // Reconnect wins when both flags are set. If neither branch matches, for example
            // reconnect with an empty serial number and no token, the command does nothing.
            if (reconnect && deviceConnection != null && !string.IsNullOrEmpty(deviceConnection.SerialNumber))
            {
                // The app-wide onboarding mode is set before navigating, and the serial number
                // goes along as a one-item list under "DeviceIds".
                BaseServices.appStateService.OnboardingMode = OnboardingMode.Reconnect;
                navParameters.Add("DeviceIds", new List<string> { deviceConnection.SerialNumber });
                await NavigationService.NavigateAsync("ReconnectPage", navParameters).ConfigureAwait(true);
            }
            else if (enterInvitation && deviceConnection != null && !string.IsNullOrEmpty(qrCodeResult))
            {
                navParameters = new NavigationParameters
                {
                    { "SelectedDevice", deviceConnection },
                    { "ConnectionToken", qrCodeResult }
                };
                await NavigationService.NavigateAsync("ConnectWithTokenPage", navParameters).ConfigureAwait(true);
            }
        }
    }
}
