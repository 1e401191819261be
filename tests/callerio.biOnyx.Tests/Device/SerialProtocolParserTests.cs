/*
 * Tests the serial framing of SerialProtocolParser and Datagram: escaping and unescaping, cutting
 * a byte stream into frames, and how received and sent frames are judged. Frame builds a complete
 * escaped frame with a valid CRC, so each StreamToDatagram test fails only on the one property it
 * targets.
 */
using System;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using Xunit;

namespace callerio.biOnyx.Tests.Device
{
    public class SerialProtocolParserTests
    {
        [Fact]
        public void EscapeKeepsOnlyTheLeadingStartCharacterAndUnescapeRestoresTheFrame()
        {
            // The body repeats the start character and holds other bytes the escaping touches; the
            // leading start character must stay as it is.
            byte[] frame = { SerialProtocolParser.StartCharacter, 0x01, 0x23, 0x3c, 0x7f };

            byte[] escaped = SerialProtocolParser.Escape(frame);

            // Two body bytes each become a two-byte pair, so five bytes grow to seven; the leading
            // byte is unchanged.
            Assert.Equal(new byte[] { 0x23, 0x01, 0x3c, 0x03, 0x3c, 0x1c, 0x7f }, escaped);
            // Unescape must give back the exact original frame and count one for each escaped
            // pair, which is 2 here.
            Assert.Equal(frame, SerialProtocolParser.Unescape(escaped, out int escapedCount));
            Assert.Equal(2, escapedCount);
        }

        [Fact]
        public void DissectListsTheFirstFrameOfAStreamThatStartsWithAFrame()
        {
            // Two start characters mark two frames; nothing follows the second one to close it.
            byte[] stream = { SerialProtocolParser.StartCharacter, 0x01, 0x02, SerialProtocolParser.StartCharacter, 0x03 };

            var frames = SerialProtocolParser.Dissect(stream, out byte[] firstRemain, out byte[] lastRemain);

            // Only the first frame is closed, by the second start character, so it is the only
            // frame returned.
            Assert.Equal(new[] { new byte[] { SerialProtocolParser.StartCharacter, 0x01, 0x02 } }, frames);
            // The stream begins with a start character, so there are no stray bytes in front of
            // the first frame.
            Assert.Empty(firstRemain);
            // The unclosed last frame is handed back for the caller to finish once more bytes
            // arrive.
            Assert.Equal(new byte[] { SerialProtocolParser.StartCharacter, 0x03 }, lastRemain);
        }

        /// <summary>
        /// A frame with session id 1, the given command and payload and a valid CRC, escaped.
        /// </summary>
        private static byte[] Frame(ushort command, params byte[] payload)
        {
            // The length covers header, payload and footer, and it is written into the frame
            // before escaping, so it counts unescaped bytes.
            var frame = new byte[Datagram.HeaderLength + payload.Length + Datagram.FooterLength];
            frame[0] = SerialProtocolParser.StartCharacter;
            BitConverter.GetBytes((ushort)frame.Length).CopyTo(frame, 1);
            BitConverter.GetBytes(command).CopyTo(frame, 3);
            frame[5] = Datagram.CurrentVersion;
            BitConverter.GetBytes((ushort)1).CopyTo(frame, 6);
            payload.CopyTo(frame, Datagram.HeaderLength);
            // The CRC covers every byte before the footer, length and command included. Escaping
            // comes after it, so the CRC is taken over the unescaped bytes.
            ushort crc = new Crc16Genibus().CalcHash(frame, 0, frame.Length - Datagram.FooterLength);
            BitConverter.GetBytes(crc).CopyTo(frame, frame.Length - Datagram.FooterLength);
            return SerialProtocolParser.Escape(frame);
        }

        [Fact]
        public void StreamToDatagramReportsACommandTheEnumLacksAsUnknownCommand()
        {
            // 0x105 is the command value the test name describes as missing from the Command enum.
            // The two payload bytes keep a length error from being reported first.
            Assert.Equal(ErrorStatus.UnknownCommand, Datagram.StreamToDatagram(Frame(0x105, 0x00, 0x00), out _));
        }

        [Theory]
        [InlineData(Command.DataAck)]
        [InlineData(Command.DataNack)]
        public void StreamToDatagramReportsAnAcknowledgeWithoutItsStatusAsInvalidLength(Command command)
        {
            // A single payload byte is too short for the status an acknowledge carries, which
            // StreamToDatagram reports as InvalidLength.
            Assert.Equal(ErrorStatus.InvalidLength, Datagram.StreamToDatagram(Frame((ushort)command, 0x00), out _));
        }

        [Fact]
        public void ASendFrameWithOneByteIsAFullFragment()
        {
            byte[] stream = Datagram.CreateSendDataStream(new byte[] { 0x01 }, 1);

            // The whole built stream is passed as the received length, so the check sees one
            // complete fragment.
            Assert.Equal(Datagram.FragmentState.Full, Datagram.IsFullSerialProtocolFragment(stream, stream.Length));
        }
    }
}
