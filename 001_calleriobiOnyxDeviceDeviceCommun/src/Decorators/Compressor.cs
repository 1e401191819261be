/*
 * Wraps outgoing bytes in a compression header followed by a body that may be LZ4-compressed, and
 * unwraps such frames on receipt. On send, CompressionHeader.Create picks the method from the
 * input length, the body is compressed to match, and one frame is yielded. On receipt, the header
 * is read and the bytes after it are decompressed. Null is returned whenever the declared
 * uncompressed length is implausible or does not match the result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Device.DeviceCommunication.Utils;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    public class Compressor : AbstractDecorator
    {
        // An LZ4 block cannot expand to more than 255 times its compressed size.
        const long MaxLz4ExpansionRatio = 255;

        readonly ILogger<Compressor> logger;

        public Compressor(ICommunication connection, ILogger<Compressor> logger) : base(connection)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override byte[] ProcessReceivedData(byte[] data)
        {
            var header = CompressionHeader.FromArray(data);
            if (header == null)
            {
                this.logger.LogError($"Compressor.{nameof(ProcessReceivedData)}: CompressionHeader is null -> return:null");
                return default;
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Everything after the first five bytes is treated as the body.
            int payloadLength = data.Length - 5;

            var payload = new byte[payloadLength];

            Array.Copy(data, 5, payload, 0, payloadLength);

            byte[] answer;
            switch (header.Compression)
            {
                case CompressionMethod.Lz4 or CompressionMethod.Lz4Hc:
                    // Rejects a header that claims more output than the body could expand to,
                    // before any decompression is attempted. The cast to long keeps the product
                    // from overflowing int. With a 10-byte body the limit is 2550, so a header
                    // claiming 3000 returns null.
                    if (header.UncompressedLength > (long)payloadLength * MaxLz4ExpansionRatio)
                    {
                        this.logger.LogCritical($"Compressor.{nameof(ProcessReceivedData)}: UncompressedLength[Header:{header.UncompressedLength}] exceeds what {payloadLength} compressed bytes can hold -> return:null");
                        return null;
                    }
                    answer = CompressionFunctions.Lz4Uncompress(payload, header.UncompressedLength);
                    break;
                case CompressionMethod.None:
                    // An uncompressed body is passed through as it is, so the check below requires
                    // its size to equal the header's length exactly.
                    answer = payload;
                    break;
                default:
                    throw new InvalidOperationException($"Compressor.{nameof(ProcessReceivedData)}: Invalid {nameof(CompressionMethod)}: {header.Compression}");
            }

            // A result of any other size than declared is discarded as null.
            if (answer.Length != header.UncompressedLength)
            {
                this.logger.LogCritical($"Compressor.{nameof(ProcessReceivedData)}: UncompressedLength[Header:{header.UncompressedLength} Computed:{answer.Length}] is different -> return:null");
                return null;
            }

            return answer;
        }

        /// <summary>
        /// Because this is an iterator, the null check and all the work run only when the result is
        /// enumerated.
        /// </summary>
        public override IEnumerable<byte[]> ProcessSendData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The header is built from the original length before compressing, so it records the
            // size the receiver checks against. Its method also selects the branch below.
            var header = CompressionHeader.Create(data.Length);
            var headerArray = header.ToArray();

            byte[] compressedData;

            switch (header.Compression)
            {
                case CompressionMethod.Lz4:
                    compressedData = CompressionFunctions.Lz4Compress(data);
                    break;
                case CompressionMethod.Lz4Hc:
                    compressedData = CompressionFunctions.Lz4CompressHC(data);
                    break;
                default:
                    // Any method other than the two LZ4 variants, including None, sends the data
                    // unchanged after the header.
                    compressedData = data;
                    break;
            }

            data = new byte[headerArray.Length + compressedData.Length];

            Array.Copy(headerArray, data, headerArray.Length);
            Array.Copy(compressedData, 0, data, headerArray.Length, compressedData.Length);

            yield return data;
        }
    }
}
