/*
 * Declares the handling of support requests that arrive as notifications. A request is picked from
 * a notification list and starts a wizard that returns where to navigate. Each later answer gets
 * that same NotificationOverviewDTO back. Most answers return a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Support;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.Support;

namespace callerio.biOnyx.Mobile.FormsServices.Support
{
    /// <summary>
    /// The support requests the user answers: collecting biometric data and app logs, and
    /// setting the sensor orientation.
    /// </summary>
    public interface ISupportActionService
    {
        Task<WizardNavigationResult> StartSupportWizardAsync(NotificationOverviewDTO supportNotification);

        /// <summary>
        /// Returns a notification from the list rather than a yes-or-no answer, despite the name.
        /// </summary>
        NotificationOverviewDTO HasSupportNotification(IEnumerable<NotificationOverviewDTO> notifications);

        bool IsSupportActionNedded();

        string GetNotificationInfoText(SupportDataType dataType);

        /// <summary>
        /// Is the only answer here whose result is a SupportProcessingResultEnum instead of a bool.
        /// </summary>
        Task<SupportProcessingResultEnum> ProcessLogsAsync(NotificationOverviewDTO notificationViewModel);

        Task<bool> DeclineSupportActionAsync(NotificationOverviewDTO notification);

        Task<bool> AllowCollectBiometricDataAsync(NotificationOverviewDTO notification, bool allow);

        Task<bool> AllowCollectAppLogsAsync(NotificationOverviewDTO notification, bool allow);

        Task<bool> AllowStoreCollectedAppLogsAsync(NotificationOverviewDTO notification, bool allow);

        Task<bool> SetSensorRotationAndFlipAsync(NotificationOverviewDTO notification);

        Task<bool> DeclineCollectBiometricDataAsync(NotificationOverviewDTO notification);
    }
}
