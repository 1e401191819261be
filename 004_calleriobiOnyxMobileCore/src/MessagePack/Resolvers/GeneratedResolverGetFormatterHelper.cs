/*
 * Maps each of three exact types to a small number and turns that number into a new formatter
 * instance; any other type gives null.
 */
using System;
using System.Collections.Generic;
using MessagePack;

namespace MessagePack.Resolvers
{
    internal static class GeneratedResolverGetFormatterHelper
    {
        static readonly global::System.Collections.Generic.Dictionary<Type, int> lookup;

        static GeneratedResolverGetFormatterHelper()
        {
            lookup = new global::System.Collections.Generic.Dictionary<Type, int>(3)
            {
                {typeof(global::System.Collections.Generic.IEnumerable<string>), 0 },
                {typeof(global::callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType), 1 },
                {typeof(global::callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Token), 2 },
            };
        }

        internal static object GetFormatter(Type t)
        {
            int key;
            // Matching is by exact Type, so a List<string> isn't found here; only the declared
            // IEnumerable<string> is.
            if (!lookup.TryGetValue(t, out key)) return null;

            switch (key)
            {
                // Case 0 uses the library's interface-enumerable formatter for string sequences,
                // while cases 1 and 2 use the formatters written for TokenType and Token.
                case 0: return new global::MessagePack.Formatters.InterfaceEnumerableFormatter<string>();
                case 1: return new global::MessagePack.Formatters.callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenTypeFormatter();
                case 2: return new global::MessagePack.Formatters.callerio.biOnyx.Mobile.Core.LocalMode.DataModel.TokenFormatter();
                default: return null;
            }
        }
    }
}
