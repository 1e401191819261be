using System;
using System.Buffers.Binary;

namespace callerio.biOnyx.Device.DeviceCommunication.Utils
{
    /// <summary>
    /// 5-byte header in front of every payload the <see cref="Decorators.Compressor"/> sends: the
    /// <see cref="CompressionMethod"/> (1 byte), then the uncompressed length as a little-endian
    /// int (4 bytes).
    /// </summary>
    public class CompressionHeader
    {
        /// <summary>
        /// Length of the header in bytes.
        /// </summary>
        public const int HeaderLength = sizeof(byte) + sizeof(int);

        /// <summary>
        /// Payloads shorter than this are sent uncompressed; an LZ4 block of so few bytes gains
        /// nothing.
        /// </summary>
        public const int MinimumLengthToCompress = 64;

        public CompressionHeader(CompressionMethod compression, int uncompressedLength)
        {
            Compression = compression;
            UncompressedLength = uncompressedLength;
        }

        public CompressionMethod Compression { get; }

        public int UncompressedLength { get; }

        /// <summary>
        /// Picks the method for a payload of the given length: none for short payloads, LZ4 for
        /// the rest.
        /// </summary>
        public static CompressionHeader Create(int uncompressedLength)
        {
            var method = uncompressedLength < MinimumLengthToCompress ? CompressionMethod.None : CompressionMethod.Lz4;
            return new CompressionHeader(method, uncompressedLength);
        }

        /// <summary>
        /// Reads the header from the start of a received message; null if the message is null,
        /// shorter than the header or claims a negative length.
        /// </summary>
        public static CompressionHeader FromArray(byte[] data)
        {
            if (data == null || data.Length < HeaderLength)
            {
                return null;
            }

            int length = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(1, sizeof(int)));
            if (length < 0)
            {
                return null;
            }

            return new CompressionHeader((CompressionMethod)data[0], length);
        }

        public byte[] ToArray()
        {
            var header = new byte[HeaderLength];
            header[0] = (byte)Compression;
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(1, sizeof(int)), UncompressedLength);
            return header;
        }

        public override string ToString()
        {
            return $"CompressionHeader[{nameof(Compression)}:{Compression} {nameof(UncompressedLength)}:{UncompressedLength}]";
        }
    }
}
