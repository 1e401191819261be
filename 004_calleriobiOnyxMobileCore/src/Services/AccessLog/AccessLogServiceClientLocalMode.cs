using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessLog
{
    /// <summary>
    /// Local mode keeps no access logs on a server and has no system key in the cloud: there are
    /// no raw logs to fetch and no notifications to decrypt. Entries handed in that are not
    /// encrypted are read as they are; encrypted ones cannot be read offline.
    /// </summary>
    public class AccessLogServiceClientLocalMode : IAccessLogServiceClient
    {
        private readonly ILogger<AccessLogServiceClientLocalMode> logger;

        public AccessLogServiceClientLocalMode(ILogger<AccessLogServiceClientLocalMode> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<LogOverviewDTO> ParseAccessLogForDeviceAsync(string deviceId, LogOverviewDTO logsRaw)
        {
            return Task.FromResult(Select(logsRaw, dto => dto.DeviceId == deviceId));
        }

        public Task<LogOverviewDTO> ParseLogForUserAsync(Guid userId, LogOverviewDTO logsRaw)
        {
            return Task.FromResult(Select(logsRaw, dto => dto.UserInfo?.Id == userId));
        }

        public Task<LogOverviewDTO> ParseLogForAccessPointAsync(int accessPointId, LogOverviewDTO logsRaw)
        {
            return Task.FromResult(Select(logsRaw, dto => dto.AccessPointId == accessPointId));
        }

        /// <summary>
        /// Matches on device, event time (compared in UTC), Alexa routine flag and smart home flag,
        /// as in Bionyx mode.
        /// </summary>
        public Task<LogOverviewDTO> ParseLogForLogDetailsAsync(string deviceId, DateTime timeStamp, LogOverviewDTO logsRaw, bool IsAlexaRoutineNotification, bool IsSmartHomeConnectionCall)
        {
            return Task.FromResult(Select(logsRaw, dto => dto.DeviceId == deviceId
                                                          && dto.EventTime == timeStamp.ToUniversalTime()
                                                          && dto.IsAlexaRoutineNotification == IsAlexaRoutineNotification
                                                          && dto.IsSmartHomeConnectionCall == IsSmartHomeConnectionCall));
        }

        /// <summary>
        /// No push notifications point at access logs in local mode, so none is built (null, as
        /// in Bionyx mode when the log document is not found).
        /// </summary>
        public Task<NotificationOverviewDTO> BuildEncryptedNotificationAsync(NotificationOverviewDTO rawNotification)
        {
            logger.LogWarning($"{nameof(AccessLogServiceClientLocalMode)}.{nameof(BuildEncryptedNotificationAsync)}: local mode has no access log documents.");
            return Task.FromResult<NotificationOverviewDTO>(null);
        }

        public void InvalidateEncryptedAccessLogCache()
        {
            // local, no cache
        }

        public Task<IEnumerable<LogOverviewDTO>> GetRawLogDtosForSystemAsync(DateTime? olderThan)
        {
            return Task.FromResult(Enumerable.Empty<LogOverviewDTO>());
        }

        public Task<IEnumerable<LogOverviewDTO>> GetRawLogDtosForDeviceAsync(string deviceId, DateTime? olderThan)
        {
            return Task.FromResult(Enumerable.Empty<LogOverviewDTO>());
        }

        private LogOverviewDTO Select(LogOverviewDTO logsRaw, Func<LogOverviewDTO, bool> selectFunction)
        {
            if (logsRaw == null)
            {
                return null;
            }

            if (logsRaw.IsEncrypted)
            {
                logger.LogWarning($"{nameof(AccessLogServiceClientLocalMode)}: an encrypted access log entry cannot be read in local mode.");
                return null;
            }

            return selectFunction(logsRaw) ? logsRaw : null;
        }
    }
}
