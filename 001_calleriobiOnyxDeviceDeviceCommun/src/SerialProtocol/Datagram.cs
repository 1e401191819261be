using System;

namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// The datagram structure of the Serial Protocol.
    /// Size: min. 12 bytes, max. 4096 bytes
    /// </summary>
    public class Datagram
    {
        /// <summary>
        /// Length of the Header (Start + Length + Command + Version + SessionID).
        /// </summary>
        public const int HeaderLength = sizeof(byte) + sizeof(ushort) + sizeof(ushort) + sizeof(byte) + sizeof(ushort);

        /// <summary>
        /// Length of the Footer.
        /// </summary>
        public const int FooterLength = sizeof(ushort);

        /// <summary>
        /// Length of an Acknowledge or Not Acknowledge datagram.
        /// </summary>
        public const int AcknowledgeDatagramLength = HeaderLength + sizeof(ushort) + FooterLength;

        /// <summary>
        /// Length of a Faulty datagram.
        /// </summary>
        public const int FaultyDatagramLength = HeaderLength + sizeof(ushort) + sizeof(ushort) + sizeof(byte) + sizeof(ushort) + FooterLength;

        /// <summary>
        /// Length of a SessionID datagram.
        /// </summary>
        public const int SetSessionIdDatagramLength = HeaderLength + sizeof(ushort) + sizeof(ushort) + FooterLength;

        /// <summary>
        /// Minimum fragment length to be allowed to send: a send datagram with one payload byte.
        /// </summary>
        public const int MinimumFragmentLength = HeaderLength + sizeof(byte) + FooterLength;

        /// <summary>
        /// Maximum fragment length to be allowed to send.
        /// </summary>
        public const int MaximumFragmentLength = 4096;

        /// <summary>
        /// Maximum retries for a message after which a fatal error occurs.
        /// </summary>
        public const int MaximumRetries = 3;

        /// <summary>
        /// Waiting time before a wait acknowledgement arrives after which an error will be thrown.
        /// </summary>
        public const int AcknowledgeTimeout = 3000 /* millisec */;

        /// <summary>
        /// Payload sizes exclude header and footer, so they are compared against the payload slice
        /// that ParseRaw returns. The faulty payload is 7 bytes (2+2+1+2) and the session payload
        /// is 4 bytes (2+2).
        /// </summary>
        private const int FaultyPayloadLength = sizeof(ushort) + sizeof(ushort) + sizeof(byte) + sizeof(ushort);
        private const int SetSessionIdPayloadLength = sizeof(ushort) + sizeof(ushort);

        /// <summary>
        /// Allowed versions.
        /// </summary>
        private const byte Version20 = 0x20;
        /// <summary>
        /// IsValidVersion compares against this value, so a peer that sends any other version byte
        /// fails IsValidHeader.
        /// </summary>
        public const byte CurrentVersion = Version20;

        /// <summary>
        /// The invalid session id.
        /// </summary>
        public const ushort InvalidSessionID = 0x0;

        /// <summary>
        /// The invalid CRC 
        /// </summary>
        public const ushort InvalidCrcValue = 0x0;

        /// <summary>
        /// Gets the Header.
        /// </summary>
        /// <value>The Header.</value>
        public Header Hdr 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the raw data.
        /// </summary>
        /// <value>The raw data.</value>
        public RawBinary Raw 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the acknowledge.
        /// </summary>
        /// <value>The acknowledge.</value>
        public AcknowledgeBase Ack 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the faulty object.
        /// </summary>
        /// <value>The faulty object.</value>
        public Faulty Error 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        public SetSessionId SetSessionId 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        /// <value>The payload.</value>
        public SendPayload Payload 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Convert to unsigned integer to the Command enum using the enum
        /// as a whitelist.
        /// </summary>
        /// <param name="c">The unsigned integer.</param>
        /// <returns>The associated Command to the unsigned integer.</returns>
        public static Command ToCommand(ushort c)
        {
            // Enum.IsDefined needs the value in the enum's underlying type. If Command is not
            // backed by ushort, this call throws ArgumentException for every input, and callers
            // that catch Exception treat that the same as an unknown command.
            if (Enum.IsDefined(typeof(Command), c))
            {
                return (Command)c;
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Datagram.ToCommand: {0} is unknown", c));
            }
        }

        /// <summary>
        /// Convert to unsigned integer to the ErrorStatus enum using the enum
        /// as a whitelist.
        /// </summary>
        /// <param name="s">The unsigned integer status.</param>
        /// <returns>The associated ErrorStatus value to the status.</returns>
        public static ErrorStatus ToErrorStatus(ushort s)
        {
            // This is an explicit mapping rather than a cast. It means a wire value outside 0..7
            // throws instead of producing an undefined ErrorStatus.
            switch (s)
            {
                case 0: return ErrorStatus.Success;
                case 1: return ErrorStatus.UnknownCommand;
                case 2: return ErrorStatus.UnknownVersion;
                case 3: return ErrorStatus.InvalidLength;
                case 4: return ErrorStatus.InvalidFormat;
                case 5: return ErrorStatus.InvalidCrc;
                case 6: return ErrorStatus.InvalidSessionId;
                case 7: return ErrorStatus.ErrorParsePayload;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Datagram.ToErrorStatus: {0} is unknown", s));
            }
        }

        /// <summary>
        /// Creates the header of the stream.
        /// </summary>
        /// <param name="sessionId">Session Identifier.</param>
        /// <param name="datagramLength">Datagram Length.</param>
        /// <param name="command">Command.</param>
        /// <returns></returns>
        private static byte[] CreateHeader(ushort sessionId, int datagramLength, ushort command)
        {
            // The buffer is sized to the whole datagram. Callers write the payload and CRC after
            // HeaderLength into this same array.
            int index = 0;
            byte[] buffer = new byte[datagramLength];

            buffer[0] = SerialProtocolParser.StartCharacter;
            index += sizeof(byte);

            // The length field holds the unescaped datagram length, including header and footer.
            // BitConverter uses host byte order, which is little-endian on the usual platforms.
            byte[] tmp = BitConverter.GetBytes((ushort)datagramLength);
            Array.Copy(tmp, 0, buffer, index, tmp.Length);
            index += tmp.Length;

            tmp = BitConverter.GetBytes(command);
            Array.Copy(tmp, 0, buffer, index, tmp.Length);
            index += tmp.Length;

            // The version byte is always written as Version20, whatever CurrentVersion is set to.
            buffer[index++] = Version20; /* Only Version 20 for now... */

            tmp = BitConverter.GetBytes(sessionId);
            // No index advance is needed here. Callers start the payload at HeaderLength (9 =
            // 1+2+2+1+2).
            Array.Copy(tmp, 0, buffer, index, tmp.Length);

            return buffer;
        }

        /// <summary>
        /// Creates stream of an Acknowledge or Not Acknowledge datagram.
        /// Acknowledge) Command: DataAck   (0x102)
        ///              SessionID: -
        ///
        /// Not Acknowledge) Command: DataNack   (0x103)
        ///                  SessionID: -
        /// </summary>
        /// <param name="ack">If true returns Ackknowledge buffer, otherwise a NotAcknowledge buffer.</param>
        /// <returns>The buffer.</returns>
        public static byte[] CreateAcknowledgeStream(ushort sessionId, bool ack = true)
        {
            // Session id 0 is reserved as invalid. All builders return null for it rather than
            // throwing.
            if (!IsValidSessionId(sessionId))
            {
                return null;
            }

            try
            {
                int index = HeaderLength;
                byte[] buffer = new byte[AcknowledgeDatagramLength];

                /* Make header */
                if (ack)
                {
                    // CreateHeader allocates a new array, so the array created above is used only
                    // for its Length.
                    buffer = Datagram.CreateHeader(sessionId,
                                                   buffer.Length,
                                                   (ushort)Command.DataAck);
                }
                else
                {
                    buffer = Datagram.CreateHeader(sessionId,
                                                   buffer.Length,
                                                   (ushort)Command.DataNack);
                }

                /* Last ReceivedCmd is by default Success to be the counter part of an acknowledge, when sending */
                byte[] tmp = BitConverter.GetBytes((ushort)ErrorStatus.Success);
                // Index starts at HeaderLength (9), so the status occupies bytes 9..10 and the CRC
                // bytes 11..12. That makes 13 bytes in total.
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                Crc16Genibus crcEngine = new Crc16Genibus();
                // The CRC covers every byte before the footer, including the start character. It
                // is computed before escaping, so both ends must check it over unescaped data.
                tmp = BitConverter.GetBytes(crcEngine.CalcHash(buffer, 0, buffer.Length - FooterLength));
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                // This is a consistency check between the written fields and the declared
                // constant. A mismatch yields null instead of a malformed frame.
                if (index != AcknowledgeDatagramLength)
                {
                    return null;
                }
                else
                {
                    // Escaping comes last, so the escaped length can exceed the length field. The
                    // length field always describes the unescaped form.
                    return SerialProtocolParser.Escape(buffer);
                }
            }
            catch (Exception)
            {
                // Every builder returns null on any failure. Callers must check for null before
                // sending.
                return null;
            }
        }

        /// <summary>
        /// Creates the stream of a Faulty datagram.
        /// Command:  Faulty
        /// SessionID: -
        /// </summary>
        /// <param name="reqLength">Requested length.</param>
        /// <param name="reqCmd">Requested command.</param>
        /// <param name="reqVer">Requested version.</param>
        /// <param name="error">Request error status.</param>
        /// <param name="sessionId">Session identifier.</param>
        /// <returns>The stream.</returns>
        public static byte[] CreateFaultyStream(ushort reqLength, Command reqCmd, byte reqVer, ErrorStatus error, ushort sessionId)
        {
            // Faulty datagrams put the rejected request's fields back on the wire so the peer can
            // tell which frame failed.
            return CreateFaultyStream(new Faulty(reqLength, reqCmd, reqVer, error), sessionId);
        }

        /// <summary>
        /// Creates the stream of a Faulty datagram.
        /// Command:  Faulty
        /// SessionID: -
        /// </summary>
        /// <param name="faulty">Faulty.</param>
        /// <param name="sessionId">Session identifier.</param>
        /// <returns>The stream.</returns>
        public static byte[] CreateFaultyStream(Faulty faulty, ushort sessionId)
        {
            if (!IsValidSessionId(sessionId))
            {
                return null;
            }

            try
            {
                int index = HeaderLength;
                byte[] buffer = new byte[FaultyDatagramLength];

                /* Make header */
                buffer = Datagram.CreateHeader(sessionId,
                                               buffer.Length,
                                               (ushort)Command.Faulty);

                /* Client: RequestLength */
                byte[] tmp = BitConverter.GetBytes(faulty.RequestLength);
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                /* Client: RequestCmd */
                tmp = BitConverter.GetBytes((ushort)faulty.RequestCmd);
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                /* Client: RequestVersion */
                buffer[index] = (byte)faulty.RequestVersion;
                index += sizeof(byte);

                /* Client: Error */
                tmp = BitConverter.GetBytes((ushort)faulty.Error);
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                Crc16Genibus crcEngine = new Crc16Genibus();
                tmp = BitConverter.GetBytes(crcEngine.CalcHash(buffer, 0, buffer.Length - FooterLength));
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                // Expected total is 9 + 7 + 2 = 18 bytes.
                if (index != FaultyDatagramLength)
                {
                    return null;
                }
                else
                {
                    return SerialProtocolParser.Escape(buffer);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the stream of a SetSessionID datagram.
        /// SessionID: -
        /// </summary>
        /// <param name="lastReceived">Last received command which has to be acknowledged.</param>
        /// <param name="lastSent">Last send command on the other side which should be re-acknowledged.</param>
        /// <param name="sessionId">Session identifier.</param>
        /// <returns>The stream.</returns>
        public static byte[] CreateSetSessionIdStream(ushort lastReceived, ushort lastSent, ushort sessionId)
        {
            return CreateSetSessionIdStream(new SetSessionId(lastReceived, lastSent), sessionId);
        }

        public static byte[] CreateSetSessionIdStream(SetSessionId setSessionId, ushort sessionId)
        {
            if (!IsValidSessionId(sessionId))
            {
                return null;
            }

            try
            {
                int index = HeaderLength;
                byte[] buffer = new byte[SetSessionIdDatagramLength];

                /* Make header */
                buffer = Datagram.CreateHeader(sessionId,
                                               buffer.Length,
                                               (ushort)Command.SessionIdSet);

                /* SessionID: LastReceived */
                byte[] tmp = BitConverter.GetBytes(setSessionId.LastReceived);
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                /* SessionID: LastSent */
                tmp = BitConverter.GetBytes(setSessionId.LastSent);
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                Crc16Genibus crcEngine = new Crc16Genibus();
                tmp = BitConverter.GetBytes(crcEngine.CalcHash(buffer, 0, buffer.Length - FooterLength));
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                // The datagram is 15 bytes: the 9-byte header, the 4 payload bytes and the CRC.
                if (index != SetSessionIdDatagramLength)
                {
                    return null;
                }
                else
                {
                    return SerialProtocolParser.Escape(buffer);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the stream of a SendData datagram.
        /// Command:  DataSend (0x101)
        /// SessionID: -
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="sessionId">Session identifier.</param>
        /// <returns>The stream.</returns>
        public static byte[] CreateSendDataStream(byte[] payload, ushort sessionId)
        {
            // An empty payload gives no stream. Escape would also reject an empty buffer, but a
            // send frame always has a header anyway.
            if (payload == null || payload.Length == 0)
            {
                return null;
            }

            if (!IsValidSessionId(sessionId))
            {
                return null;
            }

            try
            {
                // The cast to ushort wraps silently when a payload is above 65526 bytes. The
                // length is not checked against MaximumFragmentLength here.
                ushort datagramLength = (ushort)(HeaderLength + payload.Length + FooterLength);
                int index = HeaderLength;
                byte[] buffer = new byte[datagramLength];

                /* Make header */
                buffer = Datagram.CreateHeader(sessionId,
                                               buffer.Length,
                                               (ushort)Command.DataSend);

                Array.Copy(payload, 0, buffer, index, payload.Length);
                index += payload.Length;

                // This confirms the payload ends exactly where the 2-byte CRC footer begins.
                if (index != datagramLength - FooterLength)
                {
                    return null;
                }

                Crc16Genibus crcEngine = new Crc16Genibus();
                byte[] tmp = BitConverter.GetBytes(crcEngine.CalcHash(buffer, 0, buffer.Length - FooterLength));
                Array.Copy(tmp, 0, buffer, index, tmp.Length);
                index += tmp.Length;

                if (index != datagramLength)
                {
                    return null;
                }
                else
                {
                    return SerialProtocolParser.Escape(buffer);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts to stream to datagram.
        /// </summary>
        /// <returns>
        /// - ErrorStatus.Success: On success with the relevant output datagram type: Acknowledge, NotAcknowledge, SetSessionId, Faulty, SendPayload</param>
        /// - ErrorStatus.InvalidLength: Output datagram type is not determined</param>
        /// - ErrorStatus.InvalidFormat: Output datagram type is not determined</param>
        /// - ErrorStatus.ErrorParsePayload: Output datagram type is not determined</param>
        /// - ErrorStatus.UnknownCommand: Output datagram type is not determined</param>
        /// </returns>
        /// <param name="stream">The raw stream.</param>
        /// <param name="datagram">The determined output datagram.</param>
        public static ErrorStatus StreamToDatagram(byte[] stream, out Datagram datagram)
        {
            datagram = null;

            // The shortest parseable frame is 11 bytes: a 9-byte header plus a 2-byte CRC, with an
            // empty payload. This length is checked on the escaped input.
            if (stream == null || stream.Length == 0 || stream.Length < HeaderLength + FooterLength)
            {
                return ErrorStatus.InvalidLength;
            }

            // The start character is never escaped at index 0, so it can be checked before
            // unescaping.
            if (stream[0] != SerialProtocolParser.StartCharacter)
            {
                return ErrorStatus.InvalidFormat;
            }

            byte[] unescaped;
            try
            {
                // Unescape throws on inconsistent lengths. That is reported as a payload parse
                // error.
                unescaped = SerialProtocolParser.Unescape(stream, out int tmpCount);
            }
            catch (Exception)
            {
                return ErrorStatus.ErrorParsePayload;
            }

            // The datagram is assigned before later checks can fail. On a non-success return the
            // caller still receives it with Raw set, and possibly Hdr.
            datagram = new Datagram
            {
                Raw = new RawBinary(stream, unescaped)
            };

            // ParseRaw keeps a command value that the enum does not define; the switch below
            // reports it as UnknownCommand.
            if (!ParseRaw(unescaped, out Header h, out byte[] payload))
            {
                return ErrorStatus.ErrorParsePayload;
            }

            datagram.Hdr = h;

            int index;
            switch (datagram.Hdr.Cmd)
            {
                case Command.SessionIdSet:
                    // Extra trailing payload bytes beyond 4 are ignored.
                    if (payload.Length < SetSessionIdPayloadLength)
                    {
                        return ErrorStatus.InvalidLength;
                    }

                    /* SetSessionId: LastReceived and LastSent */
                    index = 0;

                    ushort lastReceived = BitConverter.ToUInt16(payload, index);
                    index += sizeof(ushort);

                    ushort lastSent = BitConverter.ToUInt16(payload, index);

                    datagram.SetSessionId = new SetSessionId(lastReceived, lastSent);
                    break;

                case Command.DataSend:
                    datagram.Payload = new SendPayload(payload);
                    break;

                case Command.DataAck:
                    if (payload.Length < sizeof(ushort))
                    {
                        return ErrorStatus.InvalidLength;
                    }

                    index = 0;
                    ushort rcv = BitConverter.ToUInt16(payload, index);

                    try
                    {
                        ErrorStatus estatus = ToErrorStatus(rcv);
                        // Only a Success status is accepted in an ack or nack. Any other known
                        // status is treated as a parse error.
                        if (estatus != ErrorStatus.Success)
                        {
                            return ErrorStatus.ErrorParsePayload;
                        }

                        datagram.Ack = new Acknowledge(estatus);
                    }
                    catch (Exception)
                    {
                        return ErrorStatus.ErrorParsePayload;
                    }

                    break;

                case Command.DataNack:
                    if (payload.Length < sizeof(ushort))
                    {
                        return ErrorStatus.InvalidLength;
                    }

                    index = 0;
                    rcv = BitConverter.ToUInt16(payload, index);

                    try
                    {
                        ErrorStatus estatus = ToErrorStatus(rcv);
                        if (estatus != ErrorStatus.Success)
                        {
                            return ErrorStatus.ErrorParsePayload;
                        }

                        datagram.Ack = new NotAcknowledge(estatus);
                    }
                    catch (Exception)
                    {
                        return ErrorStatus.ErrorParsePayload;
                    }

                    break;

                case Command.Faulty:
                    // The Faulty payload layout is 2+2+1+2 = 7 bytes, in the same order that
                    // CreateFaultyStream writes it.
                    if (payload.Length < FaultyPayloadLength)
                    {
                        return ErrorStatus.InvalidLength;
                    }

                    index = 0;

                    /* Client: RequestLength */
                    ushort requestLength = BitConverter.ToUInt16(payload, index);
                    index += sizeof(ushort);

                    /* Client: RequestCmd */
                    ushort tmpCmd = BitConverter.ToUInt16(payload, index);
                    Command cmd;
                    try 
                    { 
                        cmd = ToCommand(tmpCmd);
                    } 
                    catch (Exception) 
                    { 
                        return ErrorStatus.ErrorParsePayload; 
                    }

                    index += sizeof(ushort);

                    /* Client: RequestVersion */
                    byte version = payload[index];
                    index += sizeof(byte);

                    /* Client: Error */
                    rcv = BitConverter.ToUInt16(payload, index);
                    ErrorStatus error;
                    try 
                    { 
                        error = ToErrorStatus(rcv); 
                    }
                    catch (Exception) 
                    { 
                        return ErrorStatus.ErrorParsePayload; 
                    }

                    datagram.Error = new Faulty(requestLength, cmd, version, error);
                    break;

                default:
                    // IsValidCommand lists the same five commands handled above.
                    return ErrorStatus.UnknownCommand;
            }

            return ErrorStatus.Success;
        }

        /// <summary>
        /// Determines whether this instance is valid length the specified length.
        /// Check minimum and maximum length.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid length the specified length; otherwise, <c>false</c>.</returns>
        /// <param name="length">Length.</param>
        public static bool IsValidLength(ushort length)
        {
            // The valid range is 11..4096 bytes of unescaped datagram length.
            return length >= HeaderLength + FooterLength && length <= MaximumFragmentLength;
        }

        /// <summary>
        /// Determines whether this instance is valid command the specified cmd.
        /// Check available enums.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid command the specified cmd; otherwise, <c>false</c>.</returns>
        /// <param name="cmd">Cmd.</param>
        public static bool IsValidCommand(Command cmd)
        {
            return cmd == Command.SessionIdSet ||
                   cmd == Command.Faulty ||
                   cmd == Command.DataSend ||
                   cmd == Command.DataAck ||
                   cmd == Command.DataNack;
        }

        /// <summary>
        /// Determines whether this instance is valid version the specified version.
        /// Currently available version: 32
        /// </summary>
        /// <returns><c>true</c> if this instance is valid version the specified version; otherwise, <c>false</c>.</returns>
        /// <param name="version">Version.</param>
        public static bool IsValidVersion(byte version)
        {
            return version == CurrentVersion;
        }

        /// <summary>
        /// Determines whether this instance is valid session identifier the specified sessionId.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid session identifier the specified sessionId; otherwise, <c>false</c>.</returns>
        /// <param name="sessionId">Session identifier.</param>
        public static bool IsValidSessionId(ushort sessionId)
        {
            return sessionId != InvalidSessionID;
        }

        /// <summary>
        /// Determines whether this instance is valid crc the specified crc.
        /// It provides only a quick check.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid crc the specified crc; otherwise, <c>false</c>.</returns>
        /// <param name="crc">Crc.</param>
        public static bool IsValidCrc(ushort crc)
        {
            // A CRC value of 0 is rejected even though a real CRC can compute to 0. As the summary
            // says, this is only a quick check.
            return crc != InvalidCrcValue;
        }

        /// <summary>
        /// Determines whether the datagram's header is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid header; otherwise, <c>false</c>.</returns>
        public bool IsValidHeader()
        {
            if (Hdr == null)
            {
                return false;
            }

            return 
                IsValidLength(Hdr.Length) && 
                IsValidCommand(Hdr.Cmd) && 
                IsValidVersion(Hdr.Version) && 
                IsValidSessionId(Hdr.SessionId) && 
                IsValidCrc(Hdr.Crc);
        }

        /// <summary>
        /// Check the provided stream whether it is a Full or Partial serial protocol fragment or a Junk.
        /// </summary>
        /// <returns>Returns Full if the whole length of a serial protocol fragment is in the stream,
        /// Partial if the stream is incomplete or Junk when the data is definitely a junk.</returns>
        /// <param name="stream">Stream.</param>
        /// <param name="length">Number of valid bytes in the buffer stream (relevance).</param>
        public static FragmentState IsFullSerialProtocolFragment(byte[] stream, int length)
        {
            // A zero length or a length beyond the buffer is classed as junk, not partial.
            if (stream == null || stream.Length < length || length == 0)
            {
                return FragmentState.Junk;
            }

            // Fewer than 12 raw bytes cannot hold even a one-byte send frame. The only test is
            // whether the data begins like a frame.
            if (length < MinimumFragmentLength)
            {
                /* Start partly Parsing */
                if (stream[0] != SerialProtocolParser.StartCharacter)
                {
                    return FragmentState.Junk;
                }

                return FragmentState.Partial;
            }

            // Only the first length bytes are considered. The buffer may be larger than the
            // received data.
            byte[] dest = new byte[length];
            Array.Copy(stream, dest, length);
            byte[] unescaped;

            try
            {
                // The count of unescaped bytes may be smaller than length. The fragment-length
                // comparison below uses the unescaped size.
                unescaped = SerialProtocolParser.Unescape(dest, out int tmpCount);
            }
            catch (Exception)
            {
                return FragmentState.Junk;
            }

            /* Check Start character */
            if (unescaped[0] != SerialProtocolParser.StartCharacter)
            {
                return FragmentState.Junk;
            }

            /* At least 3 unescaped bytes needed to get length of fragment:
             * StartCharacter = 1 byte
             * Length = 2 bytes
             * Others = 9 bytes
             */
            if (unescaped.Length < MinimumFragmentLength)
            {
                return FragmentState.Partial;
            }

            // The length field sits at offset 1, right after the start character. It is read from
            // unescaped data because the field bytes themselves may have been escaped.
            ushort unescapedFragmentLength = BitConverter.ToUInt16(unescaped, 1);
            // The minimum here is 12 (a one-byte send frame), while IsValidLength and ParseRaw
            // accept 11. A frame of 11 bytes is therefore called junk by this method.
            if (unescapedFragmentLength < MinimumFragmentLength || 
                unescapedFragmentLength > MaximumFragmentLength)
            {
                return FragmentState.Junk;
            }

            // Extra bytes beyond the declared length still count as Full. The caller must trim the
            // frame to the declared length.
            if (unescapedFragmentLength > unescaped.Length)
            {
                return FragmentState.Partial;
            }

            return FragmentState.Full;
        }

        /// <summary>
        /// Parses datagram's raw stream (unescaped).
        /// </summary>
        /// <returns><c>true</c>, if raw was parsed, <c>false</c> on error.</returns>
        /// <param name="unescaped">Unescaped raw stream.</param>
        /// <param name="header">Datagram header.</param>
        /// <param name="payload">Datagram payload.</param>
        private static bool ParseRaw(byte[] unescaped, out Header header, out byte[] payload)
        {
            header = null;
            payload = null;

            int i = 1;

            if (unescaped[0] != SerialProtocolParser.StartCharacter)
            {
                return false;
            }

            // This uses the same 11..4096 bounds as IsValidLength, applied to the actual buffer
            // size.
            if (unescaped.Length < HeaderLength + FooterLength || unescaped.Length > MaximumFragmentLength)
            {
                return false;
            }

            ushort datagramLength = BitConverter.ToUInt16(unescaped, i);

            // The declared length may be shorter than the buffer. Any trailing bytes are not
            // copied into the payload.
            if (datagramLength < HeaderLength + FooterLength || 
                datagramLength > MaximumFragmentLength ||
                datagramLength > unescaped.Length)
            {
                return false;
            }

            /* Header + RawDataLength + FooterLength */
            ushort rawDataLength = (ushort)(datagramLength - (HeaderLength + FooterLength));

            i += sizeof(ushort);
            // An unknown command is kept here, so StreamToDatagram can report it as such.
            Command cmd = (Command)BitConverter.ToUInt16(unescaped, i);

            i += sizeof(ushort);
            byte version = unescaped[i];

            i += sizeof(byte);
            ushort sessionId = BitConverter.ToUInt16(unescaped, i);
            
            /* Move to the payload section */
            i += sizeof(ushort);

            /* Payload section */
            if (rawDataLength > unescaped.Length - (HeaderLength + FooterLength))
            {
                return false;
            }

            payload = new byte[rawDataLength];
            Array.Copy(unescaped, i, payload, 0, rawDataLength);

            /* Move after the payload, to CRC section */
            i += rawDataLength;

            // The CRC is read at the declared end of the datagram, offset datagramLength - 2.
            ushort unescapedCrc = BitConverter.ToUInt16(unescaped, i);

            Crc16Genibus crcEngine = new Crc16Genibus();
            // The CRC is calculated over the whole buffer minus 2, not over the declared length.
            // The two agree only when the buffer has no trailing bytes.
            ushort calcCrc = crcEngine.CalcHash(unescaped, 0, unescaped.Length - FooterLength);

            if (unescapedCrc != calcCrc)
            {
                return false;
            }

            header = new Header(datagramLength, cmd, version, sessionId, unescapedCrc);

            return true;
        }

        /// <summary>
        /// Fragment searching state.
        /// </summary>
        public enum FragmentState
        {
            /// <summary>
            /// Unknown data in stream
            /// </summary>
            Junk = 0,
            /// <summary>
            /// Partial data in stream
            /// </summary>
            Partial = 1,
            /// <summary>
            /// Datagram in stream
            /// </summary>
            Full = 2,
        }
    }
}
