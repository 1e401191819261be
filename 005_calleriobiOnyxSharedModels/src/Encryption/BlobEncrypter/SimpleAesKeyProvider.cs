/*
 * Serves one in-memory AES key as both the encryption and the decryption key under the fixed id 1,
 * ignoring every key id passed in. Its hash is SHA-256 of the raw key bytes, and GetKeyIdForHash
 * compares that hash in Base64 form. The async initialization members throw, and the device key
 * check always reports false.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    public class SimpleAesKeyProvider : IEncryptionKeyProvider
    {
        private const int OnlyKeyID = 1;
        /// <summary>
        /// Holds the caller's array reference, so any later change the caller makes to that array
        /// changes both the key and its hash.
        /// </summary>
        private readonly byte[] aesKey;

        public DataKeyType GetDataKeyType()
        {
            return DataKeyType.AES;
        }

        public SimpleAesKeyProvider(byte[] key)
        {
            this.aesKey = key;
        }

        public IEnumerable<int> GetAllEncryptionsKey()
        {
            return new List<int> { OnlyKeyID };
        }

        public byte[] GetEncryptionKey(int keyId)
        {
            return this.aesKey;
        }

        public byte[] GetDecryptionKey(int keyId)
        {
            return this.aesKey;
        }

        public string GetEncryptionKeyHashBase64(int keyId)
        {
            return Convert.ToBase64String(this.GetEncryptionKeyHash(keyId));
        }

        public byte[] GetEncryptionKeyHash(int keyId)
        {
            using SHA256 sha256Hash = SHA256.Create();
            // Hashes the key bytes themselves, so providers with equal keys give equal hashes. A
            // key of any length yields 32 bytes, which are copied into a new array.
            var aesKeyHashParts = sha256Hash.ComputeHash(this.GetEncryptionKey(keyId));
            var aesKeyHash = new byte[aesKeyHashParts.Length];
            Array.Copy(aesKeyHashParts, aesKeyHash, aesKeyHashParts.Length);
            return aesKeyHash;
        }

        public int GetDefaultEncryptionKey()
        {
            return OnlyKeyID;
        }

        public System.Threading.Tasks.Task InitKeyProviderAsync()
        {
            throw new NotImplementedException();
        }

        public async System.Threading.Tasks.Task<bool> HasSystemKeyForDeviceAsync(DeviceInformationDTO deviceInformation)
        {
            // not used
            return await System.Threading.Tasks.Task.FromResult(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the exact Base64 text of the key's hash maps to 1; any other string, or null, gives
        /// -1.
        /// </summary>
        public int GetKeyIdForHash(string keyHash)
        {
            if (this.GetEncryptionKeyHashBase64(OnlyKeyID).Equals(keyHash, StringComparison.Ordinal))
            {
                return OnlyKeyID;
            }
            else
            {
                return -1;
            }
        }

        public System.Threading.Tasks.Task InitKeyProviderAsync(Guid systemId)
        {
            throw new NotImplementedException();
        }
    }
}
