using System;
using System.Buffers.Binary;

namespace callerio.biOnyx.Device.DeviceCommunication.Utils
{
    /// <summary>
    /// 3-byte header of every packet the <see cref="Decorators.Partitioner"/> sends: the
    /// <see cref="PartitionerFlags"/> (1 byte), then the count of packets still to follow as a
    /// little-endian ushort (2 bytes). The start packet carries the start bit; the end packet is the
    /// one, not being a start packet, that has no packets following.
    /// </summary>
    public class PartitionerHeader
    {
        /// <summary>
        /// Length of the header in bytes.
        /// </summary>
        public const int HeaderLength = sizeof(byte) + sizeof(ushort);

        public PartitionerHeader(PartitionerFlags flags, ushort remainingPackets)
        {
            Flags = flags;
            RemainingPackets = remainingPackets;
        }

        public PartitionerFlags Flags { get; }

        /// <summary>
        /// Packets of the same message that follow this one.
        /// </summary>
        public ushort RemainingPackets { get; }

        /// <summary>
        /// Reads the header from the start of a packet; null if the packet is null or shorter than
        /// the header.
        /// </summary>
        public static PartitionerHeader FromArray(byte[] data)
        {
            if (data == null || data.Length < HeaderLength)
            {
                return null;
            }

            return new PartitionerHeader((PartitionerFlags)data[0],
                BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(1, sizeof(ushort))));
        }

        /// <summary>
        /// True if the two session flags differ.
        /// </summary>
        public static bool IsToggledSession(PartitionerFlags current, PartitionerFlags last)
        {
            return (current & PartitionerFlags.SessionBit) != (last & PartitionerFlags.SessionBit);
        }

        public byte[] ToArray()
        {
            var header = new byte[HeaderLength];
            header[0] = (byte)Flags;
            BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(1, sizeof(ushort)), RemainingPackets);
            return header;
        }

        public bool IsStartPacket()
        {
            return (Flags & PartitionerFlags.StartBit) != 0;
        }

        /// <summary>
        /// A start packet with no packets following: the whole message in one packet.
        /// </summary>
        public bool IsStartPacketAndEnd()
        {
            return IsStartPacket() && RemainingPackets == 0;
        }

        public bool IsMiddlePacket()
        {
            return !IsStartPacket() && RemainingPackets != 0;
        }

        public bool IsEndPacket()
        {
            return !IsStartPacket() && RemainingPackets == 0;
        }

        /// <summary>
        /// The session bit alone.
        /// </summary>
        public PartitionerFlags GetSessionFlag()
        {
            return Flags & PartitionerFlags.SessionBit;
        }

        public override string ToString()
        {
            return $"PartitionerHeader[{nameof(Flags)}:{Flags} {nameof(RemainingPackets)}:{RemainingPackets}]";
        }
    }
}
