/*
 * Gives ISystemServiceClient a local-mode implementation that makes no network calls. Only three
 * kinds of members do work: limits come from a fixed object built on each call, HasDevicesAsync
 * answers from the state an IStateSynchronizer loads from its cache, and both cache-invalidation
 * methods do nothing. Every other member throws NotImplementedException as soon as it is called,
 * since none of them is async.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;

namespace callerio.biOnyx.Mobile.Core.Services.System
{
    public class SystemServiceClientLocalMode : ISystemServiceClient
    {
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;

        public SystemServiceClientLocalMode(IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider)
        {
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
        }

        /// <summary>
        /// Asks the provider for its ServiceClient on every read; the constructor stores only the
        /// provider, not the synchronizer itself.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        public Task AddOrUpdateSystemKeysHashesAsync(Guid systemId, SystemKeyHashesDto hashes) => throw new NotImplementedException();
        public Task CreateEncryptedLogAsync(CreateEnryptedLogDTO log) => throw new NotImplementedException();
        public Task DeleteAccessLogsForSystemAsync(Guid systemId) => throw new NotImplementedException();
        public Task DisableThirdPartyIntegrationAsync(Guid systemId) => throw new NotImplementedException();
        public Task EnabledThirdPartyIntegrationAsync(Guid systemId, ThirdPartyKeyDto dto) => throw new NotImplementedException();
        /// <summary>
        /// Each call returns a new SystemLimitsDto, so a caller that changes one cannot affect
        /// later results; properties not set here keep the DTO's default values. The values allow,
        /// for example, up to 20 admins and users combined, one fingerprint device with four
        /// fingerprints per user, and no function webhooks.
        /// </summary>
        public Task<SystemLimitsDto> GetLimitsForCurrentSystemAsync() => Task.FromResult(new SystemLimitsDto()
        {
            MaxAdminAndUsersCount = 20,
            MaxAdminCount = 20,
            MaxFingerprintDeviceCount = 1,
            MaxFpCountPerUser = 4,
            MaxFunctionWebhookCount = 0,
        });
        public Task<IEnumerable<LogOverviewDTO>> GetLogsForCurrentSystemAsync(DateTime olderThan) => throw new NotImplementedException();
        public Task<IEnumerable<LogOverviewDTO>> GetLogsForCurrentSystemAsync() => throw new NotImplementedException();
        public Task<IReadOnlyList<ThirdPartyClientDTO>> GetThirdPartyClientsAsync(Guid systemId) => throw new NotImplementedException();
        public Task<ThirdPartyKeyDto> GetThirdPartyKeyAsync(Guid systemId) => throw new NotImplementedException();

        public async Task<bool> HasDevicesAsync(Guid systemId, int? accessPointId = null, DeviceTypeEnum? deviceType = null)
        {
            // systemId, accessPointId and deviceType are ignored: the answer is true whenever the
            // cached state lists any device at all. The load cannot be cancelled, and
            // ConfigureAwait(false) lets the rest run off the captured context.
            var state = await StateSynchronizer.LoadFromCacheAsync(CancellationToken.None).ConfigureAwait(false);
            return state.Devices.Any();
        }

        public Task<bool> HasFunctionsAsync(Guid systemId) => throw new NotImplementedException();
        public void InvalidateEncryptedLogsCache() { /* local, no-op */ }
        public void InvalidateSystemLimitsCache() { /* local, no-op */ }
        public Task<bool> IsOnboardedAsync(Guid systemId) => throw new NotImplementedException();
        public Task<bool> IsThirdPartyIntegrationEnabledAsync(Guid systemId) => throw new NotImplementedException();
        public Task OnSystemKeyResetAsync(Guid systemId) => throw new NotImplementedException();
        public Task SetMinimumFirmwareVersionAsync(int? version = null) => throw new NotImplementedException();
        public Task<NotificationApiStatusDto> GetNotificationApiStatusAsync(Guid systemId) => throw new NotImplementedException();
        public Task EnableNotificationApiAsync(Guid systemId, EnableNotificationApiDto dto) => throw new NotImplementedException();
        public Task DisableNotificationApiAsync(Guid systemId) => throw new NotImplementedException();
    }
}
