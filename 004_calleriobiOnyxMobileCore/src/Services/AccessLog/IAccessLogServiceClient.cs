using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessLog
{
    /// <summary>
    /// Builds encrypted TempData for log entries and notifications, and fetches raw logs from the
    /// server.
    /// </summary>
    public interface IAccessLogServiceClient
    {
        /// <summary>
        /// Create encrypted TempData in access logs
        /// </summary>
        public Task<LogOverviewDTO> ParseAccessLogForDeviceAsync(string deviceId, LogOverviewDTO logsRaw);

        /// <summary>
        /// Create encrypted TempData in user logs
        /// </summary>
        public Task<LogOverviewDTO> ParseLogForUserAsync(Guid userId, LogOverviewDTO logsRaw);

        /// <summary>
        /// Create encrypted TempData in ap logs
        /// </summary>
        public Task<LogOverviewDTO> ParseLogForAccessPointAsync(int accessPointId, LogOverviewDTO logsRaw);

        /// <summary>
        /// Create encrypted TempData in log details
        /// </summary>
        public Task<LogOverviewDTO> ParseLogForLogDetailsAsync(string deviceId, DateTime timeStamp, LogOverviewDTO logsRaw, bool IsAlexaRoutineNotification, bool IsSmartHomeConnectionCall);

        /// <summary>
        /// Create encrypted Notification
        /// </summary>
        Task<NotificationOverviewDTO> BuildEncryptedNotificationAsync(NotificationOverviewDTO rawNotification);

        /// <summary>
        /// Invalidate the access log cache
        /// </summary>
        void InvalidateEncryptedAccessLogCache();

        /// <summary>
        /// Used to request logs from the server (API)
        /// </summary>
        Task<IEnumerable<LogOverviewDTO>> GetRawLogDtosForSystemAsync(DateTime? olderThan);

        /// <summary>
        /// Used to request device logs from the server (API)
        /// </summary>
        Task<IEnumerable<LogOverviewDTO>> GetRawLogDtosForDeviceAsync(string deviceId, DateTime? olderThan);
    }
}
