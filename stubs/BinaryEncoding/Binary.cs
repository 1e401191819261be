// Stands in for the BinaryEncoding package (Binary.BigEndian), which is not served here: big-endian
// reads and writes of the members the project calls, handed on to System.Buffers.Binary.BinaryPrimitives.
using System;
using System.Buffers.Binary;

namespace BinaryEncoding
{
    public static partial class Binary
    {
        /// <summary>
        /// Reads and writes numbers with the most significant byte first.
        /// </summary>
        public static readonly BigEndianEncoding BigEndian = new BigEndianEncoding();

        public sealed class BigEndianEncoding
        {
            internal BigEndianEncoding()
            {
            }

            public short GetInt16(byte[] buffer, int offset)
            {
                return BinaryPrimitives.ReadInt16BigEndian(buffer.AsSpan(offset, sizeof(short)));
            }

            public ushort GetUInt16(byte[] buffer, int offset)
            {
                return BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(offset, sizeof(ushort)));
            }

            public void Set(short value, byte[] buffer, int offset)
            {
                BinaryPrimitives.WriteInt16BigEndian(buffer.AsSpan(offset, sizeof(short)), value);
            }
        }
    }
}
