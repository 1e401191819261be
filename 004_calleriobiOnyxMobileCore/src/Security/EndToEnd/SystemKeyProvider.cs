/*
 * Supplies a system's encryption keys by id or by hash while keeping them encrypted in memory.
 * InitKeyProviderAsync loads the key set from device storage, serialises it to JSON and seals it
 * with AES-GCM under a random 32-byte key created for each instance; every lookup decrypts and
 * deserialises a fresh copy. Lookups need a prior initialisation; before it, they throw
 * SystemKeyNotFoundException, return an empty list or return -1. Key hashes are SHA-256 digests of
 * the base64-decoded key bytes, which lets device records be matched to local keys without
 * exposing the keys themselves.
 */
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Shared.Encryption;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Security.EndToEnd
{
    public class SystemKeyProvider : callerio.biOnyx.Shared.Models.Encryption.IEncryptionKeyProvider
    {
        /// <summary>
        /// The constructor throws when this or the logger is null, even though both parameters have
        /// optional defaults.
        /// </summary>
        private readonly IGetSystemKeyOnDeviceService? getSystemKeyOnDeviceService;
        /// <summary>
        /// May be null. The parameterless InitKeyProviderAsync invokes it and reads
        /// CurrentSystemId.Value, so that overload needs both the factory and a current system id.
        /// </summary>
        private readonly Func<AppState.IAppStateService>? appState;
        private readonly ILogger<SystemKeyProvider> logger;
        /// <summary>
        /// The ciphertext of the key set. It is null until the first successful ProtectKey and is
        /// replaced on every later initialisation.
        /// </summary>
        private byte[]? systemKeys;
        private readonly byte[] memoryKey;

        public SystemKeyProvider(
            IGetSystemKeyOnDeviceService? getSystemKeyOnDeviceService = null,
            Func<AppState.IAppStateService>? appStateService = null,
            ILogger<SystemKeyProvider>? logger = null)
        {
            this.getSystemKeyOnDeviceService = getSystemKeyOnDeviceService ?? throw new ArgumentNullException(nameof(getSystemKeyOnDeviceService));
            this.appState = appStateService;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            systemKeys = null;
            // The memory key exists only in this instance, so ciphertext from one provider cannot
            // be opened by another, and nothing here stores the key anywhere else.
            memoryKey = new byte[32];
            RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider();
            rNGCryptoServiceProvider.GetBytes(memoryKey);
        }

        public async Task InitKeyProviderAsync()
        {
            var systemKeysJson = await getSystemKeyOnDeviceService.GetSystemKeyAsync(appState().CurrentSystemId.Value).ConfigureAwait(true);
            ProtectKey(systemKeysJson);
        }

        public async Task InitKeyProviderAsync(Guid systemId)
        {
            var systemKeysJson = await getSystemKeyOnDeviceService.GetSystemKeyAsync(systemId).ConfigureAwait(true);
            ProtectKey(systemKeysJson);
        }

        public bool AreEncryptionKeysLoaded()
        {
            return systemKeys != null;
        }

        private void ProtectKey(SysKey sysKeyFromStorage)
        {
            try
            {
                string serializedSystemKeyObject = JsonSerializer.Serialize(sysKeyFromStorage);
                var systemKeysAsChars = Encoding.UTF8.GetBytes(serializedSystemKeyObject);
                // systemKeys is assigned last, so a failure in any earlier step leaves the
                // previously loaded keys in place before the exception is rethrown.
                systemKeys = AesGcmEncrypter.AesGcmEncrypt(systemKeysAsChars, memoryKey);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot protect system encryption keys");
                throw;
            }
        }

        private SysKey UnprotectKey()
        {
            // Returning null here makes callers fall through to their not-found result instead of
            // throwing from this method.
            if (systemKeys == null)
            {
                logger.LogError("No system keys has been loaded in memory");
                return null;
            }
            try
            {
                var clearKeysData = AesGcmEncrypter.AesGcmDecrypt(systemKeys, memoryKey);
                var serializedKeys = Encoding.UTF8.GetString(clearKeysData);
                return JsonSerializer.Deserialize<SysKey>(serializedKeys);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot protect system encryption keys");
                throw;
            }
        }

        public IEnumerable<int> GetAllEncryptionsKey()
        {
            List<int> encryptionKeysId = new List<int>();
            SysKey sysKey = UnprotectKey();
            if (sysKey != null)
            {
                foreach (SysKeyDetail keyDetail in sysKey.Keys)
                {
                    encryptionKeysId.Add(keyDetail.KeyId);
                }
            }

            return encryptionKeysId;
        }

        /// <summary>
        /// Worked example: keys 5 (expired), 7 and 9 (both valid) give 7. If all three were
        /// expired, the loop would end on 9, the last entry. An empty or missing list throws.
        /// </summary>
        public int GetDefaultEncryptionKey()
        {
            SysKey sysKey = UnprotectKey();

            if (sysKey != null && sysKey.Keys != null && sysKey.Keys.Any())
            {
                SysKeyDetail defaultKeyDetail = sysKey.Keys[0];

                // The first not expired key is considered the default
                foreach (SysKeyDetail keyDetail in sysKey.Keys)
                {
                    if (IsNotExpired(keyDetail.ExpDate))
                    {
                        return keyDetail.KeyId;
                    }

                    // Not found a not expired key :( Taking the last one
                    defaultKeyDetail = keyDetail;
                }

                return defaultKeyDetail.KeyId;
            }
            throw new SystemKeyNotFoundException($"Cannot find any system key. Check if they have been loaded into the memory");
        }

        private bool IsNotExpired(string expiredDate)
        {
            // Both sides are compared as text, so ExpDate must use this same zero-padded layout
            // for text order to match time order. Current local time is used, and an equal string
            // counts as expired.
            string currentFormattedDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");

            return expiredDate.CompareTo(currentFormattedDate) > 0;
        }

        public byte[] GetEncryptionKey(int keyId)
        {
            SysKey sysKey = UnprotectKey();
            if (sysKey != null)
            {
                foreach (SysKeyDetail keyDetail in sysKey.Keys)
                {
                    if (keyDetail.KeyId == keyId)
                    {
                        // The first entry with a matching id wins. Key text that is not valid
                        // base64 makes FromBase64String throw FormatException.
                        return Convert.FromBase64String(keyDetail.Key);
                    }
                }
            }

            throw new SystemKeyNotFoundException($"Cannot find system key with ID: {keyId}");
        }

        public byte[] GetDecryptionKey(int keyId)
        {
            // Decryption uses the same symmetric key as encryption.
            return GetEncryptionKey(keyId);
        }

        public byte[] GetEncryptionKeyHash(int keyId)
        {
            SysKey sysKey = UnprotectKey();
            if (sysKey != null)
            {
                foreach (SysKeyDetail keyDetail in sysKey.Keys)
                {
                    if (keyDetail.KeyId == keyId)
                    {
                        return buildKeyHash(keyDetail);
                    }
                }
            }

            throw new SystemKeyNotFoundException($"Cannot find system key with ID: {keyId}");
        }

        /// <summary>
        /// Static, so a hash can be computed from a key detail without a loaded provider. The
        /// string matches GetEncryptionKeyHashBase64 for the same key.
        /// </summary>
        public static string BuildBase64KeyHash(SysKeyDetail sysKey)
        {
            return Convert.ToBase64String(buildKeyHash(sysKey));
        }

        private static byte[] buildKeyHash(SysKeyDetail sysKey)
        {
            using (SHA256 mySHA256 = SHA256.Create())
            {
                byte[] keyData = Convert.FromBase64String(sysKey.Key);
                byte[] keyHash = mySHA256.ComputeHash(keyData);
                // The full 32-byte SHA-256 digest is copied into a new array without being
                // shortened.
                byte[] keyHash128Bits = new byte[keyHash.Length];
                Array.Copy(keyHash, keyHash128Bits, keyHash.Length);
                return keyHash128Bits;
            }
        }

        public string GetEncryptionKeyHashBase64(int keyId)
        {
            return Convert.ToBase64String(GetEncryptionKeyHash(keyId));
        }

        public async Task<bool> HasSystemKeyForDeviceAsync(callerio.biOnyx.Shared.Models.DTO.Device.DeviceInformationDTO deviceInformation)
        {
            // Reloads the keys for the current system on every call, replacing any keys that were
            // loaded for another system id.
            await InitKeyProviderAsync().ConfigureAwait(true);

            if (deviceInformation.SysKeyHashes != null && deviceInformation.SysKeyHashes.Any())
            {
                foreach (int kid in GetAllEncryptionsKey())
                {
                    string keyHashBase64 = GetEncryptionKeyHashBase64(kid);
                    // One local key whose hash appears in the device's list is enough to return
                    // true.
                    if (deviceInformation.SysKeyHashes.Contains(keyHashBase64))
                    {
                        return true;
                    }
                }

                logger.LogError("Alert: we done have the system key for device [" + deviceInformation.AnonymDeviceId + "]");
                return false;
            }

            // No encrypted column on device information (like during onbroding)
            return true;
        }

        /// <summary>
        /// Returns the same fixed value whatever keys are loaded.
        /// </summary>
        public DataKeyType GetDataKeyType()
        {
            return DataKeyType.PlainTextOnlyForTesting;
        }

        public int GetKeyIdForHash(string keyHash)
        {
            SysKey sysKey = UnprotectKey();
            if (sysKey != null)
            {
                foreach (SysKeyDetail keyDetail in sysKey.Keys)
                {
                    string hash = Convert.ToBase64String(buildKeyHash(keyDetail));
                    // The hash of each entry is rebuilt on every call and compared ordinally. -1
                    // means there was no match or no keys were loaded.
                    if (hash.Equals(keyHash, StringComparison.Ordinal))
                    {
                        return keyDetail.KeyId;
                    }
                }
            }

            return -1;
        }
    }
}
