/*
 * Searches over BLE for the device whose WiFi settings are to be changed, and then continues
 * through the onboarding wizard. On arrival it reads the "MoveNearXLine" flag and the list of
 * connected devices, and it scans with the Wifi service type. The scan input maps DeviceId to
 * those connected devices, and found devices are narrowed to the one whose serial number equals
 * DeviceId. After the search, the wizard builds the next step, the filters are added to it, and a
 * backend integrity check chooses between that step and a warning page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Device.Search
{
    /// <summary>
    /// Search device page view model.
    /// </summary>
    /// <seealso cref="SearchDevicePageBaseViewModel" />
    public sealed class SearchDevicePageWifiChangeViewModel : SearchDevicePageBaseViewModel
    {
        // Interface for onboarding wizard.
        private readonly IOnboardingWizard onboardingWizard;
        // Interface to determine if device meets integrity policy
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        // The logger.
        private readonly ILogger<SearchDevicePageWifiChangeViewModel> logger;

        /// <summary>
        /// Gets or sets a value indicating whether [move near x line].
        /// </summary>
        /// <value>
        /// <c>true</c> if [move near x line]; otherwise, <c>false</c>.
        /// </value>
        private bool MoveToXLine { get; set; }

        /// <summary>
        /// The devices to connect
        /// </summary>
        private IEnumerable<string> ConnectedDevices { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchDevicePageWifiChangeViewModel"/> class.
        /// </summary>
        /// <param name="baseServices">The base services.</param>
        /// <param name="deviceScanService">The device scan service.</param>
        /// <param name="onboardingWizard">The onboarding wizard.</param>
        /// <param name="integrityEvaluationService">The integrity evaluation service.</param>
        /// <param name="preferenceStorageService">The preference storage services.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// onboardingWizard
        /// or
        /// integrityEvaluationService
        /// or
        /// logger
        /// </exception>
        public SearchDevicePageWifiChangeViewModel(
            IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IOnboardingWizard onboardingWizard,
            IIntegrityEvaluationService integrityEvaluationService,
            IPreferenceStorageService preferenceStorageService,
            ILogger<SearchDevicePageWifiChangeViewModel> logger) : base(baseServices, deviceScanService, preferenceStorageService, logger)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Flags this view model as an active search page for the base class as soon as it is
            // constructed.
            this.IsDeviceSearchPageActive = true;

            // commands
            this.ExitCommand = this.CreateCommand(this.OnExitAsync);
        }

        /// <inheritdoc />
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Missing parameters are not errors: MoveToXLine then stays false and ConnectedDevices
            // stays null.
            _ = parameters.TryGetValue<bool>("MoveNearXLine", out var moveToXLine);
            _ = parameters.TryGetValue<IEnumerable<string>>(nameof(this.ConnectedDevices), out var connectedDevices);

            this.MoveToXLine = moveToXLine;
            // Both values are stored before the base navigation handling runs. ConnectedDevices is
            // later used as the scan input in ScanLogicAsync.
            this.ConnectedDevices = connectedDevices;
            base.OnNavigatedTo(parameters);
        }

        /// <inheritdoc />
        protected override void SetServiceType()
        {
            // This flow always scans for the Wifi BLE service type.
            this.ServiceType = BleServiceType.Wifi;
            this.logger.LogInformation(string.Format("Selected BLE Service Type for scan: {0}", this.ServiceType));
        }

        /// <inheritdoc />
        protected override void ChangeViewElements()
        {
            // set placholders
            this.Title = Core.Localization.Translations.ConnectDeviceViaBle;
            // Title and SubTitle are notified explicitly after they are set, so bound views
            // refresh both texts.
            this.SubTitle = Core.Localization.Translations.ConnectDeviceViaBleMessage;
            this.RaisePropertyChanged(nameof(this.Title));
            this.RaisePropertyChanged(nameof(this.SubTitle));
        }

        /// <inheritdoc />
        protected override async Task NavigateAsync(IEnumerable<IDeviceConnection> devices)
        {
            // The wizard's third argument, the ignore-chargeable-plus setting, is fixed to false
            // here. The onboarding search reads it from the device client instead.
            var stepResult = this.onboardingWizard.Device.FinishSearchDevices(devices, this.MoveToXLine, false);

            // The controller filter is forwarded only when it is set.
            if (this.FilterForController)
            {
                stepResult.Parameters.Add(nameof(this.FilterForController), this.FilterForController);
            }

            if (this.FilterForDevices != null)
            {
                // The device-type filter is sent under the key "FilterForDeviceType", which
                // differs from the property name.
                stepResult.Parameters.Add("FilterForDeviceType", this.FilterForDevices);
            }

            if (this.FilterForDeviceIds != null)
            {
                // Only the first filtered id is forwarded as "DeviceId"; an empty list gives null.
                stepResult.Parameters.Add("DeviceId", this.FilterForDeviceIds.FirstOrDefault());
            }

            // --- INTEGRITY CHECK ---
            var integrityOk = await this.integrityEvaluationService.GetIntegrityFromBackendAsync().ConfigureAwait(true);

            // When integrity fails, the warning page is shown instead of the device step.
            if (!integrityOk)
            {
                this.logger.LogError("device does not meet integrity policy.");

                // The intended URL and parameters are kept on the integrity service, so the step
                // that would have followed is still available after the warning page.
                this.integrityEvaluationService.NextPageUrl = stepResult.NavigationUrl;
                this.integrityEvaluationService.NextPageNavigationParameters = stepResult.Parameters;
                await this.NavigationService.NavigateAsync(this.integrityEvaluationService.GetIntegrityWarningPagePath()).ConfigureAwait(true);
            }
            else
            {
                // Integrity passed, so the app navigates straight to the wizard's step result.
                await this.NavigationService.NavigateAsync(stepResult).ConfigureAwait(true);
            }
        }

        protected override string ReturnToThisPageAfterError()
        {
            // Route name the base class uses to come back to this search page after an error.
            return "SearchDeviceForWifiChangePage";
        }

        protected override IEnumerable<IDeviceConnection> ReplacementMode(IEnumerable<IDeviceConnection> devices)
        {
            // A non-empty DeviceId narrows the found devices to those whose serial number equals
            // it exactly. A null or empty DeviceId leaves the list unchanged.
            if (this.DeviceId is not null && this.DeviceId.Any())
            {
                return devices.Where(d => d.SerialNumber == this.DeviceId).ToList();
            }

            return devices;
        }

        protected override async Task<IEnumerable<IDeviceConnection>> ScanLogicAsync()
        {
            // The scan input is a single-entry dictionary that maps DeviceId to the connected
            // devices read on arrival. DeviceId must be non-null here, because a Dictionary key
            // cannot be null.
            var devices = new Dictionary<string, IEnumerable<string>>
            {
                { this.DeviceId, this.ConnectedDevices }
            };

            IEnumerable<IDeviceConnection> scanDevices;
            // A general scan is used unless exactly one filter id exists. In that case the
            // targeted scan looks for DeviceId, not for the filter id itself.
            if (this.FilterForDeviceIds is null || this.FilterForDeviceIds.Count != 1)
            {
                scanDevices = await this.DeviceScanService.ScanDevicesAsync(
                    devices,
                    this.ServiceType,
                    ScanPreference.ConnectedFirst,
                    this.DeviceScanCTS.Token)
                    .ConfigureAwait(true);
            }
            else
            {
                scanDevices = await this.DeviceScanService.ScanForOneDeviceAsync(
                    this.DeviceId,
                    devices,
                    this.ServiceType,
                    ScanPreference.ConnectedFirst,
                    this.DeviceScanCTS.Token)
                    .ConfigureAwait(true);
            }

            return scanDevices;
        }

        protected override async Task RedirectAsync()
        {
            // Leaving the search asks the wizard how to exit onboarding and then navigates to the
            // result it returns.
            var result = await this.onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            await this.NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
    }
}
