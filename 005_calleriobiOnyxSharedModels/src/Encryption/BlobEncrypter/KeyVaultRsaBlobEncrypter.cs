/*
 * Encrypts blobs with an RSA public key, given as modulus and exponent text from a support key
 * record, and wraps the result with JSON associated data. The constructor builds a
 * KeyVaultRsaProvider and reads its default key id once. Encryption stamps a creation time and
 * RSA-encrypts with that key. It then passes the ciphertext and the JSON (version 1, key hash and
 * time) to EncrypterHelper. Decryption is not available, and both decrypt methods throw.
 */
using System;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.Encrypter;
using callerio.biOnyx.Shared.Models.DTO.Support;
using Newtonsoft.Json;
using callerio.biOnyx.Shared.CryptUtils;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    /// <summary>
    /// Encapsulate RSA blob encrypter.
    /// It uses key from the keyvault.
    /// Format of encrypted blob is: JSON with version field.
    /// </summary>
    public class KeyVaultRsaBlobEncrypter : IBlobEncrypter
    {
        private readonly KeyVaultRsaProvider encryptionKeyProvider;
        private readonly int defaultKeyId;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyVaultRsaBlobEncrypter" /> class.
        /// </summary>
        /// <param name="supportKeyDto">The support key data transfer object.</param>
        public KeyVaultRsaBlobEncrypter(SupportKeyDto supportKeyDto)
        {
            this.encryptionKeyProvider = new KeyVaultRsaProvider(supportKeyDto);
            // Fixed for the encrypter's lifetime, and with KeyVaultRsaProvider it is always 1.
            this.defaultKeyId = this.encryptionKeyProvider.GetDefaultEncryptionKey();
        }

        /// <summary>
        /// Encrypt blob
        /// </summary>
        public byte[] EncryptBlob(byte[] data)
        {
            var creationTime = EncrypterHelper.BuildCreationTime();
            // Passes the modulus and exponent strings. The provider's GetEncryptionKey would
            // instead return the whole support key record as JSON.
            var encryptedData = RsaEncrypter.RsaEncryptData(data, encryptionKeyProvider.GetKeyModulus(defaultKeyId), encryptionKeyProvider.GetKeyExponent(defaultKeyId));

            return this.BuildEncryptedData(encryptedData, creationTime);
        }

        /// <summary>
        /// Decrypt blob
        /// </summary>
        public byte[] DecryptBlob(byte[] data)
        {
            // Throws NotSupportedException; the provider behind this encrypter also throws when
            // asked for a decryption key.
            throw new NotSupportedException();
        }

        private byte[] BuildEncryptedData(byte[] encryptedData, long creationTime)
        {
            byte[] associatedData = this.BuildAssociatedData(creationTime);
            // An empty byte array fills the second argument, and the key hash and creation time
            // travel only in the associated data.
            return EncrypterHelper.BuildEncryptedData(encryptedData, Array.Empty<byte>(), associatedData);
        }

        private byte[] BuildAssociatedData(long creationTime)
        {
            // The hash is the Base64 text of SHA-256 over the public key and exponent strings
            // joined together, so a reader can tie the blob to this key.
            return this.BuildAssociatedData(creationTime, this.encryptionKeyProvider.GetEncryptionKeyHashBase64(this.defaultKeyId));
        }

        /// <summary>
        /// Build associated data
        /// </summary>
        public byte[] BuildAssociatedData(long creationTime, string keyHash)
        {
            // Public so callers can build the same JSON for any time and hash; Version is always
            // written as 1.
            string associatedDataJson = JsonConvert.SerializeObject(new DataRsaEncryptedDTO
            {
                Version = 1,
                KeyHash = keyHash,
                CreationTime = creationTime,
            });

            return Encoding.UTF8.GetBytes(associatedDataJson);
        }

        public string GetEncryptingKeyHash()
        {
            return this.encryptionKeyProvider.GetEncryptionKeyHashBase64(this.defaultKeyId);
        }

        public DataKeyType GetEncryptingKeyType()
        {
            return DataKeyType.RSA;
        }

        /// <summary>
        /// Throws NotImplementedException rather than the NotSupportedException of the synchronous
        /// method, so a caller catching one type will not catch the other.
        /// </summary>
        public System.Threading.Tasks.Task<byte[]> DecryptBlobAsync(byte[] data)
        {
            throw new NotImplementedException();
        }
    }
}
