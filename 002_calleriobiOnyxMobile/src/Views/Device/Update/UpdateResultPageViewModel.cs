/*
 * Backs the page shown when a firmware update ends, with done, cancel and retry actions.
 * OnNavigatedTo copies the device connection, update type, error text and emergency flag from the
 * navigation parameters into fields. The three commands later read those fields to choose the next
 * page. An emergency update always leads back to the dashboard; otherwise the destination depends
 * on the update type. Retry hands the same values back to the progress page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Device;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    public class UpdateResultPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IBaseServices baseServices;

        /// <summary>
        /// These fields are set only in OnNavigatedTo and read by the commands, so a command run
        /// before any navigation sees defaults.
        /// </summary>
        private IDeviceConnection deviceConnection;
        private FirmwareUpdateType firmwareUpdateType;
        private bool isEmergencyUpdate;

        public ICommand DoneCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand RetryCommand { get; }
        
        private bool hasError;
        public bool HasError
        {
            get => hasError;
            set => SetProperty(ref hasError, value);
        }

        private string error;
        public string Error
        {
            get => error;
            set
            {
                // HasError is recomputed only when the text actually changes; null, empty or
                // whitespace-only text such as " " yields false.
                if (SetProperty(ref error, value))
                {
                    HasError = !string.IsNullOrWhiteSpace(error);
                }
            }
        }

        public UpdateResultPageViewModel(IBaseServices baseServices,
            IOnboardingWizard onboardingWizard) : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard;
            this.baseServices = baseServices;

            DoneCommand = this.CreateCommand(DoneAsync);
            CancelCommand = this.CreateCommand(CancelAsync);
            RetryCommand = this.CreateCommand(RetryAsync);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // When this key is absent the field keeps its previous value instead of being cleared;
            // the update type below behaves the same way.
            if (parameters.TryGetValue("DeviceConnection", out IDeviceConnection residentDevice))
            {
                this.deviceConnection = residentDevice;
            }

            if (parameters.TryGetValue("FirmwareUpdateType", out FirmwareUpdateType type))
            {
                firmwareUpdateType = type;
            }

            if (parameters.TryGetValue("ErrorInfo", out string errorInfo))
            {
                Error = errorInfo;
            }
            else
            {
                // Clearing here keeps a previous failure from still showing when the page is
                // reached again without error details.
                Error = null;
            }

            // If the key is missing, TryGetValue leaves the value false, so the update is treated
            // as non-emergency.
            parameters.TryGetValue("EmergencyUpdate", out bool updateParam);
            this.isEmergencyUpdate = updateParam;
        }

        private async Task DoneAsync()
        {
            if (isEmergencyUpdate)
            {
                // The leading slash makes Prism rebuild the navigation stack from this page
                // instead of pushing onto the current one.
                await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                return;
            }

            // After a full update, or one from the update center of a set-up device, the app must
            // reconnect, so the flag is set before opening the reconnect search. Cancel opens the
            // same page after a full update, without setting it.
            if (firmwareUpdateType == FirmwareUpdateType.Full || firmwareUpdateType == FirmwareUpdateType.BleUpdate)
            {
                baseServices.appStateService.ReconnectRequired = true;
                await NavigationService.NavigateAsync("SearchDeviceForReconnectPage").ConfigureAwait(true);
                return;
            }

            // With a known connection, the device search is limited to that device's onboarding
            // type; without one, it gets no parameters and is unfiltered.
            if (deviceConnection != null)
            {
                OnboardingDeviceType[] filter = new[] { deviceConnection.OnboardingType };
                var navParams = new NavigationParameters
                {
                    { "FilterForDeviceType", filter }
                };
                
                var dest = onboardingWizard.SearchDevices(navParams);
                await NavigationService.NavigateAsync(dest).ConfigureAwait(true);
            }
            else
            {
                var dest = onboardingWizard.SearchDevices(null);
                await NavigationService.NavigateAsync(dest).ConfigureAwait(true);
            }
        }

        private async Task CancelAsync()
        {
            if (isEmergencyUpdate)
            {
                await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                return;
            }

            // Only a full update goes to the reconnect search here; a BleUpdate and every other
            // type land on the welcome page with the stack reset.
            if (firmwareUpdateType == FirmwareUpdateType.Full)
            {
                await NavigationService.NavigateAsync("SearchDeviceForReconnectPage").ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
            }
        }

        private async Task RetryAsync()
        {
            // The current fields are forwarded unchanged, including a possibly null connection, so
            // the progress page repeats the same update.
            var navParams = new NavigationParameters
            {
                { "DeviceConnection", deviceConnection },
                { "FirmwareUpdateType", firmwareUpdateType },
                { "EmergencyUpdate", isEmergencyUpdate }
            };

            await NavigationService.NavigateAsync("UpdateProgressPage", navParams).ConfigureAwait(true);
        }
    }
}
