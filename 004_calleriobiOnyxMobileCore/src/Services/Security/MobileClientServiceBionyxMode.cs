/*
 * Sends mobile-client registrations, nonce requests and device-integrity checks to server routes
 * of the form "System/{systemId}/MobileClient/...", all through IDataAccess. The two user-level
 * calls read the system id from IAppStateService at the moment they run, while the nonce and
 * integrity calls take it as an argument. Only the create-or-update call catches exceptions,
 * logging them and reporting false; the other calls let any failure from IDataAccess reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.MobileClient;

namespace callerio.biOnyx.Mobile.Core.Services.Security
{
    public class MobileClientServiceBionyxMode : IMobileClientService
    {
        private const string RestController = "MobileClient";

        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        private readonly ILogger<MobileClientServiceBionyxMode> logger;

        public MobileClientServiceBionyxMode(IDataAccess dataAccess, IAppStateService appStateService, ILogger<MobileClientServiceBionyxMode> logger)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Reads the response body as text and keeps it only if bool.TryParse accepts it, so "true"
        /// or "True" yields true, while an empty body, "1" or any other text falls through to
        /// false.
        /// </summary>
        public async Task<bool> CreateOrUpdateMobileClientAsync(CreateMobileClientDTO createMobileClient)
        {
            try
            {
                if (bool.TryParse(await dataAccess.PostWithResultAsync($"System/{appStateService.GetCurrentSystemId()}/{RestController}/create", createMobileClient).ConfigureAwait(true), out bool result))
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "cannot send MobileClient to Cloud");
            }
            // Reached both after a caught exception and after an unparsable response, so a false
            // result cannot tell the caller which of the two happened, nor tell either apart from
            // a plain "false" answer.
            return false;
        }

        public Task<IEnumerable<CreateMobileClientDTO>> GetMobileClientForUserAsync(Guid userId) =>
            dataAccess.GetAsync<IEnumerable<CreateMobileClientDTO>>($"System/{appStateService.GetCurrentSystemId()}/{RestController}/get/{userId}");

        public async Task<CreateNonceForMobileClientDTO> CreateNonceForMobileClientAsync(Guid systemId, string deviceId)
        {
            // The path segment is spelled "nounce"; the request goes to exactly this route, so
            // renaming it changes the endpoint being called.
            var url = $"System/{systemId}/{RestController}/nounce/{deviceId}";
            return await dataAccess.GetAsync<CreateNonceForMobileClientDTO>(url).ConfigureAwait(true);
        }

        public async Task<IntegrityResultDTO> GetIntegrityStateForMobileClientAsync(Guid systemId, string deviceId)
        {
            var url = $"System/{systemId}/{RestController}/integrityState/{deviceId}";
            return await dataAccess.GetAsync<IntegrityResultDTO>(url).ConfigureAwait(true);
        }

        public async Task<int> IgnoreUnkownIntegrityStateForMobileClientAsync(Guid systemId, string deviceId)
        {
            // Same route as GetIntegrityStateForMobileClientAsync; only the PUT verb, sent with no
            // request body, separates this call from the read.
            var url = $"System/{systemId}/{RestController}/integrityState/{deviceId}";
            return await dataAccess.PutWithResultAsync<int>(url).ConfigureAwait(true);
        }

        public async Task<IntegrityResultDTO> InterpretIntegrityTokenAsync(Guid systemId, string deviceId, EncryptedIntegrityTokenDTO encryptedToken)
        {
            var url = $"System/{systemId}/{RestController}/interpretToken/{deviceId}";
            return await dataAccess.PostWithResultAsync<IntegrityResultDTO, EncryptedIntegrityTokenDTO>(url, encryptedToken).ConfigureAwait(true);
        }
    }
}
