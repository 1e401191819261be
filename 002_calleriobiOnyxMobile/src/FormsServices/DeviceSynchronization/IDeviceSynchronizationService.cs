/*
 * Device synchronization contract: one call synchronizes a single device by identifier and returns
 * that device's synchronization state. Another reads the state of the whole system. An event
 * pushes system state updates to subscribers, so they need not poll
 * GetSystemSynchronizationStateAsync.
 */
using System;
using System.Threading.Tasks;

using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Exceptions;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.FormsServices.DeviceReplacement;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Events;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization
{
    public interface IDeviceSynchronizationService
    {
        event EventHandler<SystemSynchronizationStateUpdatedEventArgs> OnSystemSynchronizationStateUpdated;

        Task<DeviceSynchronizationStateDTO> SynchronizeAsync(string deviceId);

        Task<SystemSynchronizationStateDTO> GetSystemSynchronizationStateAsync();
    }
}
