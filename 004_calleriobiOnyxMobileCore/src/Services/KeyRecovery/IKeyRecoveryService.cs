/*
 * Declares a key recovery exchange between a requester and a responder. A request yields a Guid, a
 * responder answers with a KeyRecoveryResponseDTO, and completion returns a KeyRecoveryResultDTO.
 * Pending requests can be listed from either side and looked up, deleted or cancelled by that
 * Guid.
 */
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.KeyRecovery
{
    public interface IKeyRecoveryService
    {
        Task<Guid> RequestKeyRecoveryAsync(KeyRecoveryRequestDTO request);
        Task<bool> ResponseKeyRecoveryAsync(KeyRecoveryResponseDTO response);
        Task<KeyRecoveryResultDTO> CompletedKeyRecoveryAsync(KeyRecoveryCompleteDTO response);
        Task<IEnumerable<KeyRecoveryDTO>> GetPendingRecoveryRequest4RequesterAsync();
        Task<IEnumerable<KeyRecoveryDTO>> GetPendingRecoveryRequest4ResponderAsync();
        Task<KeyRecoveryDTO> GetRecoveryRequestByIdAsync(Guid requestId);
        /// <summary>
        /// Delete reports its outcome as a bool, while CancelKeyRecoveryAsync below returns no
        /// result.
        /// </summary>
        Task<bool> DeleteKeyRecoveryAsync(Guid requestId);
        Task CancelKeyRecoveryAsync(Guid requestId);
    }
}
