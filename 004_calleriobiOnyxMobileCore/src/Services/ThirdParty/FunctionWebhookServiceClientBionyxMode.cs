/*
 * Sends function-webhook requests for the currently selected system to the biOnyx REST API through
 * IDataAccess, and decrypts the encrypted webhook definitions that come back. Each public request
 * method first builds a relative URL with a private helper and then issues one GET, POST, PUT or
 * DELETE through dataAccess. Every URL starts with "systems/" and the system id read from
 * appStateService at call time, so one instance follows a change of the current system. Two list
 * reads go through cachingService with the URL as key, and
 * InvalidateEncryptedFunctionWebhooksCache removes exactly those two keys. Decryption is a static
 * step that needs only the encrypted string and a ThirdPartyKeyDto.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;

namespace callerio.biOnyx.Mobile.Core.Services.ThirdParty
{
    /// <inheritdoc />
    public class FunctionWebhookServiceClientBionyxMode : IFunctionWebhookServiceClient
    {
        /// <summary>
        /// Used only by the two *CachedAsync reads and by InvalidateEncryptedFunctionWebhooksCache,
        /// always with a request URL as the key.
        /// </summary>
        private readonly CachingService cachingService;
        private readonly IDataAccess dataAccess;
        /// <summary>
        /// Supplies the current system id that every URL helper embeds; it is queried on each call,
        /// never stored here.
        /// </summary>
        private readonly IAppStateService appStateService;
        /// <summary>
        /// First path segment of every URL built here, for example
        /// "systems/{system}/function-webhooks".
        /// </summary>
        private const string RestController = "systems";

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionWebhookServiceClientBionyxMode"/> class.
        /// </summary>
        public FunctionWebhookServiceClientBionyxMode(IDataAccess dataAccess, CachingService cachingService, IAppStateService appStateService)
        {
            // Each dependency is checked here, so a missing one fails at construction rather than
            // at the first request.
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
        }
        
        /// <inheritdoc/>
        public async Task<InternalFunctionWebhookSummaryDTO> CreateFunctionWebhookAsync(
            InternalFunctionWebhookDTO functionWebhook)
        {
            // Posts to the collection URL, the same path EnumerateFunctionWebhookAsync reads with
            // GET; the expected response type is the summary DTO, not the posted DTO.
            var createFunctionWebhookUri = CreateFunctionWebhookUrl();
            
            return await this.dataAccess
                .PostWithResultAsync<InternalFunctionWebhookDTO, InternalFunctionWebhookSummaryDTO>(
                    createFunctionWebhookUri, functionWebhook)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<InternalFunctionWebhookSummaryDTO>> EnumerateFunctionWebhookAsync()
        {
            var getFunctionWebhooksUri = GetFunctionWebhooksUrl();

            return await this.dataAccess
                .GetAsync<IEnumerable<InternalFunctionWebhookSummaryDTO>>(getFunctionWebhooksUri)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task UpdateFunctionWebhookAsync(InternalFunctionWebhookDTO functionWebhook)
        {
            // The id comes from the DTO itself, and functionWebhook is dereferenced without a null
            // check, so null fails here with NullReferenceException before any request is sent.
            var updateFunctionWebhookUri = UpdateFunctionWebhookUrl(functionWebhook.FunctionWebhookId);

            await this.dataAccess
                .PutAsync(updateFunctionWebhookUri, functionWebhook)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<EncryptedFunctionWebhookDTO> RequestedUpdateFunctionWebhookAsync(Guid? functionWebhookId)
        {
            // Reads from ".../function-webhooks/{id}/update"; a null id interpolates as nothing,
            // giving ".../function-webhooks//update".
            var uri = RequestedUpdateFunctionWebhookUrl(functionWebhookId);
            
            return await this.dataAccess
                .GetAsync<EncryptedFunctionWebhookDTO>(uri)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task DeleteFunctionWebhookAsync(Guid? functionWebhookId)
        {
            // Delete, update and single read share the path ".../function-webhooks/{id}"; only the
            // HTTP verb differs.
            var deleteFunctionWebhookUri = DeleteFunctionWebhookUrl(functionWebhookId);
            
            await this.dataAccess
                .DeleteAsync(deleteFunctionWebhookUri)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksAsync()
        {
            // The "/full" path is used here, unlike the plain collection path that
            // EnumerateFunctionWebhookAsync reads.
            var getFunctionWebhooksUri = GetEncryptedFunctionWebhooksUrl();

            return await this.dataAccess.GetAsync<IEnumerable<EncryptedFunctionWebhookDTO>>(getFunctionWebhooksUri)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksCachedAsync()
        {
            // The URL is both the request target and the cache key, so the key changes with the
            // current system id; entries stored for another system stay until removed under their
            // own key.
            string url = this.GetEncryptedFunctionWebhooksUrl();
            
            // The lambda captures url, so the fetch the caching service may run and the key it
            // stores under always match.
            return await this.cachingService.GetAndUpdateAsync(url, () => dataAccess.GetAsync<IEnumerable<EncryptedFunctionWebhookDTO>>(url))
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForUserAsync()
        {
            // Uses the ".../function-webhooks/user" path.
            var getFunctionWebhooksUri = GetEncryptedFunctionWebhooksForUserUrl();

            return await this.dataAccess.GetAsync<IEnumerable<EncryptedFunctionWebhookDTO>>(getFunctionWebhooksUri)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForUserCachedAsync()
        {
            string url = this.GetEncryptedFunctionWebhooksForUserUrl();

            // Same pattern as the cached full list, under the "/user" URL key;
            // InvalidateEncryptedFunctionWebhooksCache removes both keys together.
            return await this.cachingService.GetAndUpdateAsync(url,
                    () => dataAccess.GetAsync<IEnumerable<EncryptedFunctionWebhookDTO>>(url))
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<EncryptedFunctionWebhookDTO>> GetEncryptedFunctionWebhooksForDeviceAsync(
            string deviceId)
        {
            // deviceId becomes the last path segment after "/full/"; a null deviceId leaves that
            // segment empty, giving ".../full/".
            var getFunctionWebhooksUri = GetEncryptedFunctionWebhooksForDeviceUrl(deviceId);
            
            return await this.dataAccess.GetAsync<IEnumerable<EncryptedFunctionWebhookDTO>>(getFunctionWebhooksUri)
                .ConfigureAwait(false);
        }
        
        /// <inheritdoc/>
        public async Task<EncryptedFunctionWebhookDTO> GetEncryptedFunctionWebhookAsync(Guid functionWebhookId)
        {
            var getFunctionWebhookUri = GetEncryptedFunctionWebhookUrl(functionWebhookId);
            
            return await this.dataAccess.GetAsync<EncryptedFunctionWebhookDTO>(getFunctionWebhookUri)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<FunctionWebhookDefinitionDTO> DecryptFunctionWebhookDefinitionAsync(
            EncryptedFunctionWebhookDTO encryptedFunctionWebhookDto, ThirdPartyKeyDto thirdPartyKey, CancellationToken cancellationToken = default)
        {
            // Delegates to the static helper with only the EncryptedDefinition string, binding T
            // to FunctionWebhookDefinitionDTO.
            return await DecryptHookDefinitionAsync<FunctionWebhookDefinitionDTO>(
                encryptedFunctionWebhookDto.EncryptedDefinition, thirdPartyKey, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Decrypts biOnyx hook definition.
        /// </summary>
        public static async Task<T> DecryptHookDefinitionAsync<T>(string encryptedDefinition,
            ThirdPartyKeyDto thirdPartyKey, CancellationToken cancellationToken = default)
        {
            // Base64 decoding throws FormatException for malformed input and ArgumentNullException
            // for null, before any key object is built.
            var encrypedFunctionWebhookJson = Convert.FromBase64String(encryptedDefinition);

            // A new key provider is built from both halves of the third-party key pair on each
            // call; nothing is kept between decryptions.
            var encryptionProvider = new SimpleRsaKeyProvider(thirdPartyKey.PublicKey, thirdPartyKey.PrivateKey);
            
            // The AES blob encrypter combines the RSA key provider with the encryption data from
            // CreateForThirdPartyKey.
            var payloadEncrypter = new AesBlobEncrypter(encryptionProvider, EncryptionDataProvider.CreateForThirdPartyKey());

            var decryptedPayloadBytes = await payloadEncrypter.DecryptBlobAsync(encrypedFunctionWebhookJson)
                .ConfigureAwait(false);

            // The decrypted bytes are read as UTF-8 JSON; a JSON null yields default(T), and text
            // that cannot map to T makes Json.NET throw.
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(decryptedPayloadBytes));
        }

        private string GetFunctionWebhooksUrl()
        {
            // For current system S this gives "systems/S/function-webhooks";
            // CreateFunctionWebhookUrl builds the identical string.
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks";
        }

        private string UpdateFunctionWebhookUrl(Guid? functionWebhookId)
        {
            // A non-null Guid? prints in its default hyphenated form; null prints as nothing,
            // leaving a trailing slash.
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks/{functionWebhookId}";
        }

        private string RequestedUpdateFunctionWebhookUrl(Guid? functionWebhookId)
        {
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks/{functionWebhookId}/update";
        }

        private string DeleteFunctionWebhookUrl(Guid? functionWebhookId)
        {
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks/{functionWebhookId}";
        }

        private string CreateFunctionWebhookUrl()
        {
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks";
        }

        private string GetEncryptedFunctionWebhookUrl(Guid functionWebhookId)
        {
            // Takes a non-nullable Guid, so unlike the update and delete helpers this path always
            // has an id segment.
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks/{functionWebhookId}";
        }

        private string GetEncryptedFunctionWebhooksUrl()
        {
            // Shared by the uncached and cached full-list reads and by cache invalidation; all
            // three must keep using this helper for the keys to match.
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks/full";
        }

        private string GetEncryptedFunctionWebhooksForDeviceUrl(string deviceId)
        {
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks/full/{deviceId}";
        }

        private string GetEncryptedFunctionWebhooksForUserUrl()
        {
            return $"{RestController}/{appStateService.GetCurrentSystemId()}/function-webhooks/user";
        }

        /// <summary>
        /// Both keys are rebuilt from the system id current at call time, so only that system's
        /// entries are cleared.
        /// </summary>
        public void InvalidateEncryptedFunctionWebhooksCache()
        {
            this.cachingService.Remove(GetEncryptedFunctionWebhooksUrl());
            this.cachingService.Remove(GetEncryptedFunctionWebhooksForUserUrl());
        }
    }
}
