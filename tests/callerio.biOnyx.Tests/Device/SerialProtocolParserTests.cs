using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using Xunit;

namespace callerio.biOnyx.Tests.Device
{
    public class SerialProtocolParserTests
    {
        [Fact]
        public void EscapeKeepsOnlyTheLeadingStartCharacterAndUnescapeRestoresTheFrame()
        {
            // Five bytes grow to seven: the first byte stays as it is, and two later bytes are
            // each written as a two-byte pair, so Unescape reports 2.
            byte[] frame = { SerialProtocolParser.StartCharacter, 0x01, 0x23, 0x3c, 0x7f };

            byte[] escaped = SerialProtocolParser.Escape(frame);

            Assert.Equal(new byte[] { 0x23, 0x01, 0x3c, 0x03, 0x3c, 0x1c, 0x7f }, escaped);
            Assert.Equal(frame, SerialProtocolParser.Unescape(escaped, out int escapedCount));
            Assert.Equal(2, escapedCount);
        }

        [Fact]
        public void DissectListsTheFirstFrameOfAStreamThatStartsWithAFrame()
        {
            // The second start character begins a frame that is still incomplete when the stream
            // ends.
            byte[] stream = { SerialProtocolParser.StartCharacter, 0x01, 0x02, SerialProtocolParser.StartCharacter, 0x03 };

            // firstRemain stays empty because the stream begins on a start character; the
            // unfinished frame is returned in lastRemain.
            var frames = SerialProtocolParser.Dissect(stream, out byte[] firstRemain, out byte[] lastRemain);

            Assert.Equal(new[] { new byte[] { SerialProtocolParser.StartCharacter, 0x01, 0x02 } }, frames);
            Assert.Empty(firstRemain);
            Assert.Equal(new byte[] { SerialProtocolParser.StartCharacter, 0x03 }, lastRemain);
        }
    }
}
