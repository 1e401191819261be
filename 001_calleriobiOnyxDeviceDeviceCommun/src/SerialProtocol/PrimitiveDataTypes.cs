using System;

namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// Calculates and validates the CRC-16G (GenCrc) used in the serial protocol.
    /// </summary>
    public class Crc16Genibus
    {
        /// <summary>
        /// The lookup table is shared by all instances and built lazily by the first constructor
        /// call.
        /// </summary>
        private static ushort[] table;

        private const ushort poly = 0x1021;
        private const ushort initial = 0xFFFF;
        private const ushort xorOut = 0xFFFF;
        private const ushort lastBit = 0x8000;

        private ushort currentValue;

        public const int HashSize = 16;

        /// <summary>
        /// CreateTable is not synchronized, so first use from several threads at once may build the
        /// table more than once.
        /// </summary>
        public Crc16Genibus()
        {
            CreateTable();
            Reset();
        }


        /// <summary>
        /// Resets the current CRC checksum.
        /// Initiates a new hashing process.
        /// </summary>
        public void Reset()
        {
            currentValue = initial;
        }

        /// <summary>
        /// Calculates the hash.
        /// </summary>
        /// <param name="data">The data to hash.</param>
        /// <returns>The checksum as encoded ushort.</returns>
        public ushort CalcHash(byte[] data)
        {
            // Each call starts from the initial value, so one instance keeps no state between
            // calls.
            Reset();
            if (data == null)
            {
                // Null input hashes as empty data and gives 0xFFFF ^ 0xFFFF = 0x0000.
                return HashFinal();
            }

            HashCore(data, 0, data.Length);

            return HashFinal();
        }

        /// <summary>
        /// Calculates the hash.
        /// </summary>
        /// <param name="data">The data to hash.</param>
        /// <param name="offset">Start calculation after offset</param>
        /// <param name="size">Calculate until size</param>
        /// <returns>The checksum as encoded ushort.</returns>
        public ushort CalcHash(byte[] data, int offset, int size)
        {
            Reset();
            // There is no null or range check here, so a null array or offset + size past the end
            // throws.
            HashCore(data, offset, size);
            return HashFinal();
        }


        /// <summary>
        /// Adds the given data to the data which has already been hashed.
        /// </summary>
        /// <param name="array">The data to hash.</param>
        /// <param name="ibStart">Start hashing at this offset.</param>
        /// <param name="cbSize">The amount of bytes to hash.</param>
        private void HashCore(byte[] array, int ibStart, int cbSize)
        {
            currentValue = ComputeCrc(currentValue,array,ibStart,cbSize);
        }

        private ushort ComputeCrc(ushort init, byte[] data, int offset, int length)
        {
            ushort crc = init;
            int width = 8;
            
            // The loop processes one byte at a time, most significant bit first, using the top
            // eight bits of crc as the table index.
            for (int i = offset; i < offset + length; i++)
            {
                // Casting to ushort drops the bits shifted out by crc << 8.
                crc = (ushort) ((table[((crc >> (width)) ^ (byte) data[i]) & 0xff]) ^ (crc << 8));
            }

            return crc;
        }
        
        /// <summary>
        /// Finishes the hashing process.
        /// </summary>
        /// <returns>The current checksum as encoded ushort.</returns>
        private ushort HashFinal()
        {
            // The final XOR inverts all 16 bits of the register.
            return (ushort) (currentValue ^ xorOut);
        }

        /// <summary>
        /// Creates a Table for fast CRC-Calculation.
        /// </summary>
        private static void CreateTable()
        {
            // return if already calculated
            if (table != null)
            {
                return;
            }

            // now create the table
            table = new ushort[256];
            // i is a ushort compared against 256, so the loop ends after index 255 without
            // wrapping.
            for (ushort i = 0; i < table.Length; i++)
            {
                ushort val = i;
                // Each byte is moved into the high half so that the eight shifts below consume
                // exactly its bits.
                val <<= 8;
                for (int j = 0; j < 8; j++)
                {
                    // When the top bit is set, the value is shifted and then XORed with the
                    // polynomial 0x1021; otherwise it is only shifted.
                    if ((val & lastBit) != 0)
                    {
                        val = (ushort) ((val << 1) ^ poly);
                    }
                    else
                    {
                        val <<= 1;
                    }
                }

                table[i] = val;
            }
        }
    }

    /// <summary>
    /// MessageHeader for all commands that are requested by the module (Device), can be received (Host) and contains a payload
    /// </summary>
    public class Header
    {
        /// <summary>
        /// Length of packet, excluding length field itself
        /// </summary>
        public ushort Length { get; private set; }

        /// <summary>
        /// Command of the packet
        /// </summary>
        public Command Cmd { get; private set; }

        /// <summary>
        /// Version of packet
        /// </summary>
        public byte Version { get; private set; }

        /// <summary>
        /// Session ID of packet
        /// </summary>
        public ushort SessionId { get; private set; }

        /// <summary>
        /// CRC-16G value, calculated from the Command (Cmd) up to the data field
        /// </summary>
        public ushort Crc { get; private set; }


        /// <summary>
        /// Constructs a new Header object
        /// </summary>
        /// <param name="length">Length of packet, excluding length field itself</param>
        /// <param name="cmd">Command of the packet</param>
        /// <param name="version">Version of packet</param>
        /// <param name="sessionId">Sesion ID of packet</param>
        /// <param name="crc">CRC-16G value, calculated from the Command (Cmd) up to the data field</param>
        public Header(ushort length, Command cmd, byte version, ushort sessionId, ushort crc)
        {
            Length = length;
            Cmd = cmd;
            Version = version;
            SessionId = sessionId;
            Crc = crc;
        }

        /// <summary>
        /// Returns a string format
        /// </summary>
        public override string ToString()
        {
            return string.Format("Length:{0} Cmd:{1} Version:{2} SessionId:{3} Crc:{4}",
                Length, Cmd, Version, SessionId, Crc);
        }
    }

    /// <summary>
    /// Payload sent when the protocol understood the header but still wants to return an error
    /// </summary>
    public class Faulty
    {
        /// <summary>
        /// Gets the length of the received request
        /// </summary>
        public ushort RequestLength { get; private set; }

        /// <summary>
        /// Gets the command of the received request
        /// </summary>
        public Command RequestCmd { get; private set; }

        /// <summary>
        /// Gets the version of the received request
        /// </summary>
        public byte RequestVersion { get; private set; }

        /// <summary>
        /// Gets the error that occured
        /// </summary>
        public ErrorStatus Error { get; private set; }


        /// <summary>
        /// Constructs a new Faulty object
        /// </summary>
        /// <param name="len">Length of request</param>
        /// <param name="cmd">Command of request</param>
        /// <param name="ver">Version of request</param>
        /// <param name="status">Error that occurred</param>
        public Faulty(ushort len, Command cmd, byte ver, ErrorStatus status)
        {
            RequestLength = len;
            RequestCmd = cmd;
            RequestVersion = ver;
            Error = status;
        }
    }

    /// <summary>
    /// Carries the last received and last sent session ids as they stand, without any check.
    /// </summary>
    public class SetSessionId
    {
        /// <summary>
        /// Gets the last received session id.
        /// </summary>
        public ushort LastReceived { get; private set; }

        /// <summary>
        /// Gets the last sent session id.
        /// </summary>
        public ushort LastSent { get; private set; }

        /// <summary>
        /// Constructs a new SetSessionId object.
        /// </summary>
        /// <param name="lastReceived">Last received session id</param>
        /// <param name="lastSent">Last sent session id</param>
        public SetSessionId(ushort lastReceived, ushort lastSent)
        {
            LastReceived = lastReceived;
            LastSent = lastSent;
        }
    }

    public class AcknowledgeBase
    {
        /// <summary>
        /// Gets the status of the response.
        /// </summary>
        public ErrorStatus Status { get; protected set; }

        /// <summary>
        /// Constructs a new acknowledge or not_acknowledge object.
        /// </summary>
        /// <param name="status">The status of the response</param>
        public AcknowledgeBase(ErrorStatus status)
        {
            Status = status;
        }
    }

    /// <summary>
    /// Status is already set by the base constructor, so setting it again here changes nothing.
    /// </summary>
    public class Acknowledge : AcknowledgeBase
    {
        public Acknowledge(ErrorStatus status) : base(status)
        {
            Status = status;
        }
    }

    public class NotAcknowledge : AcknowledgeBase
    {
        public NotAcknowledge(ErrorStatus status) : base(status)
        {
            Status = status;
        }
    }

    public class SendPayload
    {
        /// <summary>
        /// Gets the send payload.
        /// </summary>
        public byte[] Payload { get; private set; }

        /// <summary>
        /// Constructs a SendPayload object containing the given raw payload.
        /// </summary>
        /// <param name="payload">SendPayload in its original form</param>
        public SendPayload(byte[] payload)
        {
            // The array is stored by reference, so later changes by the caller show through
            // Payload.
            Payload = payload;
        }
    }

    public class RawBinary
    {
        /// <summary>
        /// Gets the Escaped payload.
        /// </summary>
        public byte[] Escaped { get; private set; }

        /// <summary>
        /// Gets the unescaped payload.
        /// </summary>
        public byte[] Unescaped { get; private set; }

        /// <summary>
        /// Constructs a RawBinary object containing copies of the given payloads.
        /// </summary>
        /// <param name="escaped">Escaped Payload</param>
        /// <param name="unescaped">Unescaped Payload</param>
        public RawBinary(byte[] escaped, byte[] unescaped)
        {
            // Copies are taken so that later changes to the caller's arrays do not affect this
            // object; null arguments throw.
            Escaped = new byte[escaped.Length];
            Array.Copy(escaped, Escaped, escaped.Length);

            Unescaped = new byte[unescaped.Length];
            Array.Copy(unescaped, Unescaped, unescaped.Length);
        }
    }
}
