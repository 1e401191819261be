/*
 * Static helpers that read or replace the key table kept in the additional-data section of a blob
 * packed by EncrypterHelper, leaving its ciphertext and associated data untouched. The key table
 * is UTF-8 JSON of DataKeyTableEntryDto items. UpdateKeyTable accepts a new table only when it
 * shares at least one key hash with the old one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Enricher;
using callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.Encrypter;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    public static class CryptoEnricherBlobHelper
    {
        public static byte[] ReadKeyTable(byte[] data)
        {
            (_, _, _, byte[] dataKeyTableInBytes) = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);

            return dataKeyTableInBytes;
        }

        /// <summary>
        /// The new table is parsed first, so malformed JSON fails before the blob is read. The
        /// rebuilt blob keeps the original ciphertext and associated data and swaps only the
        /// key-table bytes.
        /// </summary>
        public static byte[] UpdateKeyTable(byte[] data, byte[] newKeyTable)
        {
            var newDataKeyTable = ParseDataKeyTableEntries(newKeyTable);

            (_, var encBuffer, var assDataBytes, var dataKeyTableInBytes) = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);

            CheckNewKeyTable(ParseDataKeyTableEntries(dataKeyTableInBytes), newDataKeyTable);
            return EncrypterHelper.BuildEncryptedData(encBuffer, newKeyTable, assDataBytes);
        }

        /// <summary>
        /// Deserializes the associated-data JSON itself from the raw bytes returned by the parser.
        /// </summary>
        public static DataEncryptedDTO ReadAssociateDataFromBlob(byte[] data)
        {

            (_, _, var assDataBytes, _) = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);

            DataEncryptedDTO dataParam = JsonConvert.DeserializeObject<DataEncryptedDTO>(Encoding.UTF8.GetString(assDataBytes));

            return dataParam;
        }
        
        public static IEnumerable<string> GetAllKeyHashes(byte[] data)
        {

            var parsingResult = EncrypterHelper.ParseEncryptedData<DataEncryptedDTO>(data);


            var dataKeyTable = ParseDataKeyTableEntries(parsingResult.Item4);

            return dataKeyTable.Select(kt => kt.KeyHash);
        }

        public static bool IsKeyInKeyTable(byte[] keyTableRaw, string keyHash)
        {
            return ParseDataKeyTableEntries(keyTableRaw).Find(kt => kt.KeyHash == keyHash) != null;
        }
        /// <summary>
        /// Despite the parameter name, the first argument goes straight to the string overload,
        /// which parses it as a raw key table rather than a packed blob. The hash bytes are
        /// compared through their Base64 text.
        /// </summary>
        public static bool IsKeyInKeyTable(byte[] data, byte[] keyHash)
        {
            var keyHashBase64 = Convert.ToBase64String(keyHash);
            return IsKeyInKeyTable(data, keyHashBase64);
        }
        
        
        public static List<DataKeyTableEntryDto> ParseDataKeyTableEntries(byte[] dataKeyTableInBytes)
        {
            return JsonConvert.DeserializeObject<List<DataKeyTableEntryDto>>(Encoding.UTF8.GetString(dataKeyTableInBytes));
        
        }
        
        
        /// <summary>
        /// Succeeds as soon as any old hash equals any new hash by ordinal comparison, so one
        /// surviving key is enough. No overlap, including an empty old or new table, raises
        /// EncKeyNoFoundException.
        /// </summary>
        public static void CheckNewKeyTable(List<DataKeyTableEntryDto> oldKeyTable, List<DataKeyTableEntryDto> newKeyTable)
        {
            foreach (var oldEntry in oldKeyTable)
            {
                foreach (var newEntry in newKeyTable)
                {
                    if (oldEntry.KeyHash.Equals(newEntry.KeyHash, StringComparison.Ordinal))
                    {
                        return;
                    }
                }
            }
            throw new EncKeyNoFoundException("We do not have a matching key in the new keytable");
        }
    }
}
