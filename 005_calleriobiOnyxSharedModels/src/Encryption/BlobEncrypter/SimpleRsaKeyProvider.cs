/*
 * Serves one RSA key pair, or just a public key, under the fixed id 1, ignoring every key id
 * argument. The public key arrives as PEM text, which has its header and footer stripped and is
 * then Base64-decoded. The private key, when given, must already be bare Base64. The key hash is
 * SHA-256 over the decoded public key bytes, so blobs can be matched to this key even when only
 * the public half is held.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.CryptUtils;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    public class SimpleRsaKeyProvider : IEncryptionKeyProvider
    {
        private const int OnlyKeyID = 1;

        private readonly byte[] privateKey;
        private readonly byte[] publicKey;

        public SimpleRsaKeyProvider(string publicKeyString, string privateKeyString)
        {
            // key is in PEM format like: "-----BEGIN PUBLIC KEY-----\nMIIBI..."
            var cleanPublicKeyString = RsaEncrypter.RemovePemHeaderAndFooter(publicKeyString);
            this.publicKey = Convert.FromBase64String(cleanPublicKeyString);
            // Decodes the private key as given, with no PEM stripping, so a string that still has
            // its BEGIN and END lines makes FromBase64String throw FormatException.
            this.privateKey = Convert.FromBase64String(privateKeyString);
        }

        public SimpleRsaKeyProvider(string publicKeyString)
        {
            // key is in PEM format like: "-----BEGIN PUBLIC KEY-----\nMIIBI..."
            var cleanPublicKeyString = RsaEncrypter.RemovePemHeaderAndFooter(publicKeyString);
            this.publicKey = Convert.FromBase64String(cleanPublicKeyString);
            // In a public-only instance, GetDecryptionKey returns null, and only encryption and
            // hash matching have key material.
            this.privateKey = null;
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
            return this.publicKey;
        }

        public byte[] GetDecryptionKey(int keyId)
        {
            return this.privateKey;
        }

        public string GetEncryptionKeyHashBase64(int keyId)
        {
            return Convert.ToBase64String(this.GetEncryptionKeyHash(keyId));
        }

        public byte[] GetEncryptionKeyHash(int keyId)
        {
            using SHA256 sha256Hash = SHA256.Create();
            // Hashes the decoded public key bytes rather than the PEM text, producing 32 bytes
            // that are copied into a fresh array.
            var rsaKeyParts = sha256Hash.ComputeHash(this.GetEncryptionKey(keyId));
            var rsaKey = new byte[rsaKeyParts.Length];
            Array.Copy(rsaKeyParts, rsaKey, rsaKeyParts.Length);
            return rsaKey;
        }

        public int GetDefaultEncryptionKey()
        {
            return OnlyKeyID;
        }

        public System.Threading.Tasks.Task InitKeyProviderAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Compares Base64 text ordinally against the same value RsaBlobEncrypter stores as
        /// KeyHash. Any other string, or null, gives -1.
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
