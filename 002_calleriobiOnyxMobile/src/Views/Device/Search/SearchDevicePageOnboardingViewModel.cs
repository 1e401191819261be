/*
 * Drives the device search step of onboarding by filling in the hooks of the base search view
 * model. On arrival it reads the "MoveNearXLine" flag and selects the Onboarding BLE service type
 * for the scan. In replacement mode it keeps only found devices whose article number matches the
 * replaced primary device. It then asks the onboarding wizard for the next step and adds the
 * search filters to that step's parameters. A backend integrity check decides whether the app goes
 * to that step or to an integrity warning page. Exiting ends onboarding through the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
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
    public sealed class SearchDevicePageOnboardingViewModel : SearchDevicePageBaseViewModel
    {
        // Interface for onboarding Wizard.
        private readonly IOnboardingWizard onboardingWizard;
        // Interface to determine if device meets integrity policy
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        // Interface to device client.
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        // Logging services.
        private readonly ILogger<SearchDevicePageOnboardingViewModel> logger;

        // Interface for device client.
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;
        /// <summary>
        /// Gets or sets a value indicating whether [move near x line].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [move near x line]; otherwise, <c>false</c>.
        /// </value>
        private bool MoveToXLine { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchDevicePageOnboardingViewModel"/> class.
        /// </summary>
        /// <param name="baseServices">The base services.</param>
        /// <param name="deviceScanService">The device scan service.</param>
        /// <param name="onboardingWizard">The onboarding wizard.</param>
        /// <param name="integrityEvaluationService">The integrity evaluation service.</param>
        /// <param name="preferenceStorageService">The preference storage services.</param>
        /// <param name="deviceClientProvider">The device client provider.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// onboardingWizard
        /// or
        /// integrityEvaluationService
        /// or
        /// deviceClientProvider
        /// or
        /// logger
        /// </exception>
        public SearchDevicePageOnboardingViewModel(
            IBaseServices baseServices,
            IDeviceScanService deviceScanService,
            IOnboardingWizard onboardingWizard,
            IIntegrityEvaluationService integrityEvaluationService,
            IPreferenceStorageService preferenceStorageService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            ILogger<SearchDevicePageOnboardingViewModel> logger) : base(baseServices, deviceScanService, preferenceStorageService, logger)
        {
            // depencdy services
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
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
            // The discarded result means a missing parameter is not an error: moveToXLine then
            // stays at its default of false.
            _ = parameters.TryGetValue<bool>("MoveNearXLine", out var moveToXLine);

            // The flag is stored before the base navigation handling runs; NavigateAsync later
            // passes it to the wizard when the search finishes.
            this.MoveToXLine = moveToXLine;
            base.OnNavigatedTo(parameters);
        }

        /// <inheritdoc />
        protected override void SetServiceType()
        {
            // The onboarding flow always scans for the Onboarding BLE service type, whatever the
            // navigation parameters say.
            this.ServiceType = BleServiceType.Onboarding;
            this.logger.LogInformation(string.Format("Selected BLE Service Type for scan: {0}", this.ServiceType));
        }

        /// <inheritdoc />
        protected override void ChangeViewElements()
        {
            // set placholders
            this.Title = Core.Localization.Translations.SearchDeviceTitle;
            // Title and SubTitle are assigned and then notified explicitly, so bound views refresh
            // both texts together.
            this.SubTitle = Core.Localization.Translations.SearchDeviceGuideText;
            this.RaisePropertyChanged(nameof(this.Title));
            this.RaisePropertyChanged(nameof(this.SubTitle));
        }

        /// <inheritdoc />
        protected override async Task NavigateAsync(IEnumerable<IDeviceConnection> devices)
        {
            // The device client supplies the ignore-chargeable-plus setting for the current
            // system, and the wizard takes it into account. ConfigureAwait(true) resumes on the
            // captured context, so the navigation calls below run where the awaits began.
            var ignoreChargeablePlus = await this.DeviceClient.GetIgnoreChargeablePlusMode4CurrentSystemAsync().ConfigureAwait(true);
            // The wizard turns the found devices into a step result that holds a navigation URL
            // and a mutable parameter collection. The filters below are added to that collection.
            var stepResult = this.onboardingWizard.Device.FinishSearchDevices(devices, this.MoveToXLine, ignoreChargeablePlus);

            // The controller filter is forwarded only when it is set; a false value adds no entry.
            if (this.FilterForController)
            {
                stepResult.Parameters.Add(nameof(this.FilterForController), this.FilterForController);
            }

            if (this.FilterForDevices != null)
            {
                // The device-type filter is sent under the key "FilterForDeviceType", which is not
                // the property's own name, so the receiving page must read that key.
                stepResult.Parameters.Add("FilterForDeviceType", this.FilterForDevices);
            }

            if (this.FilterForDeviceIds != null)
            {
                // Only the first filtered id is forwarded as "DeviceId". An empty list gives null
                // through FirstOrDefault.
                stepResult.Parameters.Add("DeviceId", this.FilterForDeviceIds.FirstOrDefault());
            }

            // --- INTEGRITY CHECK ---
            var integrityOk = await this.integrityEvaluationService.GetIntegrityFromBackendAsync().ConfigureAwait(true);

            // When integrity fails, no device step is taken. The warning page is shown instead.
            if (!integrityOk)
            {
                this.logger.LogError("device does not meet integrity policy.");
                // The intended URL and parameters are kept on the integrity service before the
                // warning page opens, so the step that would have followed is still available from
                // there.
                this.integrityEvaluationService.NextPageUrl = stepResult.NavigationUrl;
                this.integrityEvaluationService.NextPageNavigationParameters = stepResult.Parameters;
                await this.NavigationService.NavigateAsync(this.integrityEvaluationService.GetIntegrityWarningPagePath()).ConfigureAwait(true);
            }
            else
            {
                // Integrity passed, so the app navigates straight to the wizard's step result with
                // its added parameters.
                await this.NavigationService.NavigateAsync(stepResult).ConfigureAwait(true);
            }
        }

        /// <inheritdoc />
        protected override string ReturnToThisPageAfterError()
        {
            // Route name the base class uses to come back to this search page after an error.
            return "SearchDeviceForOnboardingPage";
        }

        /// <inheritdoc />
        protected override IEnumerable<IDeviceConnection> ReplacementMode(IEnumerable<IDeviceConnection> devices)
        {
            if (this.onboardingWizard.StateService.ReplacementMode)
            {
                // In replacement mode the serial number of the replaced primary device is parsed
                // into its parts. A found device is kept only if its own serial parses (non-null)
                // and has the same article number. For example, a device of another article number
                // is dropped even if it is in range. The filtered list is materialised with
                // ToList.
                var snPrimaryDevice = DeviceSerialnumber.Create(this.onboardingWizard.StateService.PrimaryReplacedDevice.SerialNumber);

                // filter for same articlenumber, otherwise the door button could be pressed while bundling a different type of device
                devices = devices.Where(d => DeviceSerialnumber.Create(d.SerialNumber) is not null && snPrimaryDevice.Articlenumber == DeviceSerialnumber.Create(d.SerialNumber).Articlenumber).ToList();
            }

            // Outside replacement mode the devices pass through unchanged.
            return devices;
        }

        /// <inheritdoc />
        protected override async Task RedirectAsync()
        {
            // Leaving the search asks the wizard how to exit onboarding and then navigates to the
            // result it returns.
            var result = await this.onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            await this.NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
    }
}
