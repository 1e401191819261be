/*
 * Keeps per-user backup keys in local preferences and uses the newest one to protect the system
 * key that is uploaded to the cloud. Keys are stored as one semicolon-joined string, so each new
 * key is appended rather than replacing older ones. SetBackupKey writes the string and then asks
 * BackupService to hand it to the platform backup, while GetBackupKeyFromLocalStorage first lets
 * BackupService restore the string on iOS and then splits it. Uploads encrypt the serialized
 * system key with the last key in the list and store that key's SHA-256 hash, so a later restore
 * can pick the matching local key. The class also writes system key hashes to the backend and
 * checks for recovery tokens.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Constants;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.EndToEnd;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Encryption;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;

namespace callerio.biOnyx.Mobile.FormsServices.Restore
{
    public class BackupKeyHandlingService : IBackupKeyHandlingService
    {
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly IAppStateService appStateService;
        private readonly ILogger<BackupKeyHandlingService> logger;
        /// <summary>
        /// Joins stored keys into one preference string and splits them again on read, so no key
        /// may contain this character.
        /// </summary>
        private readonly char BackupKeySeperator = ';';
        private readonly IBackupService backupService;
        private readonly ITokenManager tokenManager;

        /// <summary>
        /// Resolved on every access, so each call uses whatever client the provider currently
        /// exposes.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        public BackupKeyHandlingService(IPreferenceStorageService preferenceStorageService, IServiceClientProvider<IUserServiceClient> userClientProvider, 
            IServiceClientProvider<ISystemServiceClient> systemClientProvider, IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider, 
            IAppStateService appStateService, IBackupService backupService, ITokenManager tokenManager, ILogger<BackupKeyHandlingService> logger)
        {
            this.backupService = backupService ?? throw new ArgumentNullException(nameof(backupService));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.tokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task SetBackupKeyAsync(string backupKey)
        {
            var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
            SetBackupKey(currentUser.UserId, backupKey);
        }

        /// <summary>
        /// Appends instead of overwriting: with "A" stored, adding "B" gives "A;B". The newest key
        /// is therefore always last after splitting.
        /// </summary>
        public void SetBackupKey(Guid userId, string backupKey)
        {
            var prefBackupKey = preferenceStorageService.GetPreference(GetPreferenceKey(userId), string.Empty);
            if(string.IsNullOrEmpty(prefBackupKey))
            {
                preferenceStorageService.SetPreferenceByValue(GetPreferenceKey(userId), backupKey);
            }
            else
            {
                preferenceStorageService.SetPreferenceByValue(GetPreferenceKey(userId), string.Join(BackupKeySeperator.ToString(), new string[] { prefBackupKey, backupKey }));
            }
            // Runs on both branches, so every change to the key string is offered to the platform
            // backup (subject to the backup setting checked there).
            backupService.NotifySystemToStoreBackupKeyWhenAllowed(userId);
        }

        /// <summary>
        /// Generates a key only when storage has none; an existing list is returned unchanged.
        /// </summary>
        public List<string> GetBackupKeyOrSetWhenEmpty(Guid userId)
        {
            var backupKey = GetBackupKeyFromLocalStorage(userId);
            if (backupKey?.Count > 0)
            {
                return backupKey;
            }
            return CreateAndSaveBackupKey(userId);
        }

        public async Task<List<string>> CreateAndSaveBackupKeyAsync()
        {
            var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
            return CreateAndSaveBackupKey(currentUser.UserId);
        }

        /// <summary>
        /// Returns the whole stored list rather than just the new key, so callers get older keys
        /// too, with the new key last.
        /// </summary>
        public List<string> CreateAndSaveBackupKey(Guid userId)
        {
            var newKey = AesKeyGeneration.GenerateAesKey128();
            SetBackupKey(userId, newKey);
            return GetBackupKeyFromLocalStorage(userId);
        }

        /// <summary>
        /// On iOS this may first overwrite the preference with the value held by the native store.
        /// </summary>
        public List<string> GetBackupKeyFromLocalStorage(Guid userId)
        {
            backupService.RestoreBackupKeyIos(userId);

            var prefBackupKey = preferenceStorageService.GetPreference(GetPreferenceKey(userId), string.Empty);

            // An empty list, not null, means no key is stored.
            if (string.IsNullOrEmpty(prefBackupKey)) { return new List<string>(); }
            return prefBackupKey.Split(BackupKeySeperator).ToList();
        }

        /// <summary>
        /// If the user lookup fails with an HttpRequestException whose message names
        /// MethodNotAllowed or BadRequest, the older user endpoint is tried. Any other
        /// HttpRequestException is swallowed, and the lookup then uses Guid.Empty as the user id.
        /// </summary>
        public async Task<List<string>> GetBackupKeyAsync(UserDTO currentUser = null)
        {
            try
            {
                currentUser ??= await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
            }
            catch (HttpRequestException hre)
            {
                if (hre.Message.Contains("MethodNotAllowed") || hre.Message.Contains("BadRequest"))
                {
                    OutdatedApiDTO dto = await UserClient.GetCurrentUserForOutdatedApiAsync().ConfigureAwait(true);
                    currentUser = dto.User;
                }
            }

            return GetBackupKeyFromLocalStorage(currentUser?.UserId ?? Guid.Empty);
        }

        /// <summary>
        /// Expects a non-empty list, because the key at index Count - 1 is both the encryption key
        /// and the source of KeyIdentifier.
        /// </summary>
        public async Task StoreKeyBackupInCloudAsync(SysKey systemKey, Guid systemId, List<string> backupKey)
        {
            try
            {
                var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

                // encrypt systemkey with last key
                var value = JsonSerializer.Serialize(systemKey);
                // Index Count - 1 picks the most recently appended key; for ["A","B"] that is "B".
                var encryptedKey = AesGcmEncrypter.AesGcmEncrypt(Encoding.UTF8.GetBytes(value), backupKey[backupKey.Count - 1]);
                var timeNow = DateTime.UtcNow;

                var backupDto = new UserKeyBackupDTO
                {
                    SystemId = systemId,
                    SystemKeyBlob = encryptedKey,
                    Created = timeNow,
                    KeyIdentifier = ComputeHash.ComputeSha256Hash(backupKey[backupKey.Count - 1])
                };

                var success = await UserClient.CreateOrUpdateKeyBackupAsync(currentUser.UserId, systemId, backupDto).ConfigureAwait(false);
                // LastKeyBackup is updated only when the server reports success, so
                // DoCloudBackupAsync still sees no backup after a rejected upload.
                if (success)
                {
                    appStateService.LastKeyBackup = timeNow;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the user lookup or encryption, clears the recorded backup
                // time instead of being thrown to the caller.
                logger.LogError(e, "Cannot create or update key backup");
                appStateService.ClearLastKeyBackup();
            }
        }

        /// <summary>
        /// Compares the SHA-256 hash of each local key with the stored KeyIdentifier using ordinal
        /// comparison and returns the first match. Returns null when the list is null or nothing
        /// matches.
        /// </summary>
        public string GetMatchingBackupKey(List<string> backupKeys, UserKeyBackupDTO keyBackup)
        {
            if (backupKeys == null) { return null; }
            foreach (var key in backupKeys)
            {
                var computeHash = ComputeHash.ComputeSha256Hash(key);
                if (computeHash.Equals(keyBackup.KeyIdentifier, System.StringComparison.Ordinal))
                {
                    return key;
                }
            }
            return null;
        }

        public bool HasMatchingBackupKey(List<string> backupKeys, UserKeyBackupDTO keyBackup)
        {
            return GetMatchingBackupKey(backupKeys, keyBackup) != null;
        }


        public async Task<bool> IsValidBackupKeyOnDeviceAsync(UserDTO currentUser = null)
        {
            // Validation onboarding skips the cloud check entirely.
            if (appStateService.OnboardingMode == OnboardingMode.Validation)
                return true;

            try
            {
                currentUser ??= await UserClient.GetCurrentUserAsync().ConfigureAwait(false);

                var keyBackup = await FetchKeyBackupFromCloudAsync(currentUser).ConfigureAwait(false);
                // A missing cloud backup, or one that could not be fetched
                // (FetchKeyBackupFromCloudAsync returns null on error), falls through to true.
                if (keyBackup != null)
                {
                    var backupKeys = await GetBackupKeyAsync(currentUser).ConfigureAwait(false);
                    return HasMatchingBackupKey(backupKeys, keyBackup);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Cannot check if backup key is on the device");
                // no backup by cannot check -> assume valid
            }

            return true;
        }

        public async Task<UserKeyBackupDTO> FetchKeyBackupFromCloudAsync(UserDTO currentUser = null)
        {
            try
            {
                // With no user given, this uses the older user endpoint, unlike GetBackupKeyAsync,
                // which tries the current one first.
                if (currentUser == null)
                {
                    var dto = await UserClient.GetCurrentUserForOutdatedApiAsync().ConfigureAwait(false);
                    currentUser = dto.User;
                }
                return await UserClient.GetKeyBackupAsync(currentUser.UserId).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Cannot load key backup form the cloud");
            }

            return null;
        }

        /// <summary>
        /// Decrypts the blob with the local key whose hash matches, deserializes the system key and
        /// records the backup's creation time as LastKeyBackup. On any failure it logs and returns
        /// an empty SysKey instead of null or an exception.
        /// </summary>
        public SysKey DecryptBackupKeys(UserKeyBackupDTO result, List<string> backupKeys)
        {
            try
            {
                var matchingKey = GetMatchingBackupKey(backupKeys, result);

                var encryptedKey = AesGcmEncrypter.AesGcmDecrypt(result.SystemKeyBlob, matchingKey);
                var sysKey = JsonSerializer.Deserialize<SysKey>(Encoding.UTF8.GetString(encryptedKey));

                appStateService.LastKeyBackup = result.Created;
                return sysKey;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Cannot load key backup form the cloud");
            }
            return new SysKey();

        }

        public async Task DoCloudBackupAsync(SysKey systemKey, Guid systemId, bool force = false)
        {
            // Runs when no backup time is recorded yet or when forced. Each run appends a new key,
            // so the upload is encrypted with that fresh key.
            if (appStateService.LastKeyBackup == DateTime.MinValue || force) // do backup for first 
            {
                var backupKey = await CreateAndSaveBackupKeyAsync().ConfigureAwait(true);
                await StoreKeyBackupInCloudAsync(systemKey, systemId, backupKey).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Unlike DoCloudBackupAsync, this reuses the newest existing key and creates one only when
        /// none is stored.
        /// </summary>
        public async Task DoCloudBackupWithBackupKeyAsync(SysKey systemKey, Guid systemId)
        {
            var backupKey = await GetBackupKeyAsync().ConfigureAwait(true);
            if (backupKey == null || !backupKey.Any())
            {
                backupKey = await CreateAndSaveBackupKeyAsync().ConfigureAwait(true);
            }

            await StoreKeyBackupInCloudAsync(systemKey, systemId, backupKey).ConfigureAwait(true);
        }

        public async Task WriteKeyHashesToBackendAsync(SysKey systemKey, Guid systemId)
        {
            try
            {
                var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
                // Hashes are written only for the system the current user owns; for any other
                // system, and when the user is null, nothing happens.
                if (currentUser != null && currentUser.OwnSystemId == systemId)
                {
                    // The flag is reset before uploading and set again only after
                    // AddOrUpdateSystemKeysHashesAsync completes. A failed or skipped upload
                    // therefore leaves it false, so InitialWriteKeyHashesToBackendAsync will try
                    // again.
                    preferenceStorageService.SetPreference(PreferenceKeys.GetSystemHashesWrittenKey(systemId), false);
                    var hashes = BuildSystemHashes(systemId, systemKey);

                    if (hashes != null)
                    {
                        await SystemClient.AddOrUpdateSystemKeysHashesAsync(systemId, hashes).ConfigureAwait(true);
                        preferenceStorageService.SetPreference(PreferenceKeys.GetSystemHashesWrittenKey(systemId), true);
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Cannot store system key hahes in the cloud");
            }
        }

        /// <summary>
        /// Uploads only while the written flag for this system is false, so repeated calls stop
        /// after the first successful write.
        /// </summary>
        public async Task InitialWriteKeyHashesToBackendAsync(SysKey systemKey, Guid systemId)
        {
            // this code will also fail if network connection is not available...
            if (!preferenceStorageService.GetPreference(PreferenceKeys.GetSystemHashesWrittenKey(systemId), false))
            {
                await WriteKeyHashesToBackendAsync(systemKey, systemId).ConfigureAwait(true);
            }
        }

        private string GetPreferenceKey(Guid userId)
        {
            return PreferenceKeys.GetBackupKey(userId);
        }

        /// <summary>
        /// Hashes every key but sends only the first four; with fewer than four keys it returns
        /// null, and the caller then skips the upload.
        /// </summary>
        private SystemKeyHashesDto BuildSystemHashes(Guid systemId, SysKey sysKey)
        {
            var hashes = new List<string>();

            foreach (var key in sysKey.Keys)
            {
                hashes.Add(SystemKeyProvider.BuildBase64KeyHash(key));
            }

            if (hashes.Count >= 4)
            {
                return SystemKeyHashesDto.Create(systemId, hashes[0], hashes[1], hashes[2], hashes[3]);
            }
            else
            {
                logger.LogError("Alert: we done have the complete system keys fore");
                return null;
            }
        }

        public async Task<Token> CreateRecoveryTokenAsync(CancellationToken cancellationToken)
        {
             return await tokenManager.CreateRecoveryTokenAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> RecoveryTokenExistsAsync(CancellationToken cancellationToken)
        {
            // The second element of the returned tuple is discarded; only the model's recovery
            // token is inspected.
            var (model, _) = await stateSynchronizerProvider.ServiceClient.GetCurrentUserAsync(cancellationToken).ConfigureAwait(false);
            // True only when a token object with a non-null TokenId is present.
            return model.RecoveryToken?.TokenId != null;
        }
    }
}
