/*
 * Writes a Token as a three-element MessagePack array in key order: type, compressed value, then
 * compressed identifier. It rebuilds the token by setting those properties in the same order. That
 * order matters on read, because setting TokenIdCompressed with an empty string looks up jti in
 * the Value that the ValueCompressed setter has just built.
 */
using System.Buffers;
using MessagePack;
using MessagePack.Formatters;

#nullable disable
#pragma warning disable 219

namespace MessagePack.Formatters.callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    public sealed class TokenFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Token>
    {

        public void Serialize(ref MessagePackWriter writer, global::callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Token value, MessagePackSerializerOptions options)
        {
            // A null token is written as nil, which Deserialize maps back to null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteArrayHeader(3);
            formatterResolver.GetFormatterWithVerify<global::callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType>().Serialize(ref writer, value.TokenType, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.IEnumerable<string>>().Serialize(ref writer, value.ValueCompressed, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.TokenIdCompressed, options);
        }

        public global::callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Token Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts one nesting level against the security depth limit; the decrement before
            // returning restores it.
            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // The parameterless constructor leaves TokenId and Value empty, and a short array
            // keeps those values.
            var ____result = new global::callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Token();

            // Reading by position tolerates other lengths: missing elements keep their defaults
            // and extra ones are skipped, so a two-element array leaves TokenId empty instead of
            // taking it from jti.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.TokenType = formatterResolver.GetFormatterWithVerify<global::callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.ValueCompressed = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.IEnumerable<string>>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.TokenIdCompressed = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.Depth--;
            return ____result;
        }
    }
}
