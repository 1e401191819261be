/*
 * Exposes a single RSA public key, taken from a support key record, through the key provider
 * interface. Every key id argument is ignored: the id list and the default are both 1, and the
 * modulus and exponent come straight from the record. The key hash is SHA-256 over those two
 * strings joined together. Private-key and initialization members throw, and the device key check
 * always reports false.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Support;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    public class KeyVaultRsaProvider : IEncryptionKeyProvider
    {
        private const int OnlyKeyID = 1;

        private readonly SupportKeyDto supportKeyDto;

        public KeyVaultRsaProvider(SupportKeyDto supportKeyDto)
        {
            this.supportKeyDto = supportKeyDto;
        }

        public DataKeyType GetDataKeyType()
        {
            return DataKeyType.RSA;
        }

        public IEnumerable<int> GetAllEncryptionsKey()
        {
            return new List<int> { OnlyKeyID };
        }

        public byte[] GetEncryptionKey(int keyId)
        {
            // Returns the whole record serialized to JSON and encoded as UTF-8, so a caller gets
            // text rather than binary key material.
            var keyDtoStr = JsonConvert.SerializeObject(this.supportKeyDto);
            return Encoding.UTF8.GetBytes(keyDtoStr);
        }

        public string GetKeyModulus(int keyId)
        {
            return this.supportKeyDto.PubKey;
        }

        public string GetKeyExponent(int keyId)
        {
            return this.supportKeyDto.PubKeyExponent;
        }

        public byte[] GetDecryptionKey(int keyId)
        {
            throw new NotSupportedException();
        }

        public string GetEncryptionKeyHashBase64(int keyId)
        {
            return Convert.ToBase64String(this.GetEncryptionKeyHash(keyId));
        }

        public byte[] GetEncryptionKeyHash(int keyId)
        {
            using SHA256 sha256Hash = SHA256.Create();
            // Hashes the UTF-8 form of PubKey and PubKeyExponent joined with no separator. The
            // 32-byte result is copied into a fresh array before it is returned.
            var jwtRsaKeyParts = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(this.supportKeyDto.PubKey + this.supportKeyDto.PubKeyExponent));
            var jwtRsaKey = new byte[jwtRsaKeyParts.Length];
            Array.Copy(jwtRsaKeyParts, jwtRsaKey, jwtRsaKeyParts.Length);
            return jwtRsaKey;
        }

        public int GetDefaultEncryptionKey()
        {
            return OnlyKeyID;
        }

        public System.Threading.Tasks.Task InitKeyProviderAsync()
        {
            throw new NotImplementedException();
        }

        public int GetKeyIdForHash(string keyHash)
        {
            // Compares the Base64 text ordinally, so only the exact hash string maps to 1. Any
            // other string, including one differing only in case, or null gives -1.
            if (this.GetEncryptionKeyHashBase64(OnlyKeyID).Equals(keyHash, StringComparison.Ordinal))
            {
                return OnlyKeyID;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Completes with false without reading the device information.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> HasSystemKeyForDeviceAsync(DeviceInformationDTO deviceInformation)
        {
            // not used
            return await System.Threading.Tasks.Task.FromResult(false).ConfigureAwait(false);
        }

        public System.Threading.Tasks.Task InitKeyProviderAsync(Guid systemId)
        {
            throw new NotImplementedException();
        }
    }
}
