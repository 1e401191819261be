/*
 * Shows that a firmware update is required for a connected device. It keeps the device connection
 * and update type it receives on navigation and passes both on to the progress page when the user
 * starts the update. Going back disconnects the wizard's selected device, logging any failure
 * instead of rethrowing it, and then returns to the device search with a flag that marks the
 * return. The values sent forward are only the ones received earlier, so OnNavigatedTo must run
 * before the start command or null and default values are sent.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.UpdateRequired
{
    public class UpdateRequiredPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private readonly ILogger<UpdateRequiredPageViewModel> logger;
        /// <summary>
        /// Set only when the navigation parameters carry a "DeviceConnection" entry; otherwise it
        /// stays null or keeps its earlier value.
        /// </summary>
        private IDeviceConnection deviceConnection;
        private FirmwareUpdateType firmwareUpdateType;

        public ICommand StartUpdateCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public UpdateRequiredPageViewModel(IBaseServices baseServices, IOnboardingWizard onboardingWizard, ILogger<UpdateRequiredPageViewModel> logger) : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            StartUpdateCommand = this.CreateCommand(OnStartUpdateCommandAsync);
            BackCommand = this.CreateCommand(OnBackAsync);

            IsBusy = false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A missing key leaves the stored value untouched, so a later navigation without it
            // reuses what an earlier one stored.
            if (parameters.TryGetValue("DeviceConnection", out IDeviceConnection deviceConnection))
            {
                this.deviceConnection = deviceConnection;
            }

            if (parameters.TryGetValue("FirmwareUpdateType", out FirmwareUpdateType firmwareUpdateType))
            {
                this.firmwareUpdateType = firmwareUpdateType;
            }
        }

        private async Task OnStartUpdateCommandAsync()
        {
            // The key names match the ones read in OnNavigatedTo.
            var parameters = new NavigationParameters
            {
                { "DeviceConnection", deviceConnection },
                { "FirmwareUpdateType", firmwareUpdateType },
            };
            await NavigationService.NavigateAsync("UpdateProgressPage", parameters).ConfigureAwait(true);
        }

        private async Task OnBackAsync()
        {
            // A failed disconnect is only logged, so the user can still leave this page.
            try
            {
                await onboardingWizard.StateService.SelectedDevice.DisconnectAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Disconnect device failed!");
            }
            // The back flag is added to the parameters of the returned navigation result before
            // navigating with it.
            var result = onboardingWizard.Device.SearchDevices(null);
            result.Parameters.Add("IsGoingBackBool", true);
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
    }
}
