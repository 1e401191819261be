/*
 * Writes a TokenType as its underlying integer and reads it back by casting a 32-bit integer, so
 * numbers with no named member round-trip unchanged rather than failing.
 */
using System.Buffers;
using MessagePack;
using MessagePack.Formatters;

#nullable disable
#pragma warning disable 219

namespace MessagePack.Formatters.callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken
{
    public sealed class TokenTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType>
    {

        public void Serialize(ref MessagePackWriter writer, global::callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType value, MessagePackSerializerOptions options)
        {
            writer.Write((int)value);
        }

        public global::callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // No range check happens here; the enum rules on Token apply only when Validate runs.
            return (global::callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType)reader.ReadInt32();

        }
    }
}
