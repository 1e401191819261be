/*
 * Declares system-level calls, most keyed by a system Guid: onboarding and content checks, limits
 * and logs, access log deletion, third-party integration and its key, system key hashes, and the
 * notification API switch. Reads of limits and encrypted logs are paired with synchronous
 * invalidation methods, so code that writes can drop stale results before the next read.
 */
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.System
{
    public interface ISystemServiceClient
    {
        Task<bool> IsOnboardedAsync(Guid systemId);

        /// <summary>
        /// version defaults to null when no value is passed.
        /// </summary>
        Task SetMinimumFirmwareVersionAsync(int? version=null);
        /// <summary>
        /// accessPointId and deviceType are optional filters; when both are left null, only the
        /// system id is passed.
        /// </summary>
        Task<bool> HasDevicesAsync(Guid systemId, int? accessPointId = null, DeviceTypeEnum? deviceType = null);
        Task<bool> HasFunctionsAsync(Guid systemId);
        Task<SystemLimitsDto> GetLimitsForCurrentSystemAsync();
        /// <summary>
        /// This overload takes a DateTime bound for the requested logs; the overload below takes
        /// none.
        /// </summary>
        Task<IEnumerable<LogOverviewDTO>> GetLogsForCurrentSystemAsync(DateTime olderThan);
        Task<IEnumerable<LogOverviewDTO>> GetLogsForCurrentSystemAsync();
        void InvalidateEncryptedLogsCache();
        Task CreateEncryptedLogAsync(CreateEnryptedLogDTO log);

        void InvalidateSystemLimitsCache();

        Task DeleteAccessLogsForSystemAsync(Guid systemId);
        Task<bool> IsThirdPartyIntegrationEnabledAsync(Guid systemId);
        Task<ThirdPartyKeyDto> GetThirdPartyKeyAsync(Guid systemId);
        /// <summary>
        /// Enabling takes a ThirdPartyKeyDto, the same type that GetThirdPartyKeyAsync returns.
        /// </summary>
        Task EnabledThirdPartyIntegrationAsync(Guid systemId, ThirdPartyKeyDto dto);
        Task DisableThirdPartyIntegrationAsync(Guid systemId);
        Task<IReadOnlyList<ThirdPartyClientDTO>> GetThirdPartyClientsAsync(Guid systemId);
        Task OnSystemKeyResetAsync(Guid systemId);
        Task AddOrUpdateSystemKeysHashesAsync(Guid systemId, SystemKeyHashesDto hashes);
        Task<NotificationApiStatusDto> GetNotificationApiStatusAsync(Guid systemId);
        Task EnableNotificationApiAsync(Guid systemId, EnableNotificationApiDto dto);
        Task DisableNotificationApiAsync(Guid systemId);
    }
}
