/*
 * Decides when connected devices need a firmware update, asks the user to install it, and starts
 * updates for all devices in parallel. Two triggers lead to the same prompt: an overview with a
 * device reporting HasUpdate, and the lowest parsable firmware version falling below a
 * caller-given minimum. After the user accepts, the overview cache is invalidated and the app
 * navigates to the device overview tab. A separate polling method keeps a flag on this instance so
 * that the end of an update is announced once through the event aggregator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Navigation;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceUpdate
{
    /// <summary>
    /// Service managing Device's update state.
    /// </summary>
    public class DeviceUpdateService : IDeviceUpdateService
    {
        #region Constructor and Data members

        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly INavigationService navigationService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger<DeviceUpdateService> logger;
        /// <summary>
        /// Set while a device is seen updating or with a pending update, and cleared when the
        /// post-update event is published; as instance state, the transition is only noticed across
        /// calls on the same instance.
        /// </summary>
        private bool recentUpdatePerformed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceUpdateService"/>. class.
        /// </summary>
        /// <param name="deviceClientProvider">Device client provider.</param>
        /// <param name="userInteractionService">User interaction service.</param>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="eventAggregator">Event Aggregator.</param>
        /// <param name="logger">Logger.</param>
        public DeviceUpdateService(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IUserInteractionService userInteractionService,
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ILogger<DeviceUpdateService> logger)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        #endregion

        #region Interface implementation

        /// <inheritdoc cref="IDeviceUpdateService.IsDeviceUpdateRequiredAsync" />
        public async Task<bool> IsDeviceUpdateRequiredAsync()
        {
            var devices = await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true);
            // An empty overview yields false, and devices already Updating do not count.
            return devices.Any(d => d.SystemStatus == DeviceSystemStatus.HasUpdate);
        }

        /// <inheritdoc cref="IDeviceUpdateService.HasRecentUpdateJustFinishedAsync" />
        public async Task HasRecentUpdateJustFinishedAsync()
        {
            try
            {
                var devices = await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true);
                // A pending or running update means it is not finished yet, so the flag is set and
                // nothing is published.
                if (devices.Any(d => d.SystemStatus == DeviceSystemStatus.Updating || d.SystemStatus == DeviceSystemStatus.HasUpdate))
                {
                    this.recentUpdatePerformed = true;

                    return;
                }

                // First call with no device pending or updating after one was seen: publish once
                // and reset, so later calls stay quiet until another update appears.
                if (this.recentUpdatePerformed)
                {
                    this.recentUpdatePerformed = false;
                    this.eventAggregator.GetEvent<ApplyPostFwUpdateActionEvent>().Publish();
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the flag keeps its value, so a later successful call can
                // still publish.
                this.logger.LogError(ex, "Error: cannot check recent update state.");
            }
        }

        /// <inheritdoc cref="IDeviceUpdateService.HandleDeviceUpdatingOrRequiredAsync" />
        public async Task<bool> HandleDeviceUpdatingOrRequiredAsync()
        {
            try
            {
                // The prompt and update steps are inside the try as well, so their failures are
                // also logged and reported as false.
                bool updateRequired = await this.IsDeviceUpdateRequiredAsync().ConfigureAwait(true);
                if (updateRequired)
                {
                    return await this.OnDeviceUpdateRequiredAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error: cannot get device's updapte state");
                return false;
            }

            return false;
        }

        /// <inheritdoc cref="IDeviceUpdateService.GetMinimumFirmwareVersionAsync"/>
        public async Task<Version?> GetMinimumFirmwareVersionAsync()
        {
            // Unparsable strings are dropped; for example "1.2.3", "x" and "1.10" leave 1.2.3 and
            // 1.10, and Min picks 1.2.3 because components compare numerically (2 < 10).
            var allKnownVersions = (await this.DeviceClient.GetDeviceFirmwareVersionsAsync().ConfigureAwait(false))
                .Values
                .Select(s => Version.TryParse(s, out var parsedVersion) ? parsedVersion : null)
                .Where(version => version is not null)
                .Cast<Version>();

            // Null when nothing parses; the query is lazy, so Any and Min each enumerate and parse
            // the values.
            return allKnownVersions.Any() ? allKnownVersions.Min() : null;
        }

        /// <inheritdoc cref="IDeviceUpdateService.HandleRequiredFirmwareVersionAsync" />
        public async Task<bool> HandleRequiredFirmwareVersionAsync(int major, int minor = 0, int patch = 0)
        {
            // A device reporting only "1.2" parses with an undefined build, which compares below
            // 1.2.0, so HandleRequiredFirmwareVersionAsync(1, 2) prompts for it.
            var minimumFirmwareVersion = new Version(major, minor, patch);
            Version? minimumInUseFirmwareVersion = await this.GetMinimumFirmwareVersionAsync().ConfigureAwait(true);

            // An unknown in-use version never prompts.
            if (minimumInUseFirmwareVersion is not null && minimumInUseFirmwareVersion < minimumFirmwareVersion)
            {
                return await this.OnDeviceUpdateRequiredAsync().ConfigureAwait(true);
            }

            return false;
        }
        #endregion

        #region Private methods

        private async Task<bool> OnDeviceUpdateRequiredAsync()
        {
            bool updateAccepted = await this.userInteractionService.DisplayDialogAsync(
                Translations.DeviceUpdateRequired, Translations.UpdateToBeAbleToMakeChanges, Translations.InstallUpdates, Translations.Cancel).ConfigureAwait(true);

            if (updateAccepted)
            {
                // Fetched again, and an update is started for every listed device, not only those
                // reporting HasUpdate.
                var availableForUpdates = await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true);

                // execute updates in parallel
                await Task.WhenAll(availableForUpdates.Select(dto => this.UpdateDeviceAsync(dto.Id)).ToArray()).ConfigureAwait(true);

                // Runs after all starts complete, so the next overview read shows the new statuses
                // instead of cached ones.
                this.DeviceClient.InvalidateOverviewCache();
                // The leading slash makes this an absolute Prism navigation, replacing the stack
                // with the dashboard on its device overview tab.
                await this.navigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
            }

            // True means the dialog was shown, whether or not the user accepted.
            return true;
        }

        private async Task<bool> UpdateDeviceAsync(string deviceId)
        {
            try
            {
                // Any exception becomes false, so one failing device cannot fault the Task.WhenAll
                // over all devices.
                var result = await this.DeviceClient.StartFirmwareUpdateOperationAsync(deviceId).ConfigureAwait(false);
                // Counts as started when the response names a release group or lists at least one
                // device the update was initiated for.
                return (result.ReleaseGroup != null || result.UpdateInitiatedFor.Any());
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
