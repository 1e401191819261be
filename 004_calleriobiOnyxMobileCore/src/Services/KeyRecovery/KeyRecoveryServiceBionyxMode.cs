/*
 * Sends every key recovery operation to the web API through dataAccess, building each route as
 * "System/{systemId}/keyRecovery/..." from the RestController constant. Most methods read the
 * system id from appStateService at call time, so they follow whichever system is current, while
 * the nonce and integrity-state lookups take the system id as an argument. Each method makes one
 * HTTP call, whose verb comes from the dataAccess method used, and passes back the typed result
 * that dataAccess returns. Calls that act on one recovery put its id in the route, taken from a
 * parameter or from RecoveryId or RequestId in the DTO.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.KeyRecovery
{
    /// <summary>
    /// Key recovery service using the web api
    /// </summary>
    public class KeyRecoveryServiceBionyxMode : IKeyRecoveryService
    {
        /// <summary>
        /// Provides ability to retrieve information from web api
        /// </summary>
        private readonly IDataAccess dataAccess;

        /// <summary>
        /// Prepends to the url for the key recovery endpoints
        /// </summary>
        private const string RestController = "keyRecovery";

        /// <summary>
        /// Manages the application state
        /// </summary>
        private readonly IAppStateService appStateService;

        /// <summary>
        /// Creates a new <see cref="KeyRecoveryServiceBionyxMode"/> with the required services
        /// </summary>
        /// <param name="dataAccess">The data access interface</param>
        /// <param name="appStateService">Application state service</param>
        /// <exception cref="ArgumentNullException"></exception>
        public KeyRecoveryServiceBionyxMode(IDataAccess dataAccess, IAppStateService appStateService)
        {
            // Both dependencies are checked here so that every method can use them without null
            // checks; a missing one fails at construction rather than at the first call.
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        /// <inheritdoc/>
        public Task<IEnumerable<CreateMobileClientDTO>> GetMobileClientForUserAsync(Guid userId)
        {
            // Returns the dataAccess task directly instead of awaiting it. The route uses the
            // current system id, so for example system S and user U give
            // "System/S/keyRecovery/get/U".
            return dataAccess.GetAsync<IEnumerable<CreateMobileClientDTO>>(string.Format("System/{0}/{1}/get/{2}", appStateService.GetCurrentSystemId(), RestController, userId));
        }

        /// <inheritdoc/>
        public async Task<CreateNonceForMobileClientDTO> CreateNonceForMobileClientAsync(Guid systemId, string deviceId)
        {
            // Uses the systemId argument, not the current system, so a nonce can be fetched for
            // any system. The path segment is "nounce", and changing its spelling changes the
            // route that is called.
            var url = string.Format("System/{0}/{1}/nounce/{2}", systemId, RestController, deviceId);
            // ConfigureAwait(true) keeps the default behaviour of resuming on the captured
            // context, and every awaited call in this class does the same.
            return await dataAccess.GetAsync<CreateNonceForMobileClientDTO>(url).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<IntegrityResultDTO> GetIntegrityStateForMobileClientAsync(Guid systemId, string deviceId)
        {
            // Like the nonce lookup, this takes the system id from the argument. string.Format
            // inserts deviceId into the path with no escaping.
            var url = string.Format("System/{0}/{1}/integrityState/{2}", systemId, RestController, deviceId);
            return await dataAccess.GetAsync<IntegrityResultDTO>(url).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<Guid> RequestKeyRecoveryAsync(KeyRecoveryRequestDTO request)
        {
            var url = string.Format("System/{0}/{1}/requestAdmin", appStateService.GetCurrentSystemId(), RestController);
            // Posts the request DTO and returns the Guid that dataAccess reads from the response.
            return await dataAccess.PostWithResultAsync<Guid, KeyRecoveryRequestDTO>(url, request).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<bool> ResponseKeyRecoveryAsync(KeyRecoveryResponseDTO response)
        {
            // The recovery is addressed by response.RecoveryId, so a null response throws
            // NullReferenceException here, before any request is sent.
            var url = string.Format("System/{0}/{1}/{2}/response", appStateService.GetCurrentSystemId(), RestController, response.RecoveryId);
            return await dataAccess.PutWithResultAsync<bool, KeyRecoveryResponseDTO>(url, response).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<KeyRecoveryResultDTO> CompletedKeyRecoveryAsync(KeyRecoveryCompleteDTO response)
        {
            // Takes the recovery id from RequestId in the DTO rather than from a separate
            // parameter, and the PUT returns a KeyRecoveryResultDTO.
            var url = string.Format("System/{0}/{1}/{2}/complete", appStateService.GetCurrentSystemId(), RestController, response.RequestId);
            return await dataAccess.PutWithResultAsync<KeyRecoveryResultDTO, KeyRecoveryCompleteDTO>(url, response).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task CancelKeyRecoveryAsync(Guid requestId)
        {
            // Sends a PUT with no body and returns nothing, so success shows only as the task
            // completing.
            var url = string.Format("System/{0}/{1}/{2}/cancel", appStateService.GetCurrentSystemId(), RestController, requestId);
            await dataAccess.PutAsync(url).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<KeyRecoveryDTO>> GetPendingRecoveryRequest4RequesterAsync()
        {
            // The requester and responder listings differ only in the last path segment.
            var url = string.Format("System/{0}/{1}/pending4Requester", appStateService.GetCurrentSystemId(), RestController);
            return await dataAccess.GetAsync<IEnumerable<KeyRecoveryDTO>>(url).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<KeyRecoveryDTO>> GetPendingRecoveryRequest4ResponderAsync()
        {
            var url = string.Format("System/{0}/{1}/pending4Responder", appStateService.GetCurrentSystemId(), RestController);
            return await dataAccess.GetAsync<IEnumerable<KeyRecoveryDTO>>(url).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<KeyRecoveryDTO> GetRecoveryRequestByIdAsync(Guid requestId)
        {
            // Uses the same route as DeleteKeyRecoveryAsync; only the HTTP verb chosen by the
            // dataAccess method tells the two apart.
            var url = string.Format("System/{0}/{1}/{2}", appStateService.GetCurrentSystemId(), RestController, requestId);
            return await dataAccess.GetAsync<KeyRecoveryDTO>(url).ConfigureAwait(true);
        }

        /// <inheritdoc/>
        public async Task<bool> DeleteKeyRecoveryAsync(Guid requestId)
        {
            var url = string.Format("System/{0}/{1}/{2}", appStateService.GetCurrentSystemId(), RestController, requestId);
            // Returns the bool that dataAccess reads from the DELETE response.
            return await dataAccess.DeleteWithResultAsync<bool>(url).ConfigureAwait(true);
        }
    }
}
