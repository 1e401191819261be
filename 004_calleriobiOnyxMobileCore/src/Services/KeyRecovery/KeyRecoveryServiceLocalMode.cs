/*
 * Implements IKeyRecoveryService without any data source: the two pending-request listings return
 * an already completed task holding an empty sequence, and every other member throws
 * NotImplementedException. Because the methods are not async, those exceptions are thrown at the
 * call itself rather than when the returned task is awaited.
 */
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.KeyRecovery
{
    /// <summary>
    /// Key recovery service
    /// </summary>
    public class KeyRecoveryServiceLocalMode : IKeyRecoveryService
    {
        /// <inheritdoc/>
        public Task CancelKeyRecoveryAsync(Guid requestId)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public Task<KeyRecoveryResultDTO> CompletedKeyRecoveryAsync(KeyRecoveryCompleteDTO response)
        {
            throw new NotImplementedException();
        }

        public Task<bool> DeleteKeyRecoveryAsync(Guid requestId)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<KeyRecoveryDTO>> GetPendingRecoveryRequest4RequesterAsync()
        {
            // Returns a completed task holding an empty sequence, not null, so callers can
            // enumerate the result directly and see no pending requests.
            return Task.FromResult<IEnumerable<KeyRecoveryDTO>>(Enumerable.Empty<KeyRecoveryDTO>());   
        }

        public Task<IEnumerable<KeyRecoveryDTO>> GetPendingRecoveryRequest4ResponderAsync()
        {
            // Gives the same empty result for the responder side.
            return Task.FromResult<IEnumerable<KeyRecoveryDTO>>(Enumerable.Empty<KeyRecoveryDTO>());
        }

        public Task<KeyRecoveryDTO> GetRecoveryRequestByIdAsync(Guid requestId)
        {
            throw new NotImplementedException();
        }

        public Task<Guid> RequestKeyRecoveryAsync(KeyRecoveryRequestDTO request)
        {
            throw new NotImplementedException();
        }

        public Task<bool> ResponseKeyRecoveryAsync(KeyRecoveryResponseDTO response)
        {
            throw new NotImplementedException();
        }
    }
}
