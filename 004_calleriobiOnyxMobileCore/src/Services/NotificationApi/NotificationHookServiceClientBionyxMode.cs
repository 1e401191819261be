/*
 * Manages the current system's notification hooks on the server, covering create, update, delete,
 * reads of the encrypted hooks, and decryption of a hook definition with a third-party key. Each
 * URL is built per call from the current system id in the app state. As a result, the same call
 * targets whichever system is current at that moment. Only the full hook list is cached.
 * InvalidateEncryptedNotificationHooksCache clears that entry so the next list read goes back to
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;

namespace callerio.biOnyx.Mobile.Core.Services.NotificationApi
{
    public class NotificationHookServiceClientBionyxMode : INotificationHookServiceClient
    {
        /// <summary>
        /// First path segment of every URL here, for example systems/{systemId}/notificationApi.
        /// </summary>
        private const string RestController = "systems";

        readonly CachingService cachingService;
        readonly IDataAccess dataAccess;
        readonly IAppStateService appStateService;

        public NotificationHookServiceClientBionyxMode(IDataAccess dataAccess, CachingService cachingService, IAppStateService appStateService)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
        }

        public async Task<NotificationHookSummaryDto> CreateNotificationHookAsync(NotificationHookDto notificationHook)
        {
            string url = CreateNotificationHookUrl();
            return await dataAccess.PostWithResultAsync<NotificationHookSummaryDto, NotificationHookDto>(url, notificationHook).ConfigureAwait(false);
        }

        public async Task UpdateNotificationHookAsync(NotificationHookDto notificationHook)
        {
            // The hook must actually be a NotificationHookSummaryDto at runtime; a plain
            // NotificationHookDto makes this cast throw InvalidCastException. Its
            // NotificationHookId goes into the path, for example
            // systems/{systemId}/notificationApi/{id}/update.
            string url = UpdateNotificationHookUrl(((NotificationHookSummaryDto)notificationHook).NotificationHookId);
            await dataAccess.PutAsync(url, notificationHook).ConfigureAwait(false);
        }

        public async Task DeleteNotificationHookAsync(Guid? notificationHookId)
        {
            // A null id interpolates as an empty string, so the DELETE goes to
            // systems/{systemId}/notificationApi/ with a trailing slash.
            string url = DeleteNotificationHookUrl(notificationHookId);
            await dataAccess.DeleteAsync(url).ConfigureAwait(false);
        }

        public async Task<IEnumerable<EncryptedNotificationHookDto>> GetEncryptedNotificationHooksAsync()
        {
            var url = GetEncryptedNotificationHooksUrl();

            // The URL doubles as the cache key, which includes the system id, so each system has
            // its own cached list. The fetch delegate is passed to CachingService, which decides
            // when to call the server.
            return await cachingService.GetAndUpdateAsync(url, () => dataAccess.GetAsync<IEnumerable<EncryptedNotificationHookDto>>(url)).ConfigureAwait(false);
        }

        public async Task<EncryptedNotificationHookDto> GetEncryptedNotificationHookAsync(Guid notificationHookId)
        {
            string url = GetEncryptedNotificationHookUrl(notificationHookId);
            // A single hook is always fetched from the server and never goes through the cache.
            return await dataAccess.GetAsync<EncryptedNotificationHookDto>(url).ConfigureAwait(false);
        }

        public async Task<NotificationHookDefinitionDto> DecryptNotificationHookDefinitionAsync(EncryptedNotificationHookDto encryptedNotificationHookDto, ThirdPartyKeyDto thirdPartyKey, CancellationToken cancellationToken = default)
        {
            // Decryption is delegated to the static helper on
            // FunctionWebhookServiceClientBionyxMode, which deserializes the decrypted definition
            // as NotificationHookDefinitionDto.
            return await FunctionWebhookServiceClientBionyxMode.DecryptHookDefinitionAsync<NotificationHookDefinitionDto>(encryptedNotificationHookDto.EncryptedDefinition, thirdPartyKey, cancellationToken).ConfigureAwait(false);
        }

        private string UpdateNotificationHookUrl(Guid? functionWebhookId) => $"{RestController}/{appStateService.GetCurrentSystemId()}/notificationApi/{functionWebhookId}/update";

        private string DeleteNotificationHookUrl(Guid? functionWebhookId) => $"{RestController}/{appStateService.GetCurrentSystemId()}/notificationApi/{functionWebhookId}";

        private string CreateNotificationHookUrl() => $"{RestController}/{appStateService.GetCurrentSystemId()}/notificationApi";

        private string GetEncryptedNotificationHookUrl(Guid functionWebhookId) => $"{RestController}/{appStateService.GetCurrentSystemId()}/notificationApi/{functionWebhookId}";

        /// <summary>
        /// The literal segment full marks the list endpoint. This string is also the cache key used
        /// by both GetEncryptedNotificationHooksAsync and the cache invalidation, so the two must
        /// keep building it identically.
        /// </summary>
        private string GetEncryptedNotificationHooksUrl() => $"{RestController}/{appStateService.GetCurrentSystemId()}/notificationApi/full";

        /// <summary>
        /// Clears only the entry for the system that is current at call time. A list cached for
        /// another system stays in the cache.
        /// </summary>
        public void InvalidateEncryptedNotificationHooksCache() => cachingService.Remove(GetEncryptedNotificationHooksUrl());
    }
}
