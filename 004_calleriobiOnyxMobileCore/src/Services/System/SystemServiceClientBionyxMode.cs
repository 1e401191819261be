/*
 * Calls system-level server routes of the form "System/{systemId}/..." through IDataAccess:
 * third-party and notification-API switches, onboarding, device and function checks, minimum
 * firmware, system-key reset and hashes, and encrypted access logs. Some methods take the system
 * id as an argument; others read the current one from IAppStateService. Limits and the newest log
 * page are read through CachingService with the request URL as the cache key, and the invalidation
 * methods rebuild that same URL to remove the entry, so the private URL helpers must stay the
 * single source for both sides.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;

namespace callerio.biOnyx.Mobile.Core.Services.System
{
    public class SystemServiceClientBionyxMode : ISystemServiceClient
    {
        private const string RestController = "System";
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        /// <summary>
        /// Holds cached limits and log overviews, keyed by the URL each one was fetched from.
        /// </summary>
        private readonly CachingService cachingService;

        public SystemServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService, CachingService cachingService)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
        }

        public async Task<bool> IsThirdPartyIntegrationEnabledAsync(Guid systemId) =>
            await this.dataAccess.GetAsync<bool>($"{RestController}/{systemId}/thirdPartyEnabled").ConfigureAwait(true);

        public async Task<ThirdPartyKeyDto> GetThirdPartyKeyAsync(Guid systemId) =>
            await this.dataAccess.GetAsync<ThirdPartyKeyDto>($"{RestController}/{systemId}/thirdParty").ConfigureAwait(true);

        public async Task EnabledThirdPartyIntegrationAsync(Guid systemId, ThirdPartyKeyDto dto) =>
            await this.dataAccess.PostAsync(endpoint: $"{RestController}/{systemId}/thirdParty", dto).ConfigureAwait(true);

        public async Task DisableThirdPartyIntegrationAsync(Guid systemId) =>
            await this.dataAccess.DeleteAsync($"{RestController}/{systemId}/thirdParty").ConfigureAwait(true);

        public async Task<IReadOnlyList<ThirdPartyClientDTO>> GetThirdPartyClientsAsync(Guid systemId) =>
            await this.dataAccess.GetAsync<IReadOnlyList<ThirdPartyClientDTO>>($"{RestController}/{systemId}/thirdParty/client").ConfigureAwait(true);

        public async Task<bool> IsOnboardedAsync(Guid systemId) =>
            await this.dataAccess.GetAsync<bool>($"{RestController}/{systemId}/onboarded").ConfigureAwait(true);

        /// <summary>
        /// Targets the current system from app state; a null version is passed through as the
        /// request data unchanged, and how it is encoded is left to IDataAccess.
        /// </summary>
        public async Task SetMinimumFirmwareVersionAsync(int? version = null)
        {
            var url = GetMinimumFirmwareVersionUrl();
            await this.dataAccess.PostAsync(endpoint: url, data: version).ConfigureAwait(true);
        }

        public async Task DeleteAccessLogsForSystemAsync(Guid systemId)
        {
            await this.dataAccess.DeleteAsync($"{RestController}/{systemId}/logs").ConfigureAwait(true);
            // Runs only after the delete completes, so a failed delete leaves the cache intact.
            // The key removed comes from app state, not from systemId, so it matches the cached
            // list only when systemId is the current system.
            InvalidateEncryptedLogsCache();
        }

        public async Task<bool> HasDevicesAsync(Guid systemId, int? accessPointId = null, DeviceTypeEnum? deviceType = null)
        {
            string url = $"{RestController}/{systemId}/hasDevices";

            // Keys are the parameter names "accessPointId" and "deviceType"; an omitted argument
            // yields a null value, accessPointId 5 yields "5", and an enum value yields its member
            // name.
            var queryUrlParams = new Dictionary<string, string>
                {
                    { nameof(accessPointId), accessPointId?.ToString() },
                    { nameof(deviceType), deviceType?.ToString() },
                };

            return await dataAccess.GetAsync<bool>(url, queryUrlParams).ConfigureAwait(true);
        }

        public async Task<bool> HasFunctionsAsync(Guid systemId) =>
            await this.dataAccess.GetAsync<bool>($"{RestController}/{systemId}/hasFunctions").ConfigureAwait(true);

        public async Task<SystemLimitsDto> GetLimitsForCurrentSystemAsync()
        {
            string url = GetSystemLimitsUrl();
            // The cache key includes the current system id, so switching systems leads to a
            // separate entry instead of returning another system's limits.
            return await this.cachingService.GetAndUpdateAsync(url, () => dataAccess.GetAsync<SystemLimitsDto>(url)).ConfigureAwait(true);
        }

        public async Task<IEnumerable<LogOverviewDTO>> GetLogsForCurrentSystemAsync()
        {
            string url = GetEncryptedLogsUrl();
            return await this.cachingService.GetAndUpdateAsync(url, () => dataAccess.GetAsync<IEnumerable<LogOverviewDTO>>(url)).ConfigureAwait(true);
        }
        public async Task<IEnumerable<LogOverviewDTO>> GetLogsForCurrentSystemAsync(DateTime olderThan)
        {
            // ToFileTimeUtc turns the date into 100-nanosecond ticks since 1601-01-01 UTC, so
            // 1601-01-01 00:00:01 UTC becomes 10000000 and dates before 1601 throw. These older
            // pages bypass the cache.
            string url = $"{GetEncryptedLogsUrl()}/{olderThan.ToFileTimeUtc()}";
            return await this.dataAccess.GetAsync<IEnumerable<LogOverviewDTO>>(url).ConfigureAwait(true);
        }

        private string GetMinimumFirmwareVersionUrl() => $"{RestController}/{this.appStateService.GetCurrentSystemId()}/minFirmware";

        private string GetEncryptedLogsUrl() => $"{RestController}/{this.appStateService.GetCurrentSystemId()}/logs";

        private string GetSystemLimitsUrl() => $"{RestController}/{this.appStateService.GetCurrentSystemId()}/limits";

        public void InvalidateSystemLimitsCache()
        {
            // Skips removal when no current system is set; with a null id the interpolated key
            // would read "System//limits".
            if (this.appStateService.GetCurrentSystemId() != null)
            {
                this.cachingService.Remove(this.GetSystemLimitsUrl());
            }
        }

        public void InvalidateEncryptedLogsCache() => this.cachingService.Remove(this.GetEncryptedLogsUrl());

        /// <summary>
        /// Posts to the same URL GetEncryptedLogsUrl builds but does not remove the cached log
        /// list, so a cached read can still lack this new entry until InvalidateEncryptedLogsCache
        /// is called.
        /// </summary>
        public async Task CreateEncryptedLogAsync(CreateEnryptedLogDTO log) =>
            await this.dataAccess.PostAsync(endpoint: $"{RestController}/{this.appStateService.GetCurrentSystemId()}/logs", data: log).ConfigureAwait(true);

        public async Task OnSystemKeyResetAsync(Guid systemId) =>
            await this.dataAccess.PostAsync($"{RestController}/{systemId}/systemkey/reset").ConfigureAwait(true);

        /// <summary>
        /// The value PostWithResultAsync returns is discarded; only completion or an exception
        /// reaches the caller.
        /// </summary>
        public async Task AddOrUpdateSystemKeysHashesAsync(Guid systemId, SystemKeyHashesDto hashes) =>
            await this.dataAccess.PostWithResultAsync($"{RestController}/{systemId}/systemkeyhashes/addorupdate", hashes).ConfigureAwait(true);

        public async Task<NotificationApiStatusDto> GetNotificationApiStatusAsync(Guid systemId) =>
            await this.dataAccess.GetAsync<NotificationApiStatusDto>($"{RestController}/{systemId}/notificationApiEnabled").ConfigureAwait(true);

        public async Task EnableNotificationApiAsync(Guid systemId, EnableNotificationApiDto dto) =>
            await this.dataAccess.PostAsync(endpoint: $"{RestController}/{systemId}/notificationApi", dto).ConfigureAwait(true);

        public async Task DisableNotificationApiAsync(Guid systemId) =>
            await this.dataAccess.DeleteAsync($"{RestController}/{systemId}/notificationApi").ConfigureAwait(true);
    }
}
