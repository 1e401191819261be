/*
 * Implements ISupportServiceClient with members that each throw NotImplementedException. Because
 * none of them is async, the exception is thrown directly when the method is called rather than
 * stored in a returned task, so a caller that only awaits later still sees it at the call site.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Support;

namespace callerio.biOnyx.Mobile.Core.Services.Support
{
    public class SupportServiceClientLocalMode : ISupportServiceClient
    {
        public Task<bool> AllowSupportActionRequestAsync(Guid transactionId, bool allow) => throw new NotImplementedException();
        public Task<bool> AllowSupportDataRequestAsync(Guid transactionId, bool allow) => throw new NotImplementedException();
        public Task<SupportDataRecodeOrderResponseDto> GetNextSupportDataRecodeOrderChunkAsync(Guid transactionId, int chunkIndex) => throw new NotImplementedException();
        public Task<SupportDataStatusDto> GetSupportDataStatusAsync(Guid transactionId) => throw new NotImplementedException();
        public Task SendAppLogsAsync(SendAppLogsToSupportRequestDto request) => throw new NotImplementedException();
        public Task<SupportDataRecodedResponseDto> SetNextSupportDataRecodedChunkAsync(SupportDataRecodedRequestDto request) => throw new NotImplementedException();
    }
}
