/*
 * Shapes the APNs payload bodies. ApnsConfiguration puts per-language title and body placeholders
 * in an ApsConfiguration alert and keeps custom key/value pairs under data.
 * SilentApnsConfiguration carries only a content-available flag and fixed placeholders.
 */
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    public class ApnsConfiguration
    {

        public ApsConfiguration aps { get; set; }
        public Dictionary<string, string> data { get; set; }

        public ApnsConfiguration(
            string language,
            params (string key, string value)[] dataKeyValuePairs)
        {
            // Duplicate keys make ToDictionary throw.
            this.data = dataKeyValuePairs
                .ToDictionary(x => x.key, x => x.value);

            var alert = new Dictionary<string, string>();
            // The language is spliced into the placeholder name, so "en" yields "$(title_en)" and
            // "$(message_en)".
            alert.Add("title", $"$(title_{language})");
            alert.Add("body", $"$(message_{language})");
            // The title and body form the alert, and the custom pairs stay in the data property.
            aps = new ApsConfiguration(alert);
        }
    }

    public class SilentApnsConfiguration
    {
        /// <summary>
        /// content-available set to 1 asks APNs for a background delivery with no visible alert.
        /// </summary>
        public Dictionary<string, int> aps { get; set; } = new Dictionary<string, int>
        {
            { "content-available", 1}
        };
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
