/*
 * Reads 16- and 32-bit signed and unsigned integers out of a byte array at an offset, in big- or
 * little-endian order. Each reader first calls Slice, which checks the array and bounds and
 * returns a span of exactly the value's size. The reader then hands that span to the matching
 * BinaryPrimitives method.
 */
using System;
using System.Buffers.Binary;

namespace callerio.biOnyx.Shared.Extensions
{
    /// <summary>
    /// Byte order of numbers in a byte array.
    /// </summary>
    public enum Endianness
    {
        LittleEndian = 0,
        BigEndian = 1,
    }

    /// <summary>
    /// Reads numbers from the start of byte arrays (for example BLE characteristic values) in a given byte
    /// order.
    /// </summary>
    public static class BinaryExtensionMethods
    {
        public static short ToInt16(this byte[] data, Endianness endianness, int offset = 0)
        {
            var span = Slice(data, offset, sizeof(short));
            // Any value other than BigEndian reads little-endian. For example, bytes 01 02 give
            // 258 big-endian and 513 little-endian.
            return endianness == Endianness.BigEndian ? BinaryPrimitives.ReadInt16BigEndian(span) : BinaryPrimitives.ReadInt16LittleEndian(span);
        }

        public static ushort ToUInt16(this byte[] data, Endianness endianness, int offset = 0)
        {
            var span = Slice(data, offset, sizeof(ushort));
            return endianness == Endianness.BigEndian ? BinaryPrimitives.ReadUInt16BigEndian(span) : BinaryPrimitives.ReadUInt16LittleEndian(span);
        }

        public static int ToInt32(this byte[] data, Endianness endianness, int offset = 0)
        {
            var span = Slice(data, offset, sizeof(int));
            return endianness == Endianness.BigEndian ? BinaryPrimitives.ReadInt32BigEndian(span) : BinaryPrimitives.ReadInt32LittleEndian(span);
        }

        public static uint ToUInt32(this byte[] data, Endianness endianness, int offset = 0)
        {
            var span = Slice(data, offset, sizeof(uint));
            return endianness == Endianness.BigEndian ? BinaryPrimitives.ReadUInt32BigEndian(span) : BinaryPrimitives.ReadUInt32LittleEndian(span);
        }

        /// <summary>
        /// Shared by every reader. It throws before BinaryPrimitives sees a short span, so the
        /// caller gets a message naming the needed and available bytes.
        /// </summary>
        private static ReadOnlySpan<byte> Slice(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Subtracting instead of adding offset + length avoids int overflow for huge offsets.
            // For example, a 3-byte array at offset 2 needs 2 bytes: 3 - 2 = 1 < 2, so it throws.
            if (offset < 0 || data.Length - offset < length)
            {
                throw new ArgumentOutOfRangeException(nameof(data), $"{length} bytes are needed from offset {offset}, the array has {data.Length}.");
            }

            return data.AsSpan(offset, length);
        }
    }
}
