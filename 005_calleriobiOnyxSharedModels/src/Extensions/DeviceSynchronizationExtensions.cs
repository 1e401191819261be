/*
 * Reduces synchronization DTOs to one UI synchronization state. A system's state is the
 * highest-valued state among its devices, and each device's state comes from its finger-template
 * sync and its rule sync. It also maps AP replication states onto SynchronizationStateEnum.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Shared.Models.Extensions
{
    public static class DeviceSynchronizationExtensions
    {
        public static UiSynchronizationState ToUiSynchronizationState(this SystemSynchronizationStateDTO systemSynchronizationState)
        {
            UiSynchronizationState returnState = UiSynchronizationState.None;

            if (systemSynchronizationState == null)
            {
                return returnState;
            }

            // The comparison uses the enum's underlying values, so the result is the device state
            // with the largest value. With no devices, the result stays None.
            foreach (var deviceSynchronizationState in systemSynchronizationState.DeviceSynchronizationStates)
            {
                UiSynchronizationState tempState = deviceSynchronizationState.ToUiSynchronizationState();
                if (tempState > returnState) returnState = tempState;
            }

            return returnState;

        }
        public static UiSynchronizationState ToUiSynchronizationState(this DeviceSynchronizationStateDTO deviceSynchronizationState)
        {
            if (deviceSynchronizationState == null)
            {
                return UiSynchronizationState.None;
            }

            // A finger-template sync counts as pending when it is not synchronized, in progress or
            // failed; any other state is not pending.
            bool apSyncPending = deviceSynchronizationState.FingerTemplateSynchronization.SynchronizationState == SynchronizationStateEnum.NotSynchronized ||
                                deviceSynchronizationState.FingerTemplateSynchronization.SynchronizationState == SynchronizationStateEnum.SynchronizationInProgress ||
                                deviceSynchronizationState.FingerTemplateSynchronization.SynchronizationState == SynchronizationStateEnum.SynchronizationFailed;

            bool rulesSyncPending = deviceSynchronizationState.DeviceRuleSynchronization.SynchronizationState == SynchronizationStateEnum.NotSynchronized ||
                                    deviceSynchronizationState.DeviceRuleSynchronization.SynchronizationState == SynchronizationStateEnum.SynchronizationInProgress ||
                                    deviceSynchronizationState.DeviceRuleSynchronization.SynchronizationState == SynchronizationStateEnum.SynchronizationFailed;

            // Template sync outranks rule sync: any pending template state, even a failure, is
            // reported as in progress.
            if (apSyncPending)
            {
                return UiSynchronizationState.SynchronizationInProgress;
            }

            if (rulesSyncPending)
            {
                // Only an in-progress rule sync reports in progress; not-synchronized and failed
                // rule syncs both report NotSynchronized.
                if (deviceSynchronizationState.DeviceRuleSynchronization.SynchronizationState == SynchronizationStateEnum.SynchronizationInProgress)
                {
                    return UiSynchronizationState.SynchronizationInProgress;
                }

                return UiSynchronizationState.NotSynchronized;
            }

            // Nothing is pending, so the indicator is hidden.
            return UiSynchronizationState.NotVisible;
        }

        public static SynchronizationStateEnum ToSynchronizationStateEnum(this ApReplicationState apReplicationState)
        {
            switch (apReplicationState)
            {
                case ApReplicationState.Synchronized:
                    return SynchronizationStateEnum.Synchronized;
                case ApReplicationState.OutOfSync:
                    return SynchronizationStateEnum.NotSynchronized;
                // Unrecoverable errors map to None, the same value the default branch gives any
                // other state.
                case ApReplicationState.OutOfSyncAndSomeUnrecoverableErrors:
                    return SynchronizationStateEnum.None;
                default:
                    return SynchronizationStateEnum.None;
            }
        }
    }
}
