/*
 * Implements the webhook client with no requests and no state. Every list read completes at once
 * with an empty sequence, and every write, single-item read and decryption throws
 * NotSupportedException. None of the methods is async, so those exceptions are thrown by the call
 * itself instead of being stored in a returned Task. Cache invalidation does nothing, because
 * nothing is cached.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;

namespace callerio.biOnyx.Mobile.Core.Services.ThirdParty
{
    /// <inheritdoc />
    public class FunctionWebhookServiceClientLocalMode : IFunctionWebhookServiceClient
    {
        /// <inheritdoc/>
        public Task<InternalFunctionWebhookSummaryDTO> CreateFunctionWebhookAsync(
            InternalFunctionWebhookDTO functionWebhook)
        {
            // The exception surfaces at the call expression, so a caller that only stores the Task
            // without awaiting it still sees the failure at once.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public Task<FunctionWebhookDefinitionDTO> DecryptFunctionWebhookDefinitionAsync(
            EncryptedFunctionWebhookDTO encryptedFunctionWebhookDto, ThirdPartyKeyDto thirdPartyKey,
            CancellationToken cancellationToken = default)
        {
            // Decryption is refused here even though the bionyx-mode client does it locally
            // through a static helper.
            throw new NotSupportedException();
        }


        /// <inheritdoc/>
        public Task DeleteFunctionWebhookAsync(Guid? functionWebhookId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public Task<IEnumerable<InternalFunctionWebhookSummaryDTO>> EnumerateFunctionWebhookAsync()
        {
            // Returns an already completed Task holding a sequence with no elements, so callers
            // iterate zero items instead of handling an exception.
            return Task.FromResult(Enumerable.Empty<InternalFunctionWebhookSummaryDTO>());
        }

        /// <inheritdoc/>
        public Task<EncryptedFunctionWebhookDTO> GetEncryptedFunctionWebhookAsync(Guid functionWebhookId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksAsync()
        {
            return Task.FromResult(Enumerable.Empty<EncryptedFunctionWebhookDTO>());
        }

        /// <inheritdoc/>
        public Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksCachedAsync()
        {
            // The cached and uncached variants behave alike here, since there is no cache to read
            // from.
            return Task.FromResult(Enumerable.Empty<EncryptedFunctionWebhookDTO>());
        }

        /// <inheritdoc/>
        public Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForDeviceAsync(string deviceId)
        {
            // deviceId is ignored, including null.
            return Task.FromResult(Enumerable.Empty<EncryptedFunctionWebhookDTO>());
        }

        /// <inheritdoc/>
        public Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForUserAsync()
        {
            return Task.FromResult(Enumerable.Empty<EncryptedFunctionWebhookDTO>());
        }

        /// <inheritdoc/>
        public Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForUserCachedAsync()
        {
            return Task.FromResult(Enumerable.Empty<EncryptedFunctionWebhookDTO>());
        }

        /// <inheritdoc />
        public void InvalidateEncryptedFunctionWebhooksCache()
        {
        }

        /// <inheritdoc/>
        public Task<EncryptedFunctionWebhookDTO> RequestedUpdateFunctionWebhookAsync(Guid? functionWebhookId)
        {
            // Throws like the other single-item calls, so only the list reads and the invalidation
            // are usable in this mode.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public Task UpdateFunctionWebhookAsync(InternalFunctionWebhookDTO functionWebhook)
        {
            throw new NotSupportedException();
        }
    }
}
