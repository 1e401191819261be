/*
 * Envelope encryption: each blob's data is encrypted with AES-GCM under a fresh random data key,
 * and that key is wrapped by one or more IBlobEncrypter instances. The wrapped keys form a JSON
 * key table stored in the blob's additional-data section. Decryption parses the blob, picks the
 * first table entry whose key hash the key provider recognises, unwraps the data key with an
 * encrypter matching the entry's key type, then decrypts the payload. AddKeyToBlob and
 * AddKeyToKeyTable unwrap the data key the same way and append an entry wrapped by another
 * encrypter, leaving the ciphertext unchanged. The parsed table lives in an instance field that
 * each public method overwrites before use.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using callerio.biOnyx.Shared.Encryption;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Enricher;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.Encrypter;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.Encryption.Enricher
{
    public class CryptoEnricher
    {
        
        private readonly ILogger<CryptoEnricher> logger;
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        private readonly IEncryptionDataProvider encryptionDataProvider;
        /// <summary>
        /// Set by ParseDataKeyTable and read by FindKeyInKeyTable and UpdateDataKeyTable. It
        /// reflects only the table of the most recent call, and calls that overlap on one instance
        /// share it.
        /// </summary>
        private List<DataKeyTableEntryDto> keyTable;

        /// <summary>
        /// Wraps new data keys in CreateBlob and unwraps table entries whose KeyType equals its own
        /// type.
        /// </summary>
        private readonly IBlobEncrypter defaultKeyBlobEncrypter;

        public CryptoEnricher(IEncryptionKeyProvider encyptionKeyFactory, IEncryptionDataProvider encyptionDataProvider, ILogger<CryptoEnricher> logger)
        {
            this.encryptionKeyFactory = encyptionKeyFactory ?? throw new ArgumentNullException(nameof(encyptionKeyFactory));
            this.encryptionDataProvider = encyptionDataProvider ?? throw new ArgumentNullException(nameof(encyptionDataProvider));
            // The default wrapper is chosen once here; DecryptDEK uses it when the chosen table
            // entry records the same KeyType.
            if (encryptionKeyFactory.GetDataKeyType() == DataKeyType.AES)
            {
                defaultKeyBlobEncrypter = new AesBlobEncrypter(encyptionKeyFactory, encyptionDataProvider);
            }
            else
            {
                defaultKeyBlobEncrypter = new RsaBlobEncrypter(encyptionKeyFactory);
            }
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));;
        }
        
        /// <summary>
        /// Lets a caller supply the wrapping encrypter directly instead of choosing one from the
        /// provider's key type.
        /// </summary>
        public CryptoEnricher(IEncryptionKeyProvider encyptionKeyFactory, IEncryptionDataProvider encyptionDataProvider, IBlobEncrypter blobEncrypter, ILogger<CryptoEnricher> logger)
        {
            this.encryptionKeyFactory = encyptionKeyFactory ?? throw new ArgumentNullException(nameof(encyptionKeyFactory));
            this.encryptionDataProvider = encyptionDataProvider ?? throw new ArgumentNullException(nameof(encyptionDataProvider));
            this.defaultKeyBlobEncrypter = blobEncrypter ?? throw new ArgumentNullException(nameof(blobEncrypter));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));;
        }


        /// <summary>
        /// The associated data built here is both fed to AES-GCM and stored in the blob, so
        /// decryption reads back exactly the bytes that were authenticated. The new key table holds
        /// a single entry wrapped by the default encrypter.
        /// </summary>
        public byte[] CreateBlob(byte[] data)
        {
            try
            {
                 // Carries the device and extra KDF data but an empty key hash and salt and a zero
                 // time, since the data key is random rather than derived.
                 var tempKeyRawAssData = BuildAssociatedDataForTempKey();


                var docKey = GenerateKey();


                var keyTableRaw = BuildNewDataKeyTable(docKey);

                var result = EncrypterHelper.BuildEncryptedData(AesGcmEncrypter.AesGcmEncryptWithAssociatedText(data, docKey, tempKeyRawAssData), keyTableRaw, tempKeyRawAssData);

                return result;
            }
            catch (Exception ex)
            {
                // Only the input size is logged; the exception is then rethrown unchanged.
                logger.LogError(ex, String.Format("CryptoEnricherBase.CreateBlob  handling {0} bytes cause an Exception", data == null ? "null" : data.Length.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Unlike AesBlobEncrypter, a failed AES-GCM decryption here is logged and returned as null
        /// rather than thrown. Having no usable key still throws EncKeyNoFoundException.
        /// </summary>
        public byte[] DecryptBlob(byte[] data)
        {
            try
            {
                //get prams and parse key table
                (DataEncryptedDTO dataParam, byte[] encBuffer, byte[] assDataBytes, byte[] dataKeyTableInBytes) = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);
                ParseDataKeyTable(dataKeyTableInBytes);
                //find best key
                var bestDataKeyTableEntry = FindKeyInKeyTable();
                // Unwraps with the wrapper matching the KeyType the entry records.
                var tempKey = DecryptDEK(bestDataKeyTableEntry);

                var res = AesGcmEncrypter.AesGcmDecrypt(encBuffer, tempKey, assDataBytes);

                if (res == null)
                {
                    logger.LogError("CryptoEnricherBase.DecryptBlob: Cannot find decrypt data -> return:null");
                    return null;
                }

                return res;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, String.Format("CryptoEnricherBase.DecryptBlob:  handling {0} bytes cause an Exception", data == null ? "null" : data.Length.ToString()));
                throw;
            }
        }
        
        /// <summary>
        /// Same steps as DecryptBlob, except the data key is unwrapped through DecryptBlobAsync.
        /// ConfigureAwait(false) keeps the continuation off any captured context.
        /// </summary>
        public async System.Threading.Tasks.Task<byte[]> DecryptBlobAsync(byte[] data)
        {
            try
            {
                //get prams and parse key table
                (DataEncryptedDTO dataParam, byte[] encBuffer, byte[] assDataBytes, byte[] dataKeyTableInBytes) = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);
                ParseDataKeyTable(dataKeyTableInBytes);
                //find best key
                var bestDataKeyTableEntry = FindKeyInKeyTable();
                var tempKey = await DecryptDEKAsync(bestDataKeyTableEntry).ConfigureAwait(false);
               
                var res = AesGcmEncrypter.AesGcmDecrypt(encBuffer, tempKey, assDataBytes);

                if (res == null)
                {
                    logger.LogError("CryptoEnricherBase.DecryptBlob: Cannot find decrypt data -> return:null");
                    return null;
                }
                return res;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"CryptoEnricherBase.DecryptBlob:  handling {(data == null ? "null" : data.Length.ToString())} bytes cause an Exception");
                throw;
            }
        }

        /// <summary>
        /// Gives another key access to an existing blob. The data key is unwrapped with a key this
        /// instance holds, rewrapped by keyBlobEncrypter and appended to the table; the ciphertext
        /// and associated data are copied unchanged into the rebuilt blob.
        /// </summary>
        public byte[] AddKeyToBlob(byte[] data, IBlobEncrypter keyBlobEncrypter)
        {
            try
            {
                (DataEncryptedDTO dataParam, byte[] encBuffer, byte[] assDataBytes, byte[] dataKeyTableInBytes) = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);

                ParseDataKeyTable(dataKeyTableInBytes);

                //find best key
                var bestDataKeyTableEntry = FindKeyInKeyTable();

                //decrypt temp key
                var tempKey = DecryptDEK(bestDataKeyTableEntry);

                // The new entry is appended without checking for an existing entry with the same
                // hash, so adding the same encrypter twice yields two entries.
                var dataKeyTableNew = UpdateDataKeyTable(tempKey, keyBlobEncrypter);

                return EncrypterHelper.BuildEncryptedData(encBuffer, dataKeyTableNew, assDataBytes);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, String.Format("CryptoEnricherBase.AddKeyToBlob:  handling {0} bytes cause an Exception", data == null ? "null" : data.Length.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Works on a bare key table rather than a packed blob and returns the extended table
        /// bytes. Because the old entries are kept, the result passes the overlap check in
        /// CryptoEnricherBlobHelper.UpdateKeyTable.
        /// </summary>
        public byte[] AddKeyToKeyTable(byte[] keyTableRaw, IBlobEncrypter keyBlobEncrypter)
        {
            try
            {
                //parse key table
                ParseDataKeyTable(keyTableRaw);

                //find best key
                var bestDataKeyTableEntry = FindKeyInKeyTable();

                //decrypt temp key
                var tempKey = DecryptDEK(bestDataKeyTableEntry);

                return UpdateDataKeyTable(tempKey, keyBlobEncrypter);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, String.Format("CryptoEnricherBase.AddKeyToKeyTable:  handling {0} bytes cause an Exception", keyTableRaw == null ? "null" : keyTableRaw.Length.ToString()));
                throw;
            }
        }

        /// <summary>
        /// The data key is the random key generated by a new Aes instance, read before the instance
        /// is disposed.
        /// </summary>
        private byte[] GenerateKey()
        {
            using (var aesAlg = Aes.Create())
            {
                return aesAlg.Key;
            }
        }


        private void ParseDataKeyTable(byte[] dataKeyTableInBytes)
        {
            keyTable = CryptoEnricherBlobHelper.ParseDataKeyTableEntries(dataKeyTableInBytes);
        }

        /// <summary>
        /// Order matters: the first entry whose hash the provider maps to a non-negative key id is
        /// used, even if later entries would also match. If none match, EncKeyNoFoundException is
        /// thrown.
        /// </summary>
        private DataKeyTableEntryDto FindKeyInKeyTable()
        {
            foreach (DataKeyTableEntryDto entry in keyTable)
            {
                if (encryptionKeyFactory.GetKeyIdForHash(entry.KeyHash) >= 0)
                {
                    return entry;
                }
            }
            throw new EncKeyNoFoundException("We do not have a key to decrypt");
        }

        private byte[] DecryptDEK(DataKeyTableEntryDto entry)
        {
            byte[] data = Convert.FromBase64String(entry.EncDataKey);
            return GetBlobEncrypterForEntry(entry).DecryptBlob(data);
        }

        /// <summary>
        /// Reuses the default encrypter when the types match. Otherwise it builds a new AES or RSA
        /// encrypter on the same providers, treating any type other than AES as RSA.
        /// </summary>
        private IBlobEncrypter GetBlobEncrypterForEntry(DataKeyTableEntryDto entry)
        {
            if (Equals(entry.KeyType, defaultKeyBlobEncrypter.GetEncryptingKeyType()))
            {
                return defaultKeyBlobEncrypter;
            }
            if (Equals(entry.KeyType, DataKeyType.AES))
            {
                return new AesBlobEncrypter(encryptionKeyFactory, encryptionDataProvider);
            }
            return new RsaBlobEncrypter(encryptionKeyFactory);
        }

        private async System.Threading.Tasks.Task<byte[]> DecryptDEKAsync(DataKeyTableEntryDto entry)
        {
            byte[] data = Convert.FromBase64String(entry.EncDataKey);
            return await GetBlobEncrypterForEntry(entry).DecryptBlobAsync(data).ConfigureAwait(false);
        }


        /// <summary>
        /// Adds to the shared keyTable field in place before serialising it, so the field
        /// afterwards includes the new entry.
        /// </summary>
        private byte[] UpdateDataKeyTable(byte[] tempKey, IBlobEncrypter blobEncrypter)
        {
            var entry = BuildNewDataKeyTableEntry(tempKey, blobEncrypter);
            keyTable.Add(entry);
            string dataKeyTable = JsonConvert.SerializeObject(keyTable);
            return System.Text.Encoding.UTF8.GetBytes(dataKeyTable);
        }

        private byte[] BuildNewDataKeyTable(byte[] tempKey)
        {
            var entry = BuildNewDataKeyTableEntry(tempKey, defaultKeyBlobEncrypter);
            var newKeyTable = new List<DataKeyTableEntryDto> { entry };
            string dataKeyTable = JsonConvert.SerializeObject(newKeyTable);
            return System.Text.Encoding.UTF8.GetBytes(dataKeyTable);
        }
#pragma warning disable
        /// <summary>
        /// Each entry records the wrapping key's hash and type, so FindKeyInKeyTable and
        /// GetBlobEncrypterForEntry can later pick the matching key and encrypter. The wrapped data
        /// key is stored as Base64.
        /// </summary>
        private DataKeyTableEntryDto BuildNewDataKeyTableEntry(byte[] tempKey, IBlobEncrypter blobEncrypter)
        {
            var encTempKey = blobEncrypter.EncryptBlob(tempKey);

            return new DataKeyTableEntryDto
            {
                KeyHash = blobEncrypter.GetEncryptingKeyHash(),
                KeyType = blobEncrypter.GetEncryptingKeyType(),
                EncDataKey = Convert.ToBase64String(encTempKey),
            };
        }
#pragma warning restore
        private byte[] BuildAssociatedDataForTempKey()
        {
            var dataParam = new DataEncryptedDTO
            {
                KeyHash = "",
                KdfSalt = "",
                DeviceId = encryptionDataProvider.GetDeviceId(),
                ExtraKdfData = encryptionDataProvider.GetExtraKdfDataData(),
                CreationTime = 0,
            };

            var dataParamString = JsonConvert.SerializeObject(dataParam);

            return System.Text.Encoding.UTF8.GetBytes(dataParamString);
        }
    }
}
