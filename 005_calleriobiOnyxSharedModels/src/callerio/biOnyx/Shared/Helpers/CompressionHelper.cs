/*
 * Compresses and decompresses whole byte arrays in memory, passing null through unchanged.
 */
using System.IO;
using System.IO.Compression;

namespace callerio.biOnyx.Shared.Helpers
{
    /// <summary>
    /// Raw DEFLATE compression (RFC 1951) of byte arrays.
    /// </summary>
    public static class CompressionHelper
    {
        public static byte[] DeflateCompress(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            using var output = new MemoryStream();
            // The deflate stream must be disposed before ToArray, because disposing writes the
            // final block. leaveOpen keeps the MemoryStream readable afterwards.
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, leaveOpen: true))
            {
                deflate.Write(data, 0, data.Length);
            }

            return output.ToArray();
        }

        public static byte[] DeflateUncompress(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            using var input = new MemoryStream(data);
            using var deflate = new DeflateStream(input, CompressionMode.Decompress);
            using var output = new MemoryStream();
            // Input that is not valid DEFLATE data makes CopyTo throw.
            deflate.CopyTo(output);
            return output.ToArray();
        }
    }
}
