using System;
using K4os.Compression.LZ4;

namespace callerio.biOnyx.Device.DeviceCommunication.Utils
{
    /// <summary>
    /// LZ4 block compression of whole messages (no frame format, the length travels in the
    /// <see cref="CompressionHeader"/>).
    /// </summary>
    public static class CompressionFunctions
    {
        public static byte[] Lz4Compress(byte[] data)
        {
            return Encode(data, LZ4Level.L00_FAST);
        }

        public static byte[] Lz4CompressHC(byte[] data)
        {
            return Encode(data, LZ4Level.L09_HC);
        }

        /// <summary>
        /// Decodes an LZ4 block into a buffer of the announced length; returns what could be
        /// decoded, an empty array if the block is broken.
        /// </summary>
        public static byte[] Lz4Uncompress(byte[] compressed, int uncompressedLength)
        {
            if (compressed == null)
            {
                throw new ArgumentNullException(nameof(compressed));
            }

            var target = new byte[uncompressedLength];
            int decoded = LZ4Codec.Decode(compressed, 0, compressed.Length, target, 0, target.Length);
            if (decoded < 0)
            {
                return Array.Empty<byte>();
            }

            if (decoded != target.Length)
            {
                Array.Resize(ref target, decoded);
            }

            return target;
        }

        private static byte[] Encode(byte[] data, LZ4Level level)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var target = new byte[LZ4Codec.MaximumOutputSize(data.Length)];
            int encoded = LZ4Codec.Encode(data, 0, data.Length, target, 0, target.Length, level);
            Array.Resize(ref target, encoded);
            return target;
        }
    }
}
