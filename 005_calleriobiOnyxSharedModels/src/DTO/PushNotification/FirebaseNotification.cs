/*
 * Builds Firebase message bodies. The shared base turns key/value pairs into the data map,
 * FirebaseNotification adds a per-language title and body placeholder block, and
 * SilentFirebaseNotification sends the data map alone.
 */
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public class FirebaseNotification : BaseFirebaseNotification
    {
        public Dictionary<string, string> notification { get; set; }

        public FirebaseNotification(
            string language,
            params (string key, string value)[] dataKeyValuePairs)
            : base(dataKeyValuePairs)
        {
            // With language "de" the block holds "$(title_de)" and "$(message_de)".
            notification = new Dictionary<string, string>
            {
                { "title", $"$(title_{language})" },
                { "body", $"$(message_{language})" }
            };
        }
    }

    public class SilentFirebaseNotification : BaseFirebaseNotification
    {
        public SilentFirebaseNotification(
            params (string key, string value)[] dataKeyValuePairs)
            : base(dataKeyValuePairs)
        {
        }
    }

    public class BaseFirebaseNotification
    {
        public Dictionary<string, string> data { get; set; }

        public BaseFirebaseNotification(
            params (string key, string value)[] dataKeyValuePairs)
        {
            // No pairs give an empty map, and a repeated key makes ToDictionary throw
            // ArgumentException.
            data = dataKeyValuePairs
                .ToDictionary(x => x.key, x => x.value);
        }
    }
}
