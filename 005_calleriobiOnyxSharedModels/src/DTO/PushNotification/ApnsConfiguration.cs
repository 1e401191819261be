using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    /// <summary>
    /// APNs payload whose title and body refer to placeholders for each language, filled in when
    /// the notification is sent.
    /// </summary>
    public class ApnsConfiguration
    {

        public ApsConfiguration aps { get; set; }
        public Dictionary<string, string> data { get; set; }

        public ApnsConfiguration(
            string language,
            params (string key, string value)[] dataKeyValuePairs)
        {
            // Duplicate keys make ToDictionary throw, and so do the Add calls below when a pair
            // already uses "title" or "body".
            var data = dataKeyValuePairs
                .ToDictionary(x => x.key, x => x.value);

            data.Add("title", $"$(title_{language})");
            data.Add("body", $"$(message_{language})");
            // The data dictionary becomes the alert, so the data property is never set and stays
            // null.
            aps = new ApsConfiguration(data);
        }
    }

    public class SilentApnsConfiguration
    {
        /// <summary>
        /// A content-available value of 1 asks APNs for a background push with no alert.
        /// </summary>
        public Dictionary<string, int> aps { get; set; } = new Dictionary<string, int>
        {
            { "content-available", 1}
        };
        /// <summary>
        /// The silent payload and the system id are placeholders filled in when the notification is
        /// sent.
        /// </summary>
        public string silentPayloadJson { get; set; } = "$(silentPayloadJson)";
        public string systemId { get; set; } = "$(systemId)";
    }

    public class ApsConfiguration
    {
        public Dictionary<string, string> alert { get; set; }
        public ApsConfiguration(Dictionary<string, string> alert)
        {
            this.alert = alert;
        }
    }
}
