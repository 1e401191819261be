/*
 * Backs the enrollment wizard step where the user picks a fingerprint reader, and the access point
 * is found through that reader. On navigation it loads the system's access points and devices and
 * keeps only fingerprint-type devices as rows. It then either leaves the page when there are no
 * access points, moves ahead on its own when there is exactly one reader, or restores an earlier
 * choice. Moving forward resolves the chosen reader's access point and device details, and checks
 * that an identification device there has a loaded online status and a compatible firmware
 * version. Those details then go to the wizard, which returns the next step to navigate to.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPoint
{
    public class ChooseAccessPointPageViewModel : WizardStepPageViewModel
    {
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IIotDeviceStatusService iotDeviceStatusService;
        private readonly ILogger<ChooseAccessPointPageViewModel> logger;

        /// <summary>
        /// Each access reads the provider's current ServiceClient and caches nothing, so every call
        /// in this class goes through the providers.
        /// </summary>
        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        private IEnrollAccessPropertyWizard EnrollAccessPropertyWizard => enrollAccessPropertyWizardProvider.ServiceClient;

        /// <summary>
        /// FillDeviceOverviewModelAsync replaces this list as a whole instead of changing it in
        /// place, so LoadAccessPointsAsync raises its change notification by hand.
        /// </summary>
        public List<FingerprintOverviewViewModel> Fingerprints { get; set; }

        private FingerprintOverviewViewModel selectedDeviceOverviewDTO;
        public FingerprintOverviewViewModel SelectedFingerprint
        {
            get => selectedDeviceOverviewDTO;
            set
            {
                SetProperty(ref selectedDeviceOverviewDTO, value);
                // The forward command's enabled state comes from CanGoForward, which reads this
                // property, so the command is queried again on every change.
                StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChooseAccessPointPageViewModel"/> class.
        /// </summary>
        /// <param name="accessPointClientProvider">Provider for access point service client.</param>
        /// <param name="deviceClientProvider">Provider for device service client.</param>
        /// <param name="enrollAccessPropertyWizardProvider">Provider for the enrollment wizard.</param>
        /// <param name="userInteractionService">Service for user interaction.</param>
        /// <param name="baseServices">Injection class for base services like navigation service.</param>
        /// <param name="iotDeviceStatusService">Service for status of iot devices.</param>
        /// <param name="logger">The logger.</param>
        public ChooseAccessPointPageViewModel(IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
                                              IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                                              IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider,
                                              IUserInteractionService userInteractionService,
                                              IBaseServices baseServices,
                                              IIotDeviceStatusService iotDeviceStatusService,
                                              ILogger<ChooseAccessPointPageViewModel> logger) : base(baseServices)
        {
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.enrollAccessPropertyWizardProvider = enrollAccessPropertyWizardProvider ?? throw new ArgumentNullException(nameof(enrollAccessPropertyWizardProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.iotDeviceStatusService = iotDeviceStatusService ?? throw new ArgumentNullException(nameof(iotDeviceStatusService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.RefreshCommand = this.CreateCommand(async () =>
            {
                // Refresh runs the same load as navigation, then clears the busy state with the
                // same delayed call.
                await LoadAccessPointsAsync().ConfigureAwait(true);
                DeactivateBusyDelayed();
            });
            this.Fingerprints = new List<FingerprintOverviewViewModel>();
        }

        /// <summary>
        /// Called when [navigated to].
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync()
        {
            // Every path clears the busy state, because LoadAccessPointsAsync can return or throw
            // with IsBusy still true. A ForbiddenException leads to the logged-out page, and any
            // other exception goes to the connection error handling of the user interaction
            // service.
            try
            {
                await LoadAccessPointsAsync().ConfigureAwait(true);
                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        internal override bool CanGoForward(object payload)
        {
            return SelectedFingerprint != null;
        }

        internal override async Task GoBackwardsAsync(object payload)
        {
            bool keepEditing = await userInteractionService.DisplayDialogAsyncSwitchedAsync(Translations.EditingUserCancelTitle, Translations.SavedWithoutAccessProperty, Translations.Yes, Translations.No).ConfigureAwait(true);
            // The dialog result is read as keep editing: true stays on this step, and anything
            // else leaves the wizard.
            if (keepEditing)
            {
                return;
            }

            // The leading slash makes this an absolute Prism navigation, which rebuilds the stack
            // with the dashboard opened on the user overview tab.
            await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage").ConfigureAwait(true);
        }

        internal override async Task GoForwardAsync(object payload)
        {
            // IsBusy is set back to false once the checks have run, before any dialog is shown.
            IsBusy = true;

            // Two service calls: first the chosen reader's access point, then that access point's
            // device details.
            AccessPointDeviceDetailsDTO selectedAccessPointDeviceDetailsDTO = await GetSelectedAccessPointDeviceDetailsAsync().ConfigureAwait(true);
            (bool validAccessPointDeviceDetails, bool hasStatus, bool compatibleDevice) = await this.CheckAccessPointDevicesDeviceAsync(selectedAccessPointDeviceDetailsDTO).ConfigureAwait(true);
            IsBusy = false;
            // The flags are checked in order, so only the first failure is shown: no
            // identification devices or a lookup error, then no loaded status, then an
            // incompatible version.
            if (!validAccessPointDeviceDetails)
            {
                await this.userInteractionService.DisplayDialogAsync(Translations.AccessPropertyCannotBeEnrolledTitle, Translations.AccessPropertyCannotBeEnrolledMessage, Translations.Cancel).ConfigureAwait(true);
                return;
            }
            else if (!hasStatus)
            {
                await this.userInteractionService.DisplayDialogAsync(Translations.AccessPropertyCannotBeEnrolledTitle, Translations.MakeSureDeviceConnectedToInternet, Translations.Ok).ConfigureAwait(true);
                return;
            }
            else if (!compatibleDevice)
            {
                await this.userInteractionService.DisplayDialogAsync(Translations.AccessPropertyCannotBeEnrolledTitle, Translations.EnrollmentOnDeviceNotPossilbe, Translations.Ok).ConfigureAwait(true);
                return;
            }

            IsBusy = false;
            // The result is created with false here, where the user picked the reader; the
            // single-reader path in LoadAccessPointsAsync passes true.
            WizardNavigationResult nextStep = EnrollAccessPropertyWizard.CompleteMoveToAccessPointStep(new ChooseAccessPointResult(selectedAccessPointDeviceDetailsDTO, false));
            await NavigationService.NavigateAsync(nextStep).ConfigureAwait(true);
        }

        private async Task<AccessPointDeviceDetailsDTO> GetSelectedAccessPointDeviceDetailsAsync()
        {
            // Resolves the access point from the selected reader's device id, then fetches the
            // devices attached to that access point's id.
            AccessPointOverviewDTO selectedAccessPointDTO = await DeviceClient.GetAccesspointForIdentificationDeviceAsync(SelectedFingerprint.DeviceOverview.Id).ConfigureAwait(true);
            AccessPointDeviceDetailsDTO selectedAccessPointDeviceDetailsDTO = await AccessPointClient.GetDevicesForAccessPointAsync(selectedAccessPointDTO.Id).ConfigureAwait(true);
            return selectedAccessPointDeviceDetailsDTO;
        }

        private async Task LoadAccessPointsAsync()
        {
            // The early returns below leave IsBusy true, and callers clear it with
            // DeactivateBusyDelayed.
            IsBusy = true;
            IEnumerable<AccessPointOverviewDTO> allAccessPointOverviews = await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
            // When there are no access points the page is left and nothing further is loaded.
            if (!allAccessPointOverviews.Any())
            {
                await this.userInteractionService.DisplayDialogAsync(Translations.AccessPointNecessaryForEnrollmentTitle, Translations.AccessPointNecessaryForEnrollmentText, Translations.Cancel).ConfigureAwait(true);
                await NavigationService.GoBackAsync().ConfigureAwait(true);
                return;
            }

            IEnumerable<DeviceOverviewDTO> devices = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
            // Devices are loaded only after at least one access point exists.
            await FillDeviceOverviewModelAsync(devices).ConfigureAwait(true);

            // Fingerprints was assigned a new list, so bound views are told to read it again.
            RaisePropertyChanged(nameof(Fingerprints));

            // With exactly one reader there is nothing to choose: it is selected, the step is
            // completed and the next page opens without user input. Example: a system with one
            // fingerprint reader and one controller yields one row, so this branch runs.
            if (Fingerprints.Count == 1)
            {
                SelectedFingerprint = Fingerprints[0];
                WizardNavigationResult nextStep = EnrollAccessPropertyWizard.CompleteMoveToAccessPointStep(new ChooseAccessPointResult(await GetSelectedAccessPointDeviceDetailsAsync().ConfigureAwait(true), true));
                await NavigationService.NavigateAsync(nextStep).ConfigureAwait(true);
                return;
            }
            else if (EnrollAccessPropertyWizard.ChooseAccessPointResult != null && SelectedFingerprint == null)
            {
                // When this step is entered again with an earlier result, the earlier choice is
                // restored by matching each row's id against the first identification device id of
                // that result. No match leaves the selection null and the forward command
                // disabled, and SingleOrDefault throws if two rows share that id.
                SelectedFingerprint = Fingerprints.SingleOrDefault(d => d.DeviceOverview.Id == EnrollAccessPropertyWizard.ChooseAccessPointResult.SelectedDeviceDetail?.IdentificationDevices?.FirstOrDefault()?.DeviceId);
            }

            IsBusy = false;
        }

        private async Task FillDeviceOverviewModelAsync(IEnumerable<DeviceOverviewDTO> devices)
        {
            List<FingerprintOverviewViewModel> allDeviceViewModels = new();
            // The loop queries one reader after another, so the load waits for one torredex lookup
            // per fingerprint device.
            foreach (DeviceOverviewDTO device in devices)
            {
                if (callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsFingerprint(device.DeviceType))
                {
                    bool isTorredex = await IsTorredexAsync(device.Id).ConfigureAwait(true);
                    allDeviceViewModels.Add(new FingerprintOverviewViewModel(device, isTorredex));
                }
            }

            Fingerprints = allDeviceViewModels;
        }

        private async Task<bool> IsTorredexAsync(string deviceId)
        {
            try
            {
                bool isTorredex = await DeviceClient.IsTorredexAsync(deviceId).ConfigureAwait(true);
                return isTorredex;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot get device production information form the cloud.");
                return false;
            }
        }

        /// <summary>
        /// Only the first identification device whose online status is anything other than
        /// StillLoadingStatus is checked for compatibility; the devices after it are not looked at.
        /// Returns (false, false, false) for a null or empty device list and for any exception, and
        /// (true, false, false) when every device's status is still loading.
        /// </summary>
        public async Task<(bool ValidAccessPointDeviceDetails, bool HasStatus, bool CompatibleDevice)> CheckAccessPointDevicesDeviceAsync(AccessPointDeviceDetailsDTO accessPointDeviceDetails)
        {
            try
            {
                if (accessPointDeviceDetails.IdentificationDevices == null || !accessPointDeviceDetails.IdentificationDevices.Any())
                {
                    return (false, false, false);
                }

                foreach (DeviceAccessPointOverviewDTO identificationDevice in accessPointDeviceDetails.IdentificationDevices)
                {
                    if (iotDeviceStatusService.GetDeviceOnlineStatus(identificationDevice.DeviceId) != DeviceOnlineStatus.StillLoadingStatus)
                    {
                        bool isCompatibleDevice = await IsCompatibleDeviceAsync(identificationDevice.DeviceId).ConfigureAwait(true);
                        return (true, true, isCompatibleDevice);
                    }
                }

                return (true, false, false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot get the devices for an access point");
                return (false, false, false);
            }
        }

        private async Task<bool> IsCompatibleDeviceAsync(string deviceId)
        {
            // Versions are compared only across the devices listed as fingerprint rows, and rows
            // with no entry in the version map are skipped.
            List<string> idenficatonDevices = Fingerprints.Select(d => d.DeviceOverview.Id).ToList();
            var allDeviceVersions = await DeviceClient.GetDeviceVersionsAsync().ConfigureAwait(false);
            List<int> deviceVersionsToCheck = allDeviceVersions.Where(d => idenficatonDevices.Contains(d.Key))
                                                                .ToDictionary(d => d.Key, d => d.Value)
                                                                .Select(s => s.Value.FirmwareAppApiVersion)
                                                                .ToList();

            // No known versions among the rows leaves nothing to compare, so the device is
            // accepted.
            if (deviceVersionsToCheck.Count == 0)
            {
                return true;
            }

            // Returns false only when the listed readers have versions both at or below 7 and at
            // or above 8, and the target device has a version of 8 or more. Example: with listed
            // versions {7, 9}, Min 7 and Max 9 pass neither range test, so a target at 9 gives
            // false and a target at 7 gives true; with {8, 9}, Min > 7 gives true for any target.
            return deviceVersionsToCheck.Min() > 7 || deviceVersionsToCheck.Max() < 8 || !allDeviceVersions.TryGetValue(deviceId, out DeviceVersionDTO deviceVersion) || deviceVersion.FirmwareAppApiVersion <= 7;
        }
    }
}
