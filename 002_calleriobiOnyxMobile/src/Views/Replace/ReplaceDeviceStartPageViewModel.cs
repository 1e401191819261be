/*
 * A page view model that starts replacing a device. OnNavigatedTo reads the device id, name, type
 * and an optional back path from the navigation parameters, and the type selects the image shown
 * on the page. The continue command checks whether the device can be reset, may show the
 * backup-key dialog, loads the device information and passes it to the onboarding wizard, which
 * returns the place to navigate to. Both commands read the fields that OnNavigatedTo fills, so
 * they depend on that call having run first. Errors and the back command all end in GoBackAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess.Location;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.UserInteraction.UserDialog;
using callerio.biOnyx.Mobile.FormsServices.DeviceReset;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Mobile.XamlExtensions;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Replace
{
    public class ReplaceDeviceStartPageViewModel : PageViewModel
    {
        /// <summary>
        /// Stays null when no back path is passed, and GoBackAsync then pops the page instead of
        /// navigating to a path.
        /// </summary>
        private string backNavigationPath;
        /// <summary>
        /// These three fields are only written when their parameters are present, so a later
        /// navigation without a key keeps the earlier value.
        /// </summary>
        private string deviceId;
        private string deviceName;
        private DeviceTypeEnum deviceType;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceResetService deviceResetService;
        private readonly IBackupNeededDialogService backupNeededDialogService;
        /// <summary>
        /// Read from the provider on each access, so every call uses whichever client the provider
        /// holds at that moment.
        /// </summary>
        private IDeviceServiceClient deviceClient => this.deviceClientProvider.ServiceClient;

        public ICommand ContinueCommand { get; set; }

        public ICommand BackCommand { get; }

        /// <summary>
        /// The setter raises no change notification, which is why SetDeviceImage raises it itself.
        /// </summary>
        public ImageSource OnboardingImage { get; set; }

        public ReplaceDeviceStartPageViewModel(
            IServiceClientProvider<ILocationServiceClient> locationService,
            IUserInteractionService userInteractionService,
            IAppStateService appState,
            IOnboardingWizard onboardingWizard,
            IBaseServices baseServices,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IDeviceResetService deviceResetService,
            IBackupNeededDialogService backupNeededDialogService)
            : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceResetService = deviceResetService ?? throw new ArgumentNullException(nameof(deviceResetService));
            this.backupNeededDialogService = backupNeededDialogService ?? throw new ArgumentNullException(nameof(backupNeededDialogService));

            this.ContinueCommand = this.CreateCommand(this.ContinueAsync);
            this.BackCommand = this.CreateCommand(this.GoBackAsync);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Runs after base.OnNavigatedTo, so both helpers see the parameters after the base
            // class has handled them.
            this.backNavigationPath = this.RetrieveBackNavigationPathFromParameters(parameters);

            this.RetrieveDeviceIdFromParameters(parameters);
        }

        private string RetrieveBackNavigationPathFromParameters(INavigationParameters parameters)
        {
            // A missing key returns null, and GoBackAsync treats that as having no back path.
            if (parameters.TryGetValue("BackNavigationPath", out string pathFromParameter))
            {
                return pathFromParameter;
            }

            return null;
        }

        private void RetrieveDeviceIdFromParameters(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("SelectedDeviceId", out string foundDeviceId))
            {
                this.deviceId = foundDeviceId;
            }

            if (parameters.TryGetValue("SelectedDeviceName", out string foundDeviceName))
            {
                this.deviceName = foundDeviceName;
            }

            // If no type is passed, SetDeviceImage is not called, and OnboardingImage keeps its
            // earlier value, which starts out null.
            if (parameters.TryGetValue("DeviceType", out DeviceTypeEnum retrievedDeviceType))
            {
                this.deviceType = retrievedDeviceType;
                this.SetDeviceImage();
            }
        }

        private void SetDeviceImage() {
            // Each asset name is passed through ParseAssetName before the file is loaded. A
            // DigitalLineController loads "dLineController", and any type not listed here falls
            // through to "xline_white".
            switch (deviceType) {
                case DeviceTypeEnum.DE:
                case DeviceTypeEnum.DI:
                    OnboardingImage = ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName("replace_device_start"));
                    break;
                case DeviceTypeEnum.DigitalLineController:
                    OnboardingImage = ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName("dLineController"));
                    break;
                default:
                    OnboardingImage = ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName("xline_white"));
                    break;
            }

            // Without this, a view bound to OnboardingImage would keep showing the old image,
            // because the property does not notify on its own.
            this.RaisePropertyChanged(nameof(this.OnboardingImage));
        }

        /// <summary>
        /// Any reset result other than Ok and BackupKeyMissing shows an error, navigates back
        /// and returns. After the backup-key dialog closes, the flow does not return: it goes on to
        /// load the device details and start the wizard.
        /// </summary>
        private async Task ContinueAsync()
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the dialogs and
                // navigation that follow run where the page expects them.
                var resetResult = await this.deviceResetService.IsResetDeleteDevicePossibleAsync(this.deviceId, this.deviceName)
                                            .ConfigureAwait(true);

                if (resetResult == DeviceResetResultEnum.BackupKeyMissing)
                {
                    await this.GoToAskForBackupKeyAsync(this.deviceId)
                              .ConfigureAwait(true);
                }
                else if (resetResult != DeviceResetResultEnum.Ok)
                {
                    string title = Translations.DeleteDeviceFailed;
                    // With a name of "Kitchen" and an id of "42", the message reads "<label>:
                    // 'Kitchen' [42]".
                    string error = Translations.NameDeviceEntryLabel + ": '" + this.deviceName + "' [" + this.deviceId + "]";
                    await this.userInteractionService.DisplayErrorAsync(title, error)
                              .ConfigureAwait(true);

                    await this.GoBackAsync()
                              .ConfigureAwait(true);

                    return;
                }

                // The device information is fetched only after the reset check passes, so the
                // wizard receives data loaded right before replacement starts.
                DeviceInformationDTO deviceInformation = await this.deviceClient.GetDeviceInformationAsync(this.deviceId, true)
                                                                   .ConfigureAwait(true);

                // The wizard only builds the navigation target, and this method performs the
                // navigation.
                var navigationResult = this.onboardingWizard.StartDeviceReplacement(this.deviceName, this.deviceId, deviceInformation);
                await this.NavigationService.NavigateAsync(navigationResult)
                          .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // The catch covers the reset check, the dialog, the fetch and the navigation. Any
                // exception from these is shown through the connection-error handler before the
                // page goes back.
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex)
                          .ConfigureAwait(true);
                await this.GoBackAsync()
                          .ConfigureAwait(true);
            }
        }

        private async Task GoBackAsync()
        {
            // An empty string counts as no back path, just like null.
            if (string.IsNullOrEmpty(this.backNavigationPath))
            {
                // Returns the device id so the previous page can pick up which device was
                // involved.
                NavigationParameters parameters = new NavigationParameters {{"SelectedDeviceId", this.deviceId}};
                await this.NavigationService.GoBackAsync(parameters)
                          .ConfigureAwait(true);
            }
            else
            {
                // Goes to the stored path instead of popping the navigation stack.
                await this.NavigationService.NavigateAsync(this.backNavigationPath)
                          .ConfigureAwait(true);
            }
        }

        private async Task GoToAskForBackupKeyAsync(string deviceId)
        {
            // Awaited, so ContinueAsync does not go on until the dialog has finished.
            await this.backupNeededDialogService
                      .DisplayAsync(deviceId, true)
                      .ConfigureAwait(true);
        }
    }
}
