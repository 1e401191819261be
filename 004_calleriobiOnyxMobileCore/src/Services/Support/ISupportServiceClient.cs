/*
 * Declares support data exchange keyed by a transaction Guid. The user allows or refuses a data or
 * action request, recoded data moves chunk by chunk, a status can be queried, and app logs are
 * sent separately.
 */
using callerio.biOnyx.Shared.Models.DTO.Support;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Support
{
    public interface ISupportServiceClient
    {
        Task<bool> AllowSupportDataRequestAsync(Guid transactionId, bool allow);
        /// <summary>
        /// chunkIndex selects which chunk of the transaction's order to fetch.
        /// </summary>
        Task<SupportDataRecodeOrderResponseDto> GetNextSupportDataRecodeOrderChunkAsync(Guid transactionId, int chunkIndex);
        Task<SupportDataRecodedResponseDto> SetNextSupportDataRecodedChunkAsync(SupportDataRecodedRequestDto request);
        Task<SupportDataStatusDto> GetSupportDataStatusAsync(Guid transactionId);
        Task<bool> AllowSupportActionRequestAsync(Guid transactionId, bool allow);
        Task SendAppLogsAsync(SendAppLogsToSupportRequestDto request);
    }
}
