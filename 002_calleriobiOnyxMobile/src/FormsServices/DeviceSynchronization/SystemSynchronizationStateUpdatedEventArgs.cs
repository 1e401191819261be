using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization
{
    /// <summary>
    /// Data of the system synchronization state update.
    /// </summary>
    public class SystemSynchronizationStateUpdatedEventArgs
    {
        /// <summary>
        /// Gets or sets the synchronization state of the system.
        /// </summary>
        public SystemSynchronizationStateDTO SystemSynchronizationState { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSynchronizationStateUpdatedEventArgs" /> class.
        /// </summary>
        /// <param name="systemSynchronizationState">Synchronization state of the system.</param>
        public SystemSynchronizationStateUpdatedEventArgs(SystemSynchronizationStateDTO systemSynchronizationState)
        {
            // The state is stored as given; a null value is not checked for.
            this.SystemSynchronizationState = systemSynchronizationState;
        }
    }
}
