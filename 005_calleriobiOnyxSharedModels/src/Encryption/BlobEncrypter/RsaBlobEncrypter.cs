/*
 * Encrypts and decrypts blobs with RSA keys from a pluggable key provider, storing JSON associated
 * data (version 1, key hash and creation time) beside the ciphertext. Encryption always uses the
 * provider's default key id. Decryption parses the blob with EncrypterHelper and decodes the
 * stored Base64 key hash. It then scans the provider's key ids for an equal SHA hash and decrypts
 * with that id's decryption key. Missing fields, an unknown key and a null decryption result each
 * raise a different exception type.
 */
using System;
using System.Linq;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.Encrypter;
using Newtonsoft.Json;
using callerio.biOnyx.Shared.CryptUtils;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    /// <summary>
    /// Encapsulate RSA blob encrypter.
    /// It uses PCKS#1 keys.
    /// Format of encrypted blob is: JSON with version field.
    /// </summary>
    public class RsaBlobEncrypter : IBlobEncrypter
    {
        /// <summary>
        /// Any provider may be plugged in; encryption goes through its default key id, decryption
        /// through the key id matching the blob's key hash.
        /// </summary>
        private readonly IEncryptionKeyProvider encryptionKeyProvider;
        private readonly int defaultKeyId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RsaBlobEncrypter" /> class.
        /// </summary>
        /// <param name="encyptionKeyProvider">The key provider for RSA keys.</param>
        /// <exception cref="System.ArgumentNullException">encyptionKeyProvider</exception>
        public RsaBlobEncrypter(IEncryptionKeyProvider encyptionKeyProvider)
        {
            this.encryptionKeyProvider = encyptionKeyProvider ?? throw new ArgumentNullException(nameof(encyptionKeyProvider));
            // Read once here, so a later change to the provider's default does not affect this
            // encrypter.
            this.defaultKeyId = encyptionKeyProvider.GetDefaultEncryptionKey();
        }

        /// <summary>
        /// Encrypt blob
        /// </summary>
        public byte[] EncryptBlob(byte[] data)
        {
            var creationTime = EncrypterHelper.BuildCreationTime();
            // Encrypts with the raw bytes the provider returns as its key for the default id. With
            // SimpleRsaKeyProvider, these are the bytes decoded from the PEM body.
            var encryptedData = RsaEncrypter.RsaEncryptData(data, this.encryptionKeyProvider.GetEncryptionKey(this.defaultKeyId));

            return this.BuildEncryptedData(encryptedData, creationTime);
        }


        /// <summary>
        /// Decrypt blob
        /// </summary>
        public byte[] DecryptBlob(byte[] data)
        {
            var parsedData = EncrypterHelper.ParseEncryptedData<DataRsaEncryptedDTO>(data);
            var associatedDataDto = parsedData.dataParam;
            var encryptedData = parsedData.encryptedData;

            // Rejects a blob before any key lookup when its key hash is null or empty, or when no
            // ciphertext was parsed from it.
            if (string.IsNullOrEmpty(associatedDataDto.KeyHash) || encryptedData == null)
            {
                throw new ParsingBlobException("RsaBlobEncrypter.DecryptBlob: Parsing encrypted blob: parameter are missing to decrypt data blob");
            }

            // FromBase64String throws FormatException when the stored hash is not valid Base64.
            // The decoded bytes are what is compared, not the text.
            var keyHash = Convert.FromBase64String(associatedDataDto.KeyHash);
            // The hash check finds the key id the provider holds for this key; decryption below
            // uses that matched id.
            var keyId = this.GetEncryptionKeyFromHash(keyHash);
            if (keyId == -1)
            {
                throw new EncKeyNoFoundException("RsaBlobEncrypter.DecryptBlob: We do not have a key to decrypt");
            }

            // A null result from RsaDecryptData becomes NoResultException, so callers get an
            // exception and never a null array.
            var result = RsaEncrypter.RsaDecryptData(encryptedData, this.encryptionKeyProvider.GetDecryptionKey(keyId));
            if (result == null)
            {
                throw new NoResultException("RsaBlobEncrypter.DecryptBlob: cannot decrypt data, check key or encrypted data.");
            }

            return result;
        }

        /// <summary>
        /// Walks the provider's key ids in order and returns the first id whose hash bytes equal
        /// the given ones, recomputing each hash through the provider. For a single-key provider
        /// the list is just 1, so a match returns 1 and anything else returns -1.
        /// </summary>
        private int GetEncryptionKeyFromHash(byte[] keyHash)
        {
            foreach (var keyId in this.encryptionKeyProvider.GetAllEncryptionsKey())
            {
                var hash = this.encryptionKeyProvider.GetEncryptionKeyHash(keyId);
                if (keyHash.SequenceEqual(hash))
                {
                    return keyId;
                }
            }

            return -1;
        }

        private byte[] BuildEncryptedData(byte[] encryptedData, long creationTime)
        {
            byte[] associatedData = this.BuildAssociatedData(creationTime);
            return EncrypterHelper.BuildEncryptedData(encryptedData, Array.Empty<byte>(), associatedData);
        }

        private byte[] BuildAssociatedData(long creationTime)
        {
            // The hash written here is the same value that DecryptBlob later Base64-decodes and
            // matches in GetEncryptionKeyFromHash, which ties each blob to the key that produced
            // it.
            return this.BuildAssociatedData(creationTime, this.encryptionKeyProvider.GetEncryptionKeyHashBase64(this.defaultKeyId));
        }

        public byte[] BuildAssociatedData(long creationTime, string keyHash)
        {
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
        /// Runs DecryptBlob synchronously on the calling thread, so its exceptions are thrown from
        /// this call itself and are not stored in the returned task.
        /// </summary>
        public System.Threading.Tasks.Task<byte[]> DecryptBlobAsync(byte[] data)
        {
            return System.Threading.Tasks.Task.FromResult(this.DecryptBlob(data));
        }
    }
}
