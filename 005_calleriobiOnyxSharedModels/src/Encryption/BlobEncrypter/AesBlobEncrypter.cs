/*
 * Encrypts and decrypts byte blobs with AES-GCM. The key for each blob is derived by HKDF from a
 * provider-held master key, a random salt, a creation time, and purpose and device data from the
 * data provider. Encrypt derives the key, builds JSON associated data that names the salt, time,
 * device and master-key hash, encrypts, then packs everything through
 * EncrypterHelper.BuildEncryptedData. Decrypt reverses this: it parses the packed blob, finds the
 * master key whose hash the blob records, re-derives the key from values read back from the blob,
 * and lets AES-GCM verify the stored associated data. Every encryption uses the default key id
 * fixed at construction.
 */
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Encryption;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.Encrypter;
using callerio.biOnyx.Shared.Models.Encryption.Enricher;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    public class AesBlobEncrypter : IBlobEncrypter
    {
        private readonly IEncryptionKeyProvider encryptionKeyProvider;
        private readonly IEncryptionDataProvider encryptionDataProvider;
        /// <summary>
        /// Read from the provider once, in the constructor, so every blob this instance encrypts
        /// derives from this key and records this key's hash.
        /// </summary>
        private readonly int defaultKeyId;

        public AesBlobEncrypter(IEncryptionKeyProvider encyptionKeyProvider, IEncryptionDataProvider encyptionDataProvider)
        {
            this.encryptionKeyProvider = encyptionKeyProvider ?? throw new ArgumentNullException(nameof(encyptionKeyProvider));
            this.encryptionDataProvider = encyptionDataProvider ?? throw new ArgumentNullException(nameof(encyptionDataProvider));
            defaultKeyId = encyptionKeyProvider.GetDefaultEncryptionKey();
        }

        public byte[] EncryptBlob(byte[] data)
        {
            return Encrypt(data, null);
        }

        public byte[] Encrypt(byte[] data, byte[] addData)
        {
            // A null addData becomes empty, so the packed blob always has an additional-data
            // section, possibly of zero length.
            addData ??= Array.Empty<byte>();

            //cryptobase: CreateKdfSalt
            var creationTime = EncrypterHelper.BuildCreationTime();
            // A fresh 16-byte random salt per call means two encryptions of the same data under
            // the same master key use different derived keys.
            var salt = EncrypterHelper.GenerateKDFSalt();

            //cryptobase: createKeyDerivation
            var key = DeriveKey(encryptionKeyProvider.GetEncryptionKey(defaultKeyId), salt, creationTime, encryptionDataProvider.GetExtraKdfDataData(), encryptionDataProvider.GetDeviceId());

            //cryptobase: getEcnWithAssoctiatedData
            var associatedData = BuildAssociatedData(salt, creationTime);

            //cryptobase: getEcn
            var encryptedData = AesGcmEncrypter.AesGcmEncryptWithAssociatedText(data, key, associatedData);

            //cryptobase: formatAndStoreEcnData
            return BuildEncryptedData(encryptedData, salt, creationTime, addData);
        }

        public byte[] DecryptBlob(byte[] data)
        {
            return Decrypt(data).data;
        }

        /// <summary>
        /// Returns the plaintext, the blob's additional-data section unchanged, and the parsed
        /// associated-data header. The creation time, device id and extra KDF data come from the
        /// blob itself. Purpose and feature data inside DeriveKey come from this instance's data
        /// provider, so they must match the provider used when encrypting, or AES-GCM fails.
        /// </summary>
        public (byte[] data, byte[] addData, DataEncryptedDTO encParams) Decrypt(byte[] data)
        {

            //parse data
            (DataEncryptedDTO decodedData, byte[] encryptedData, byte[] assDataBytes, var addData) = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);

            // ParseEncryptedData returns a default DTO and null arrays when its length prefixes
            // are out of range; this check turns that case into a ParsingBlobException.
            if (decodedData.KdfSalt == null || string.IsNullOrEmpty(decodedData.KeyHash) || encryptedData == null)
            {
                throw new ParsingBlobException("AesBlobEncrypter.DecryptBlob: Parsing encrypted blob: parameter are missing to decrypt data blob");
            }

            //cryptobase: GetEncryptionKeyFromHash
            var encryptionKeyId = GetEncryptionKeyFromHash(Convert.FromBase64String(decodedData.KeyHash));

            // -1 is GetEncryptionKeyFromHash's signal that no provider key has the recorded hash.
            if (encryptionKeyId == -1)
            {
                throw new EncKeyNoFoundException("AesBlobEncrypter.DecryptBlob: We do not have a key to decrypt");
            }

            //cryptobase: createKeyDerivation
            var key = DeriveKey(encryptionKeyProvider.GetEncryptionKey(encryptionKeyId), Convert.FromBase64String(decodedData.KdfSalt), decodedData.CreationTime, decodedData.ExtraKdfData, decodedData.DeviceId);

            //cryptobase: decrypt
            var result = AesGcmEncrypter.AesGcmDecrypt(encryptedData, key, assDataBytes);

            // A null result means AES-GCM rejected the key, ciphertext or associated data; it is
            // raised as NoResultException rather than returned.
            if (result == null)
            {
                throw new NoResultException("AesBlobEncrypter.DecryptBlob: cannot decrypt data, check key or encrypted data.");
            }

            return (result, addData, decodedData);
        }

        /// <summary>
        /// The HKDF info input is two JSON-shaped strings joined static then dynamic, e.g.
        /// {"purposeType":N,"featureSpecificData":""}{"timestamp":T,"extraKdfData":"","deviceId":"D"}.
        /// Values are inserted as-is, so the derived key depends on their exact text. A null string
        /// interpolates as empty text, the same as an empty string.
        /// </summary>
        public byte[] DeriveKey(byte[] encryptionKey, byte[] salt, long timeStamp, string extraKdfData, string deviceId)
        {
            var staticData = encryptionDataProvider.GetStaticData();
            string staticKDFData = $"{{\"purposeType\":{(int)staticData.PurposeType},\"featureSpecificData\":\"{staticData.FeatureSpecificData}\"}}";
            string dynamicKDFData = $"{{\"timestamp\":{timeStamp},\"extraKdfData\":\"{extraKdfData}\",\"deviceId\":\"{deviceId}\"}}";
            string data = staticKDFData + dynamicKDFData;
            byte[] dataToHash = Encoding.UTF8.GetBytes(data);
            //hkdf
            return Hkdf.DeriveKey(encryptionKey, salt, dataToHash);
        }

        /// <summary>
        /// Linear scan comparing raw hash bytes against each known key's hash; the first match wins
        /// and -1 means none matched.
        /// </summary>
        private int GetEncryptionKeyFromHash(byte[] keyHash)
        {
            var keyIds = encryptionKeyProvider.GetAllEncryptionsKey();
            foreach (var keyId in keyIds)
            {
                var hash = encryptionKeyProvider.GetEncryptionKeyHash(keyId);
                if (keyHash.SequenceEqual(hash))
                {
                    return keyId;
                }
            }

            return -1;
        }

        /// <summary>
        /// Rebuilds the associated data from salt and time instead of taking it as a parameter. The
        /// stored header therefore matches the bytes Encrypt gave to AES-GCM only while the device
        /// id, extra data and default key stay the same between the two calls.
        /// </summary>
        public byte[] BuildEncryptedData(byte[] encryptedData, byte[] salt, long creationTime, byte[] addData)
        {
            byte[] assDataBytes = BuildAssociatedData(salt, creationTime);
            byte[] aesGcmRawData = EncrypterHelper.BuildEncryptedData(encryptedData, addData, assDataBytes);
            return aesGcmRawData;
        }

        private byte[] BuildAssociatedData(byte[] salt, long creationTime)
        {
            return BuildAssociatedData(salt, creationTime, encryptionKeyProvider.GetEncryptionKeyHashBase64(defaultKeyId));
        }

        /// <summary>
        /// Lets a caller set the key hash explicitly. Newtonsoft writes null provider values as
        /// JSON null, so the exact bytes differ between a null and an empty device id even though
        /// DeriveKey treats them alike.
        /// </summary>
        public byte[] BuildAssociatedData(byte[] salt, long creationTime, string keyHash)
        {
            var dataParam = new DataEncryptedDTO
            {
                KeyHash = keyHash,
                KdfSalt = Convert.ToBase64String(salt),
                DeviceId = encryptionDataProvider.GetDeviceId(),
                ExtraKdfData = encryptionDataProvider.GetExtraKdfDataData(),
                CreationTime = creationTime,
            };

            var dataParamString = JsonConvert.SerializeObject(dataParam);

            return Encoding.UTF8.GetBytes(dataParamString);
        }

        public string GetEncryptingKeyHash()
        {
            return encryptionKeyProvider.GetEncryptionKeyHashBase64(defaultKeyId);
        }

        public DataKeyType GetEncryptingKeyType()
        {
            return DataKeyType.AES;
        }
        /// <summary>
        /// Completes synchronously: decryption runs on the calling thread before the
        /// already-finished task is returned.
        /// </summary>
        public Task<byte[]> DecryptBlobAsync(byte[] data)
        {
            return Task.FromResult(DecryptBlob(data));
        }
    }
}
