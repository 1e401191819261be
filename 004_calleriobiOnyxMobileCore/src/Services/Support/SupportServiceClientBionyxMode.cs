/*
 * Forwards the support workflow to server routes under "System/{systemId}/Support/...", reading
 * the system id from IAppStateService on every call so each request targets whichever system is
 * current then. Permission answers are sent as GET requests with the decision in the path, recode
 * orders are fetched one chunk per call by index, and recoded results, status queries and app logs
 * go to their own routes. No call catches exceptions; failures from IDataAccess reach the caller.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.Support;

namespace callerio.biOnyx.Mobile.Core.Services.Support
{
    public class SupportServiceClientBionyxMode : ISupportServiceClient
    {
        private const string RestController = "Support";

        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;

        public SupportServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService, ILoggerFactory loggerFactory)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        /// <summary>
        /// The bool is formatted by string interpolation, so allow = true produces the path segment
        /// "True" and false produces "False".
        /// </summary>
        public async Task<bool> AllowSupportActionRequestAsync(Guid transactionId, bool allow) =>
            await this.dataAccess.GetAsync<bool>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/AllowSupportActionRequest/{transactionId}/{allow}").ConfigureAwait(true);

        public async Task<bool> AllowSupportDataRequestAsync(Guid transactionId, bool allow) =>
            await this.dataAccess.GetAsync<bool>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/AllowSupportDataRequest/{transactionId}/{allow}").ConfigureAwait(true);

        /// <summary>
        /// The caller chooses chunkIndex and decides when to stop; this class keeps no count of
        /// chunks and passes the index straight into the path.
        /// </summary>
        public async Task<SupportDataRecodeOrderResponseDto> GetNextSupportDataRecodeOrderChunkAsync(Guid transactionId, int chunkIndex) =>
            await this.dataAccess.GetAsync<SupportDataRecodeOrderResponseDto>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/RecodeOrder/{transactionId}/{chunkIndex}").ConfigureAwait(true);

        public async Task<SupportDataRecodedResponseDto> SetNextSupportDataRecodedChunkAsync(SupportDataRecodedRequestDto request) =>
            await this.dataAccess.PostWithResultAsync<SupportDataRecodedResponseDto, SupportDataRecodedRequestDto>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/Recoded", request).ConfigureAwait(true);

        public async Task<SupportDataStatusDto> GetSupportDataStatusAsync(Guid transactionId) =>
            await this.dataAccess.GetAsync<SupportDataStatusDto>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/SupportDataStatus/{transactionId}").ConfigureAwait(true);

        /// <summary>
        /// Uses the single-type-argument PostWithResultAsync overload and discards whatever it
        /// returns, so only completion or an exception reaches the caller.
        /// </summary>
        public async Task SendAppLogsAsync(SendAppLogsToSupportRequestDto request) =>
            await this.dataAccess.PostWithResultAsync<SendAppLogsToSupportRequestDto>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/AppLogs", request).ConfigureAwait(true);
    }
}
