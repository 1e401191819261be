/*
 * View model for the app's welcome screen. The constructor checks its dependencies, builds the
 * version caption, marks the page busy, wires three commands that each navigate to another page,
 * and clears the reconnect-required flag in the shared app state. On each arrival at the page, it
 * clears the migrate flag. If the known-devices service reports a default device with an id and
 * the base services' app state asks to connect to it, it navigates to the reconnect page with that
 * id. On both paths it then calls DeactivateBusyDelayed and sets the onboarding mode to normal
 * operation.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    public class BionyxWelcomePageViewModel : PageViewModel
    {
        #region Private Fields
        readonly IAppStateService appStateService;
        readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        readonly ILogger<BionyxWelcomePageViewModel> logger;

        #endregion

        #region Public Properties

        public string ApplicationVersionInfo { get; }

        public ICommand StartInitialOnboardingCommand { get; set; }

        public ICommand ConnectToExistingDeviceCommand { get; set; }

        public ICommand EnterInvitationCode { get; set; }

        private bool isFieldtest;
        public bool IsFieldtest
        {
            get => isFieldtest;
            set => SetProperty(ref isFieldtest, value);
        }
        #endregion

        #region Constructor

        public BionyxWelcomePageViewModel(IApplicationInfo appInfo, IBaseServices baseServices, IAppStateService appStateService, IKnownConnectedDevicesService knownConnectedDevicesClient, ILogger<BionyxWelcomePageViewModel> logger) 
            : base(baseServices)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ApplicationVersionInfo = GetAppVersionInfo(appInfo);

            // IsBusy stays true from construction until OnNavigatedTo calls DeactivateBusyDelayed;
            // nothing else in this class clears it.
            IsBusy = true;

            this.StartInitialOnboardingCommand = this.CreateCommand(this.StartInitialOnboardingAsync);
            this.ConnectToExistingDeviceCommand = this.CreateCommand(this.ConnectToExistingDeviceAsync);
            this.EnterInvitationCode = this.CreateCommand(this.EnterInvitationScanAsync);
            appStateService.ReconnectRequired = false;
        }

        #endregion

        #region Lifecylce

        /// <summary>
        /// Because this override is async void, the caller cannot await it, and an exception thrown
        /// after the await is not returned to the caller.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            appStateService.Migrate = false;

            var lastDevice = this.knownConnectedDevicesClient.GetDefaultDevice();
            NavigationParameters parameter = new NavigationParameters();
            // All three conditions must hold. With no default device, an empty id, or the connect
            // flag false, no navigation happens and only the closing busy and mode steps run.
            if (lastDevice != null &&
                !string.IsNullOrEmpty(lastDevice.Id) &&
                this.BaseServices.appStateService.ConnctToDefaultDevice)
            {
                appStateService.OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode.NormalOperation;

                this.logger.LogInformation($"Found device: \"{lastDevice.Id}\" for autoreconnect.");

                // The reconnect page receives a list under "DeviceIds", which here holds only the
                // single default device id.
                parameter.Add("DeviceIds", new List<string>() { lastDevice.Id });
                await NavigationService.NavigateAsync("ReconnectPage", parameter).ConfigureAwait(true);
            }
            // This runs on both paths; on the reconnect path it runs only after the awaited
            // navigation completes.
            DeactivateBusyDelayed();
            // The mode is set here as well, so the path without a reconnect also ends in normal
            // operation.
            appStateService.OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode.NormalOperation;
        }

        #endregion

        #region Private Helpers

        private string GetAppVersionInfo(IApplicationInfo appInfo)
        {
            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            // Example: VersionString "1.4.0" and BuildVersion "212" give "callerio bionyx app 1.4.0
            // 212".
            return $"callerio bionyx app {appInfo.VersionString} {appInfo.BuildVersion}";
        }

        private async Task StartInitialOnboardingAsync()
        {
            await NavigationService.NavigateAsync("BionyxWelcomeNewDeviceLocalPage").ConfigureAwait(true);
        }

        private async Task ConnectToExistingDeviceAsync()
        {
            await NavigationService.NavigateAsync("ChooseModePage").ConfigureAwait(true);
        }

        private async Task EnterInvitationScanAsync()
        {
            // Only this command passes a parameter, "Invitation" set to true; the other two
            // commands navigate without parameters.
            var parameter = new NavigationParameters
            {
                { "Invitation", true },
            };
            await NavigationService.NavigateAsync("EnterInvitationScanPage", parameter).ConfigureAwait(true);
        }
        #endregion
    }
}
