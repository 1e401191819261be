/*
 * Encrypts outgoing data with an AES blob encrypter, and on receipt decrypts it and screens out
 * stale and repeated messages. A received message passes only if its creation time is within
 * thirty seconds of the clock and the SHA-256 hash of its plaintext has not been seen in the last
 * ten minutes. Failures and exceptions are logged and yield null. The hash history is a static
 * list shared by every instance under a lock, and verifiyTimeStamp turns both checks off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using callerio.biOnyx.Shared.Models.DTO.Encrypter;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    public class Encrypter : AbstractDecorator
    {
        const int TenMinutesInSeconds = 10 * 60;
        const int ThirtySeconds = 30;
        /// <summary>
        /// Pairs of the Unix seconds when each message was recorded and the hash of its plaintext.
        /// Because the list is static, a message seen by one instance is refused by all the others
        /// for ten minutes.
        /// </summary>
        static readonly List<(long time, byte[] Data)> receivedPackges = new();

        readonly ILogger<Encrypter> logger;
        readonly AesBlobEncrypter aesBlobEncrypter;
        /// <summary>
        /// When false, any message that decrypts is accepted.
        /// </summary>
        readonly bool verifiyTimeStamp;

        public Encrypter(ICommunication connection, IEncryptionKeyProvider encyptionKeyFactory, IEncryptionDataProvider encyptionDataProvider, ILogger<Encrypter> logger, bool verifiyTimeStamp = true) : base(connection)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.verifiyTimeStamp = verifiyTimeStamp;
            aesBlobEncrypter = new(encyptionKeyFactory, encyptionDataProvider);
        }

        public override byte[] ProcessReceivedData(byte[] data)
        {
            // The additional data recovered from the blob is dropped here. A failed unwrap yields
            // a default tuple, so this returns null.
            return UnwrapData(data).Data;
        }

        (byte[] Data, byte[] AdditionalData) UnwrapData(byte[] data)
        {
            logger.LogDebug("Encrypter.ProcessReceivedData: handling {0} bytes", data == null ? "null" : data.Length.ToString());
            if (data == null)
            {
                logger.LogError($"Encrypter.ProcessReceivedData: Received null object -> return:null");
                // new() on a value tuple leaves both elements null, the same as default.
                return new();
            }

            try
            {
                // Any exception thrown while decrypting or checking is caught below and turned
                // into a null result.
                var (answer, addData, dataencrypted) = aesBlobEncrypter.Decrypt(data);

                // The time window is checked before the replay list, so a stale message is
                // rejected without its hash being recorded.
                if (!CheckTimstamp(dataencrypted.CreationTime))
                {
                    logger.LogError($"Encrypter.ProcessReceivedData: Create Time {dataencrypted.CreationTime} is no valid");
                    return default;
                }
                // Only the decrypted bytes are hashed, so identical plaintext arriving again
                // within ten minutes is refused even if its creation time differs.
                if (!CheckReceiverPackgesList(answer))
                {
                    logger.LogError($"Encrypter.ProcessReceivedData: Message has been sent before");
                    return default;
                }

                logger.LogInformation($"Encrypter.ProcessReceivedData: return:{answer.Length} bytes");
                return (answer, addData);
            }
            catch (Exception exception)
            {
                logger.LogError("Encrypter.ProcessReceivedData:  handling {0} bytes cause an Exception: {1}", data == null ? "null" : data.Length.ToString(), exception);
            }
            return default;
        }

        public override IEnumerable<byte[]> ProcessSendData(byte[] data)
        {
            // WrapData runs only when the result is enumerated, and a null input yields a single
            // null element.
            yield return WrapData(data);
        }

        byte[] WrapData(byte[] data, byte[] addData = default)
        {
            logger.LogDebug("Encrypter.ProcessSendData: handling {0} bytes", data == null ? "null" : data.Length.ToString());
            if (data == null)
            {
                logger.LogError($"Encrypter.ProcessSendData: Received null object -> return:null");
                return null;
            }
            // ProcessSendData never passes additional data, so every blob is encrypted with an
            // empty array.
            if(addData == default)
            {
                addData = Array.Empty<byte>();
            }

            var answer = aesBlobEncrypter.Encrypt(data, addData);

            logger.LogDebug($"Encrypter.ProcessSendData: return: {answer.Length} bytes [with header]");
            return answer;
        }

        bool CheckTimstamp(long since2000TimeStamp)
        {
            if (!verifiyTimeStamp)
                return true;

            // Adds the Unix time of 2000-01-01 UTC to the stamp, which turns seconds since 2000
            // into Unix seconds.
            long since2000ToUnixSecongsOffset = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds() + since2000TimeStamp;

            long timeNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Both comparisons are strict, so the stamp must be less than thirty seconds away in
            // either direction. For a stamp at 1000, a clock at 1029 passes and a clock at 1030
            // fails.
            if (since2000ToUnixSecongsOffset + ThirtySeconds > timeNow && timeNow + ThirtySeconds > since2000ToUnixSecongsOffset)
            {
                return true;
            }

            return false;
        }

        bool CheckReceiverPackgesList(byte[] rawData)
        {
            if (!verifiyTimeStamp)
                return true;

            var hashValueOfData = ComputeSha256Hash(rawData);
            var timeNow = DateTime.UtcNow;
            long unixTimeSecondsNow = new DateTimeOffset(timeNow).ToUnixTimeSeconds();

            lock (receivedPackges)
            {
                // Clear Old data from the list
                receivedPackges.RemoveAll(r => r.time < unixTimeSecondsNow - TenMinutesInSeconds);

                foreach (var (time, rawDataList) in receivedPackges)
                {
                    if (rawDataList.SequenceEqual(hashValueOfData))
                    {
                        return false;
                    }
                }

                // The hash is added inside the same lock as the search, so two threads cannot both
                // accept the same plaintext.
                receivedPackges.Add((unixTimeSecondsNow, hashValueOfData));
                return true;
            }
        }

        byte[] ComputeSha256Hash(byte[] rawData)
        {
            // Create a SHA256   
            using var sha256Hash = SHA256.Create();
            // ComputeHash - returns byte array  
            var bytes = sha256Hash.ComputeHash(rawData);
            var answer = new byte[bytes.Length];
            Array.Copy(bytes, answer, bytes.Length);
            return answer;
        }
    }
}
