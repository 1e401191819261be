/*
 * Splits outgoing messages into packets that each begin with a 3-byte PartitionerHeader, and
 * rebuilds incoming packets into whole messages, as one layer over the next ICommunication.
 * ProcessSendData takes flags from SendState, so each new message flips the session bit, and
 * writes into every header how many packets still follow. ProcessReceivedData parses each header
 * and hands the packet to ReceiveState as a start, middle or end packet. ReceiveState keeps the
 * partial message between calls, checks the session bit and the countdown, and returns the payload
 * only when the message is complete. Any mismatch makes it drop packets until the next start
 * packet.
 */
using callerio.biOnyx.Device.DeviceCommunication.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    /// <summary>
    /// Decorator to split Data into simple packets
    /// </summary>
    public class Partitioner : AbstractDecorator
    {
        /// <summary>
        /// Public sizes that callers can pass as sendPartitionSize; each is a whole packet length
        /// including the 3-byte header, so 1016 leaves 1013 payload bytes per packet.
        /// </summary>
        public const int RS485PartitionSize = 1016;

        public const int DefaultBlePartitionSize = 1024;

        public const int DefaultBleBigPartitionSize = 4096;

        /// <summary>
        /// Used only on the receive side, as the packet size assumed before any start packet
        /// arrives; HandleStart replaces it with the length of each start packet.
        /// </summary>
        public const int MaximumPartitionSize = 65536;

        /// <summary>
        /// Every packet, a single-packet message included, begins with this many header bytes, and
        /// both directions offset the payload by it.
        /// </summary>
        private const int PartitionerHeaderLength = 3;

        /// <summary>
        /// Reassembly state kept between ProcessReceivedData calls, so packets of two messages must
        /// not be interleaved on one instance.
        /// </summary>
        private readonly ReceiveState receiveState;

        /// <summary>
        /// Holds the alternating session bit for outgoing messages.
        /// </summary>
        private readonly SendState sendState;

        /// <summary>
        /// Whole outgoing packet length including the header; it must be larger than 3, because
        /// size minus 3 is a divisor in ProcessSendData.
        /// </summary>
        private readonly int sendPartitionSize;

        private readonly ILogger<Partitioner> logger;

        /// <summary>
        /// Decorator to split Data into simple packets
        /// </summary>
        /// <param name="connection">The next decorator or connection object</param>
        /// <param name="loggerFactory">The logger factory</param>
        /// <param name="sendPartitionSize">Specifies the split size by sending messages to the server</param>
        public Partitioner(ICommunication connection, ILoggerFactory loggerFactory, int sendPartitionSize = DefaultBlePartitionSize) : base(connection)
        {
            logger = loggerFactory.CreateLogger<Partitioner>();

            this.sendPartitionSize = sendPartitionSize;
            receiveState = new ReceiveState(loggerFactory.CreateLogger<ReceiveState>());
            sendState = new SendState();
        }

        /// <summary>
        /// Returns a complete payload when this packet finishes a message. Returns null for a
        /// middle packet, for the start of a longer message and for any rejected packet.
        /// </summary>
        public override byte[] ProcessReceivedData(byte[] data)
        {
            // A null result means no header could be read; the packet is dropped and ReceiveState
            // is left unchanged.
            var packet = PartitionerHeader.FromArray(data);
            if (packet == null)
            {
                logger.LogError("Partitioner.ProcessReceivedData: PartitionerHeader is null -> return:null");
                return null;
            }

            // After an error, or after a multi-packet message has finished, only a new start
            // packet is accepted; anything else is discarded without touching the state.
            if (receiveState.IgnoreAllPacketsUntilNextStart && !packet.IsStartPacket())
            {
                logger.LogCritical(
                    $"Partitioner.ProcessReceivedData: {packet} IgnoreAllPacketsUntilNextStart:True -> dropping all packets until StartPacket Flag is set");
                return null;
            }


            // Start is tested before end, so a packet marked as both goes to HandleStart.
            // HandleStart finishes the message at once when the packet announces no further
            // packets.
            if (packet.IsStartPacket())
            {
                if (!receiveState.HandleStart(packet, data, out var item))
                {
                    logger.LogError("Partitioner.ProcessReceivedData: receiveState.HandleStart -> failed");
                    return null;
                }

                return item;
            }

            if (packet.IsEndPacket())
            {
                if (!receiveState.HandleEnd(packet, data, out var item))
                {
                    logger.LogError("Partitioner.ProcessReceivedData: receiveState.HandleEnd -> failed");
                    return null;
                }

                return item;
            }


            // Anything that is neither start nor end is treated as a middle packet, and
            // HandleMiddle rejects it if its header does not say middle. A middle packet never
            // finishes a message, so success also returns null.
            if (!receiveState.HandleMiddle(packet, data))
            {
                logger.LogError("Partitioner.ProcessReceivedData: receiveState.HandleMiddle -> failed");
                return null;
            }

            return null;
        }

        /// <summary>
        /// This is an iterator, so the null check, the flag changes and the splitting all run only
        /// when the result is enumerated. Each enumeration calls FlagsForStart again and so flips
        /// the session bit once more.
        /// </summary>
        public override IEnumerable<byte[]> ProcessSendData(byte[] data)
        {
            var result = new List<byte[]>();
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // data + header fits into the maximum allowed package size
            if (data.Length + PartitionerHeaderLength <= sendPartitionSize)
            {
                // Single packet with a remaining count of 0, so the receiver finishes the message
                // from this packet alone. With a size of 1024, up to 1021 data bytes fit.
                var header = new PartitionerHeader(sendState.FlagsForStart(), 0);

                var send = new byte[data.Length + PartitionerHeaderLength];

                Array.Copy(header.ToArray(), send, PartitionerHeaderLength);
                Array.Copy(data, 0, send, PartitionerHeaderLength, data.Length);
                result.Add(send);
            }
            else
            {
                // Multi-packet case: every packet except the last is exactly sendPartitionSize
                // long and carries rest payload bytes.
                var buffer = new byte[sendPartitionSize];
                var copied = 0;
                var rest = sendPartitionSize - PartitionerHeaderLength;
                // Ceiling division. For example, size 1024 gives rest 1021; 2500 bytes give
                // 2500/1021 = 2 with remainder 458, so 3 packets.
                var packetCount = (ushort)(data.Length / rest + (data.Length % rest != 0 ? 1 : 0));

                // The header carries how many packets follow rather than the total, so the start
                // packet of a 3-packet message says 2.
                --packetCount;
                var header = new PartitionerHeader(sendState.FlagsForStart(), packetCount);

                Array.Copy(header.ToArray(), buffer, PartitionerHeaderLength);
                Array.Copy(data, copied, buffer, PartitionerHeaderLength, rest);

                copied += rest;
                var restPacket = data.Length - rest;


                result.Add(buffer);

                // Each middle packet counts down by one: in 3 packets the middle says 1 and the
                // end says 0. With exactly 2 packets the loop is skipped.
                while (packetCount > 1)
                {
                    --packetCount;
                    var middle = new PartitionerHeader(sendState.FlagsForMiddleOrEnd(), packetCount);
                    buffer = new byte[sendPartitionSize];

                    Array.Copy(middle.ToArray(), buffer, PartitionerHeaderLength);
                    Array.Copy(data, copied, buffer, PartitionerHeaderLength, rest);

                    copied += rest;
                    restPacket -= rest;


                    result.Add(buffer);
                }

                // The last packet always says 0 and holds only the leftover bytes. In the example,
                // 2500 - 2*1021 = 458 bytes plus the header gives 461. When the length is an exact
                // multiple of rest, the leftover equals rest and the last packet is full size.
                packetCount = 0;
                var end = new PartitionerHeader(sendState.FlagsForMiddleOrEnd(), packetCount);
                buffer = new byte[restPacket + PartitionerHeaderLength];

                Array.Copy(end.ToArray(), buffer, PartitionerHeaderLength);
                Array.Copy(data, copied, buffer, PartitionerHeaderLength, restPacket);

                copied += restPacket;

                result.Add(buffer);

                // This consistency check only logs; the packets are still returned.
                if (copied != data.Length)
                {
                    logger.LogCritical(
                        $"Partitioner.ProcessSendData invalid lengths [Handled:{copied} -> Expected:{data.Length}]");
                }
            }

            // All packets are built into the list before the first one is yielded.
            foreach (var item in result)
            {
                yield return item;
            }
        }


        /// <summary>
        /// Rebuilds one message at a time from start, middle and end packets. buffer grows as
        /// payload arrives, limited by receiveCapacity, and packetCountRemaining must match each
        /// header's countdown. sessionFlag and isFirstReceiveCall survive across messages because
        /// Reset leaves them alone.
        /// </summary>
        private sealed class ReceiveState
        {
            private readonly ILogger<ReceiveState> logger;

            /// <summary>
            /// Full length of the latest start packet, header included; used to estimate how much
            /// payload the whole message may carry.
            /// </summary>
            private int receivePartitionSize;

            private PartitionerFlags sessionFlag;

            private byte[] buffer;

            /// <summary>
            /// Upper limit for the message payload, set by HandleStart; a later packet that would
            /// go beyond it is rejected.
            /// </summary>
            private long receiveCapacity;

            private int receivedBytes;

            private ushort packetCountRemaining;

            /// <summary>
            /// In this class it is read only by ToString.
            /// </summary>
            private ushort packetCountAll;

            /// <summary>
            /// True until the first start packet, which sets sessionFlag without the toggle check.
            /// </summary>
            private bool isFirstReceiveCall;

            /// <summary>
            /// Set by every rejected packet and after a finished multi-packet message; only Reset,
            /// at the next start packet, clears it.
            /// </summary>
            public bool IgnoreAllPacketsUntilNextStart { get; private set; }

            public ReceiveState(ILogger<ReceiveState> logger)
            {
                this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

                receivePartitionSize = MaximumPartitionSize;
                isFirstReceiveCall = true;
                sessionFlag = PartitionerFlags.None;
                Reset();
            }

            public override string ToString()
            {
                return
                    $"ReceiveState-State[{nameof(receivePartitionSize)}:{receivePartitionSize} {nameof(sessionFlag)}:{sessionFlag} {nameof(receivedBytes)}:{receivedBytes} {nameof(packetCountRemaining)}:{packetCountRemaining} {nameof(packetCountAll)}:{packetCountAll} {nameof(isFirstReceiveCall)}:{isFirstReceiveCall}]";
            }

            /// <summary>
            /// Begins a new message and discards any partly received one. Returns false only when
            /// the header is not a start packet. Otherwise returns true, and sets finishedPayload
            /// when this packet is the whole message.
            /// </summary>
            public bool HandleStart(PartitionerHeader header, byte[] data, out byte[] finishedPayload)
            {
                finishedPayload = null;
                // Reset runs before any check, so even a rejected start drops the previous partial
                // message and clears the ignore flag before it may be set again.
                Reset();

                // The start packet's length, header included, becomes the size estimate for every
                // packet of this message.
                receivePartitionSize = data.Length;

                if (!header.IsStartPacket())
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogError($"ReceiveState.HandleStart: fragment is not a StartPacket: {header}");
                    return false;
                }

                if (isFirstReceiveCall)
                {
                    sessionFlag = header.GetSessionFlag();
                    isFirstReceiveCall = false;
                }
                else
                {
                    var last = sessionFlag;
                    var current = header.GetSessionFlag();
                    // A session bit that did not flip only logs a warning; the message is still
                    // accepted and the new bit is stored.
                    if (!PartitionerHeader.IsToggledSession(current, last))
                    {
                        logger.LogWarning(
                            $"ReceiveState.HandleStart: Session has not been toggled [Current:{current} -> Last:{last}] Ignoring it.");
                    }

                    sessionFlag = header.GetSessionFlag();
                }

                // RemainingPackets counts the packets after this one, and middle and end packets
                // must count down from it.
                packetCountRemaining = header.RemainingPackets;
                packetCountAll = (ushort)(packetCountRemaining + 1);

                var payload = data.Length - PartitionerHeaderLength;
                long bufferMax;
                // A single packet's capacity is exactly its payload. Otherwise each packet is
                // assumed to be no longer than this start packet, header included. For example, a
                // 1024-byte start with 2 remaining reserves 3072 bytes for at most 3063 payload
                // bytes. The long multiply keeps 65536 packets of 65536 bytes from overflowing
                // int.
                if (header.IsStartPacketAndEnd())
                {
                    bufferMax = payload;
                }
                else
                {
                    bufferMax = (long)(header.RemainingPackets + 1) * receivePartitionSize;
                }

                receiveCapacity = bufferMax;
                // Only this packet's payload is allocated now; EnsureBufferSize grows the buffer
                // as later packets arrive.
                buffer = new byte[payload];

                Array.Copy(data, PartitionerHeaderLength, buffer, 0, payload);
                receivedBytes += payload;

                // A remaining count of 0 finishes the message here; the resize keeps the length,
                // since buffer is exactly payload long.
                if (packetCountRemaining == 0)
                {
                    Array.Resize(ref buffer, receivedBytes);
                    finishedPayload = buffer;
                }

                return true;
            }

            /// <summary>
            /// Appends a middle packet. It returns false and sets the ignore flag when the header
            /// is not a middle packet, has the other session bit, breaks the countdown or would
            /// exceed capacity. The partial data stays until the next start resets it.
            /// </summary>
            public bool HandleMiddle(PartitionerHeader header, byte[] data)
            {
                if (!header.IsMiddlePacket())
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogError($"ReceiveState.HandleMiddle: fragment is not a MiddlePacket: {header}");
                    return false;
                }

                // Inside one message every packet must carry the same session bit as the start
                // packet.
                if (PartitionerHeader.IsToggledSession(header.GetSessionFlag(), sessionFlag))
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogError($"ReceiveState.HandleMiddle: SessionFlag has been toggled: {header} -> {sessionFlag}");
                    return false;
                }

                // Decrement before comparing: after a start with 2 remaining, the first middle
                // must say 1, so a lost or repeated packet fails here.
                --packetCountRemaining;

                if (packetCountRemaining != header.RemainingPackets)
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogError(
                        $"ReceiveState.HandleMiddle: RemainingPacket[Expected:{packetCountRemaining} CurrentPacket:{header.RemainingPackets}]");
                    return false;
                }

                var payload = data.Length - PartitionerHeaderLength;

                // Long arithmetic, because receiveCapacity can exceed the int range.
                var freeSpace = receiveCapacity - receivedBytes;

                if (payload > freeSpace)
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogCritical(
                        $"ReceiveState.HandleMiddle: reserved receive buffer is too small [Expected: {receiveCapacity} ->  Got:{(long)payload + receivedBytes}]");

                    return false;
                }

                // The buffer grows only after every check passes, so a rejected packet leaves
                // buffer and receivedBytes as they were.
                EnsureBufferSize(receivedBytes + payload);
                Array.Copy(data, PartitionerHeaderLength, buffer, receivedBytes, payload);

                receivedBytes += payload;

                return true;
            }

            /// <summary>
            /// Runs the same checks as HandleMiddle for an end packet; on success it trims the
            /// buffer to the bytes received and hands it out as finishedPayload.
            /// </summary>
            public bool HandleEnd(PartitionerHeader header, byte[] data, out byte[] finishedPayload)
            {
                finishedPayload = null;

                if (!header.IsEndPacket())
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogError($"ReceiveState.HandleEnd: fragment is not a EndPacket: {header}");
                    return false;
                }

                // The end packet's count is checked as well, so a message that ends early does
                // not complete.
                if (PartitionerHeader.IsToggledSession(header.GetSessionFlag(), sessionFlag))
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogError($"ReceiveState.HandleEnd: SessionFlag has been toggled: {header} -> {sessionFlag}");
                    return false;
                }

                --packetCountRemaining;

                if (packetCountRemaining != header.RemainingPackets)
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogError(
                        $"ReceiveState.HandleEnd: RemainingPacket[Expected:{packetCountRemaining} CurrentPacket:{header.RemainingPackets}]");
                    return false;
                }

                var payload = data.Length - PartitionerHeaderLength;

                var freeSpace = receiveCapacity - receivedBytes;

                if (payload > freeSpace)
                {
                    IgnoreAllPacketsUntilNextStart = true;
                    logger.LogCritical(
                        $"ReceiveState.HandleEnd: reserved receive buffer is too small [Expected: {receiveCapacity} ->  Got:{(long)payload + receivedBytes}]");

                    return false;
                }

                EnsureBufferSize(receivedBytes + payload);
                Array.Copy(data, PartitionerHeaderLength, buffer, receivedBytes, payload);

                receivedBytes += payload;

                // The trim drops spare room left by EnsureBufferSize; for example, 3072 allocated
                // and 2500 received gives a 2500-byte result.
                Array.Resize(ref buffer, receivedBytes);
                finishedPayload = buffer;
                // Later non-start packets are then dropped by ProcessReceivedData instead of being
                // appended to the finished message.
                IgnoreAllPacketsUntilNextStart = true;

                logger.LogDebug(
                    $"ReceiveState.HandleEnd: {header} Added:{payload} bytes -> ReceiveBuffer:{receivedBytes} bytes -> receive session is finished");
                return true;
            }

            /// <summary>
            /// Doubles the buffer, capped by receiveCapacity and int.MaxValue, but never below the
            /// required size. With capacity 3072, the second packet grows 1021 to 2042, and the
            /// third grows it to min(3072, 4084) = 3072.
            /// </summary>
            private void EnsureBufferSize(int required)
            {
                if (buffer.Length >= required)
                {
                    return;
                }

                var grown = (int)Math.Min(Math.Min(receiveCapacity, int.MaxValue), buffer.Length * 2L);
                Array.Resize(ref buffer, Math.Max(required, grown));
            }

            /// <summary>
            /// Clears only the current message; the session tracking and receivePartitionSize are
            /// kept.
            /// </summary>
            private void Reset()
            {
                buffer = null;
                receiveCapacity = 0;
                receivedBytes = 0;
                packetCountRemaining = 0;
                packetCountAll = 0;
                IgnoreAllPacketsUntilNextStart = false;
            }
        }

        /// <summary>
        /// Tracks the session bit for outgoing messages: the first message uses session 0, and each
        /// later FlagsForStart flips it, so consecutive messages alternate.
        /// </summary>
        private sealed class SendState
        {
            private bool isFirstSendCall;

            private bool isSession1;

            public SendState()
            {
                isFirstSendCall = true;
                isSession1 = false;
            }

            /// <summary>
            /// Call exactly once per outgoing message, before FlagsForMiddleOrEnd for its other
            /// packets; every call after the first flips the session.
            /// </summary>
            public PartitionerFlags FlagsForStart()
            {
                if (isFirstSendCall)
                {
                    isFirstSendCall = false;
                    isSession1 = false;
                }
                else
                {
                    isSession1 = !isSession1;
                }

                if (!isSession1)
                {
                    return PartitionerFlags.StartBit;
                }

                return PartitionerFlags.Session1Start;
            }

            /// <summary>
            /// Only reads the state; middle and end packets carry the current session bit and no
            /// start bit.
            /// </summary>
            public PartitionerFlags FlagsForMiddleOrEnd()
            {
                if (!isSession1)
                {
                    return PartitionerFlags.None;
                }

                return PartitionerFlags.SessionBit;
            }
        }
    }
}
