/*
 * Fetches the system-wide synchronization state from the device service, hands each fetched state
 * to event subscribers, and synchronizes one device by first pushing its rules document and then
 * re-reading the state. SynchronizeAsync goes through GetSystemSynchronizationStateAsync, so every
 * synchronization also raises the event. The device client is taken from its provider on each
 * access rather than kept.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Constants;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization
{
    /// <summary>
    /// Service managing Device's synchronization state.
    /// </summary>
    public class DeviceSynchronizationService : IDeviceSynchronizationService
    {
        #region Constructor and Data members

        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSynchronizationService"/> class.
        /// </summary>
        /// <param name="deviceClientProvider">Service client provider used to obtain Device service client.</param>
        /// <param name="deviceRulesClient">Device rules access service.</param>
        public DeviceSynchronizationService(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IDeviceRulesServiceClient deviceRulesClient)
        {
            // Both dependencies are required, so a null argument fails construction at once rather
            // than on first use.
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.deviceRulesServiceClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));
        }

        /// <summary>
        /// Read on each use, so whichever client the provider currently exposes is the one called.
        /// </summary>
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        #endregion

        #region IDeviceSynchonizationService implementation

        /// <inheritdoc cref="IDeviceSynchronizationService.OnSystemSynchronizationStateUpdated"/>
        public event EventHandler<SystemSynchronizationStateUpdatedEventArgs>? OnSystemSynchronizationStateUpdated;

        /// <inheritdoc cref="IDeviceSynchronizationService.GetSystemSynchronizationStateAsync"/>
        public async Task<SystemSynchronizationStateDTO> GetSystemSynchronizationStateAsync()
        {
            var deviceSynchronizationState = await this.DeviceClient.GetSystemSynchronizationStateAsync().ConfigureAwait(true);

            // Subscribers run synchronously with the same object that is returned, before the
            // caller gets it; if the fetch throws, no event is raised.
            this.OnSystemSynchronizationStateUpdated?.Invoke(this, new SystemSynchronizationStateUpdatedEventArgs(deviceSynchronizationState));

            return deviceSynchronizationState;
        }

        /// <inheritdoc cref="IDeviceSynchronizationService.SynchronizeAsync"/>
        public async Task<DeviceSynchronizationStateDTO?> SynchronizeAsync(string deviceId)
        {
            // The rules document is updated before the state is read so the returned state
            // includes this update; if this call throws, no state is fetched and no event fires.
            await this.deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentByDeviceIdAsync(deviceId).ConfigureAwait(true);

            var synchronizationStates = await this.GetSystemSynchronizationStateAsync().ConfigureAwait(true);
            // Null when the device id is not in the state list; ids are matched by exact,
            // case-sensitive string equality.
            return synchronizationStates.DeviceSynchronizationStates.FirstOrDefault(d => d.DeviceId == deviceId);
        }

        #endregion
    }
}
