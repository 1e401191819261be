/*
 * Packs and unpacks the blob layout shared by the encrypters, in this order: a 2-byte big-endian
 * meta length, a 2-byte additional-data length, the additional data, the associated-data JSON,
 * then the ciphertext. It also supplies the creation-time stamp and the random KDF salt used when
 * encrypting.
 */
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using static BinaryEncoding.Binary;

namespace callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter
{
    public static class EncrypterHelper
    {

        /// <summary>
        /// Counts seconds from the fixed UTC epoch built on the next line, not from the Unix epoch,
        /// so stored times are smaller than Unix timestamps.
        /// </summary>
        public static long BuildCreationTime()
        {
            long now = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            long startOfUnixTimeForBiOnyx = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
            return now - startOfUnixTimeForBiOnyx;
        }

        public static byte[] BuildEncryptedData(byte[] encryptedData, byte[] addData, byte[] assDataBytes)
        {
            int addLength = addData == null ? 0 : addData.Length;
            // Example: 100 bytes of associated data, 30 of additional data and 50 of ciphertext
            // give metaLength 2+100+30=132 and a buffer of 132+2+50=184 bytes. The leading 2-byte
            // field is not counted in metaLength, and both lengths are written through a short
            // cast.
            int metaLength = 2 + assDataBytes.Length + addLength; /* AId + size of associated data + size of additional data */
            byte[] buffer = new byte[metaLength + 2 + encryptedData.Length];
            int offset = 0;


            /* Meta Data */
            BigEndian.Set((short)(metaLength), buffer, offset);
            offset += 2;
            BigEndian.Set((short)(addLength), buffer, offset);
            offset += 2;
            if (addData != null)
            {
                Array.Copy(addData, 0, buffer, offset, addLength);
            }
            offset += addLength;
            Array.Copy(assDataBytes, 0, buffer, offset, assDataBytes.Length);
            offset += assDataBytes.Length;


            /* Encrypted Data */
            Array.Copy(encryptedData, 0, buffer, offset, encryptedData.Length);
            return buffer;
        }

        /// <summary>
        /// Reverses BuildEncryptedData. With the example above it reads 132 and 30, copies 30 bytes
        /// of additional data, 132-30-2=100 bytes of associated data, and 184-132-2=50 bytes of
        /// ciphertext.
        /// </summary>
        public static (T dataParam, byte[] encryptedData, byte[] assDataBytes, byte[] addData) ParseEncryptedData<T>(byte[] encRawData)
        {
            byte[] decipheredBufferAll = encRawData;
            int offset = 0;
            int metaLength = BigEndian.GetInt16(decipheredBufferAll, offset);
            offset += 2;

            // Out-of-range lengths, including negative values read from the signed 16-bit fields,
            // return a fresh T and null arrays instead of throwing; callers detect the nulls.
            if (metaLength >= encRawData.Length || metaLength < 0)
            {
                return (Activator.CreateInstance<T>(), null, null, null);
            }


            int addLength = BigEndian.GetInt16(decipheredBufferAll, offset);

            offset += 2;

            if (addLength > metaLength || addLength < 0)
            {
                return (Activator.CreateInstance<T>(), null, null, null);
            }

            byte[] addData = new byte[addLength];
            Array.Copy(decipheredBufferAll, offset, addData, 0, addLength);
            offset += addLength;

            int assDataLength = metaLength - addLength - 2;
            byte[] assDataBytes = new byte[assDataLength];
            Array.Copy(decipheredBufferAll, offset, assDataBytes, 0, assDataLength);
            offset += assDataLength;

            int encLength = decipheredBufferAll.Length - metaLength - 2;
            byte[] encryptedData = new byte[encLength];
            Array.Copy(decipheredBufferAll, offset, encryptedData, 0, encLength);


            return (dataParam: JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(assDataBytes)), encryptedData: encryptedData, assDataBytes: assDataBytes, addData: addData);
        }

        /// <summary>
        /// Fills a 16-byte salt from the cryptographic random number generator.
        /// </summary>
        public static byte[] GenerateKDFSalt()
        {
            byte[] salt = new byte[16];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(salt);
                return salt;
            }
        }
    }
}
