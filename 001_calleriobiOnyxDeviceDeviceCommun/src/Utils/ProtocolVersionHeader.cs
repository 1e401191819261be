using System;
using System.Buffers.Binary;

namespace callerio.biOnyx.Device.DeviceCommunication.Utils
{
    /// <summary>
    /// 4-byte header the <see cref="Decorators.ProtocolVersion"/> puts in front of every message:
    /// the API version as a little-endian ushort (2 bytes), a byte of feature flags (partitioning,
    /// compression, authentication) and a reserved byte (0).
    /// </summary>
    public class ProtocolVersionHeader
    {
        /// <summary>
        /// Length of the header in bytes.
        /// </summary>
        public const int HeaderLength = 4;

        private const byte PartitioningFlag = 0x01;
        private const byte CompressionFlag = 0x02;
        private const byte AuthenticationFlag = 0x04;

        private readonly byte[] createdHeader;

        /// <param name="receivedVersion">The API version announced by the device, sent back in every header.</param>
        /// <param name="partitioning">The link partitions messages.</param>
        /// <param name="compression">The link compresses messages.</param>
        /// <param name="authentication">The link authenticates messages.</param>
        public ProtocolVersionHeader(int receivedVersion, bool partitioning, bool compression, bool authentication)
        {
            Version = receivedVersion;
            Partitioning = partitioning;
            Compression = compression;
            Authentication = authentication;

            createdHeader = new byte[HeaderLength];
            BinaryPrimitives.WriteUInt16LittleEndian(createdHeader.AsSpan(0, sizeof(ushort)), (ushort)receivedVersion);
            createdHeader[2] = Flags;
        }

        public int Version { get; }

        public bool Partitioning { get; }

        public bool Compression { get; }

        public bool Authentication { get; }

        private byte Flags =>
            (byte)((Partitioning ? PartitioningFlag : 0) | (Compression ? CompressionFlag : 0) | (Authentication ? AuthenticationFlag : 0));

        /// <summary>
        /// The header to put in front of a sent message (a copy).
        /// </summary>
        public byte[] GetCreatedHeader()
        {
            return (byte[])createdHeader.Clone();
        }

        /// <summary>
        /// The header bytes at the start of a received message; null if the message is null or
        /// shorter than the header.
        /// </summary>
        public byte[] GetHeaderFromStream(byte[] data)
        {
            if (data == null || data.Length < HeaderLength)
            {
                return null;
            }

            var header = new byte[HeaderLength];
            Array.Copy(data, header, HeaderLength);
            return header;
        }

        /// <summary>
        /// A received header is valid if it names the same API version and the same features as
        /// this link.
        /// </summary>
        public bool IsHeaderValid(byte[] header)
        {
            if (header == null || header.Length < HeaderLength)
            {
                return false;
            }

            return BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(0, sizeof(ushort))) == (ushort)Version
                   && header[2] == Flags;
        }
    }
}
