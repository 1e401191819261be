using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.ThirdParty
{
    /// <summary>
    /// Creates a FunctionWebhook.
    /// </summary>
    public interface IFunctionWebhookServiceClient
    {
        /// <summary>
        /// Creates a new function webhook or override an existing one (same event type + same function id).
        /// </summary>
        /// <param name="functionWebhook">The function webhook to create</param>
        /// <returns>Returns the summary of the created function webhook</returns>
        Task<InternalFunctionWebhookSummaryDTO> CreateFunctionWebhookAsync(InternalFunctionWebhookDTO functionWebhook);

        /// <summary>
        /// Returns all function webhooks for a device. The users includes the function webhooks directly assigned to him and
        /// all function webhooks for the device for all function that he can control.
        /// </summary>
        /// <returns>Returns the webhooks for the current user and system</returns>
        Task<IEnumerable<InternalFunctionWebhookSummaryDTO>> EnumerateFunctionWebhookAsync();

        /// <summary>
        /// Update a function webhook.
        /// </summary>
        /// <param name="functionWebhook">Function webhook to Update</param>
        Task UpdateFunctionWebhookAsync(InternalFunctionWebhookDTO functionWebhook);

        /// <summary>
        /// Delete a function webhook.
        /// </summary>
        /// <param name="functionWebhookId">Function webhook id</param>
        Task DeleteFunctionWebhookAsync(Guid? functionWebhookId);

        /// <summary>
        /// Returns all function webhooks for the current user. The definitions are returned as encrypted content.
        /// </summary>
        Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksAsync();

        /// <summary>
        /// Cached variant of GetEncryptedFunctionWebhooksAsync; call
        /// InvalidateEncryptedFunctionWebhooksCache after changes.
        /// </summary>
        Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksCachedAsync();

        /// <summary>
        /// Returns all function webhooks for a device. The users includes the function webhooks directly assigned to him and
        /// all function webhooks for the device for all function that he can control.
        /// </summary>
        /// <returns>Returns the webhooks for the current user and system</returns>
        Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForDeviceAsync(string deviceId);

        /// <summary>
        /// Returns all function webhooks for the current user. The definitions are returned as encrypted content.
        /// </summary>
        /// <returns>Returns the webhooks for the current user and system</returns>
        Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForUserAsync();

        /// <summary>
        /// Cached variant of GetEncryptedFunctionWebhooksForUserAsync, sharing the same
        /// invalidation need.
        /// </summary>
        Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForUserCachedAsync();

        /// <summary>
        /// Returns a function webhook for the current user by its id.
        /// </summary>
        /// <returns>Function webhook that matches the id or exception oft not found</returns>
        Task<EncryptedFunctionWebhookDTO> GetEncryptedFunctionWebhookAsync(Guid functionWebhookId);

        /// <summary>
        /// Decryption uses the system's third-party key and can be cancelled.
        /// </summary>
        Task<FunctionWebhookDefinitionDTO> DecryptFunctionWebhookDefinitionAsync(
            EncryptedFunctionWebhookDTO encryptedFunctionWebhookDto, 
            ThirdPartyKeyDto thirdPartyKey, 
            CancellationToken cancellationToken = default);
        /// <summary>
        /// The id may be null.
        /// </summary>
        Task<EncryptedFunctionWebhookDTO> RequestedUpdateFunctionWebhookAsync(
            Guid? functionWebhookId);

        /// <summary>
        /// Call after create, update or delete so the cached variants do not return stale webhooks.
        /// </summary>
        void InvalidateEncryptedFunctionWebhooksCache();
    }

}
