/*
 * Shows the wizard step that tells the user to go to the chosen access point, and moves the
 * enrollment wizard forward or backward from it. On arrival it reads the wizard's access point
 * choice to pick the device, build the instruction text and decide whether this is the first step.
 * It then asks the device service whether the device is a Torredex, which selects the image shown.
 * Going back either leaves the wizard for the dashboard after a dialog or pops one page, and going
 * forward asks the wizard for the next target.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.MoveToAccessPoint
{
    public class MoveToAccessPointPageViewModel : WizardStepPageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly ILogger<MoveToAccessPointPageViewModel> logger;
        private readonly IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider;
        private string goToAccessPointText;
        private bool isFirstStep;
        private bool isTorredex;

        /// <summary>
        /// Resolved through the provider on every access rather than cached in a field.
        /// </summary>
        private IDeviceServiceClient DeviceClient { get => deviceClientProvider.ServiceClient; }

        private IEnrollAccessPropertyWizard EnrollAccessPropertyWizard { get => enrollAccessPropertyWizardProvider.ServiceClient; }

        public Shared.Models.DTO.Device.DeviceAccessPointOverviewDTO Device { get; set; }

        /// <summary>
        /// Recomputed on every read from Device and IsTorredex, so both setters must raise a change
        /// for DeviceImage to refresh. A null Device passes a null device type to the converter.
        /// </summary>
        public string DeviceImage => new DeviceTypeToImageConverter().Convert(Device?.DeviceType, null, IsTorredex, CultureInfo.InvariantCulture).ToString();

        /// <summary>
        /// True when the access point selection was skipped, which makes this page the wizard's
        /// first step and changes what going back does.
        /// </summary>
        public bool IsFirstStep
        {
            get => isFirstStep;
            set => SetProperty(ref isFirstStep, value);
        }

        public string GoToAccessPointText
        {
            get => goToAccessPointText;
            set => SetProperty(ref goToAccessPointText, value);
        }

        public bool IsTorredex
        {
            get => isTorredex;
            set
            {
                // DeviceImage depends on this value, so its change is raised here as well, even
                // when SetProperty finds the value unchanged.
                SetProperty(ref isTorredex, value);
                RaisePropertyChanged(nameof(DeviceImage));
            }
        }

        /// <summary>
        /// Every dependency except baseServices is checked here, and a null one throws
        /// ArgumentNullException.
        /// </summary>
        public MoveToAccessPointPageViewModel(IBaseServices baseServices, IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, IUserInteractionService userInteractionService, ILogger<MoveToAccessPointPageViewModel> logger) : base(baseServices)
        {
            this.enrollAccessPropertyWizardProvider = enrollAccessPropertyWizardProvider ?? throw new ArgumentNullException(nameof(enrollAccessPropertyWizardProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The base handler runs first, then loading is awaited with ConfigureAwait(true) so
            // the property changes are raised on the captured context.
            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync()
        {
            IsFirstStep = EnrollAccessPropertyWizard.ChooseAccessPointResult.SelectionSkipped;
            // Only the first identification device is used. If the list is empty, Device becomes
            // null, the text shows no name and the remote lookup below is skipped.
            Device = EnrollAccessPropertyWizard.ChooseAccessPointResult.SelectedDeviceDetail.IdentificationDevices.FirstOrDefault();
            RaisePropertyChanged(nameof(Device));
            // When Device is null, string.Format fills the name slot with an empty string.
            GoToAccessPointText = string.Format(CultureInfo.InvariantCulture, Translations.GoToFingerprintDetails, Device?.Name);
            // The short-circuit keeps the remote lookup from running without a device, leaving
            // IsTorredex false.
            IsTorredex = Device != null && await IsTorredexAsync(Device.DeviceId).ConfigureAwait(true);
        }

        /// <summary>
        /// Any failure is logged and reported as false, so an unreachable service shows the same
        /// image as a non-Torredex device.
        /// </summary>
        private async Task<bool> IsTorredexAsync(string deviceId)
        {
            try
            {
                return await DeviceClient.IsTorredexAsync(deviceId).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Cannot get device production information form the cloud.");
                return false;
            }
        }
        internal override async Task GoBackwardsAsync(object payload)
        {
            if (IsFirstStep)
            {
                // A true dialog result keeps the user on this page; any other result falls through
                // to the dashboard.
                if (await userInteractionService.DisplayDialogAsyncSwitchedAsync(Translations.EditingUserCancelTitle, Translations.SavedWithoutAccessProperty, Translations.Yes, Translations.No).ConfigureAwait(true)) { return; };
                // The leading slash makes this an absolute Prism navigation, replacing the stack
                // with the dashboard on its user overview tab.
                await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage").ConfigureAwait(true);
                return;
            }
            // On a later step, only this page is popped to return to the previous wizard step.
            await NavigationService.GoBackAsync().ConfigureAwait(true);
        }
        internal override async Task GoForwardAsync(object payload)
        {
            // The wizard records this step as done and decides which page comes next.
            WizardNavigationResult result = EnrollAccessPropertyWizard.CompleteMoveToAccessPointStep();
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
    }
}
