/*
 * Helpers for request URIs: one joins key/value pairs into a query string, the other replaces
 * GUIDs in text before that text goes into exception messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace callerio.biOnyx.Mobile.Core.DataAccess
{
    public static class Extensions
    {
        /// <summary>
        /// Matches 32 hex digits grouped 8-4-4-4-12, with each hyphen optional; a match that takes
        /// more than two seconds throws RegexMatchTimeoutException.
        /// </summary>
        private static readonly Regex GuidRegex = new Regex(@"[0-9A-Fa-f]{8}[-]?([0-9A-Fa-f]{4}[-]?){3}[0-9A-Fa-f]{12}?", RegexOptions.None, TimeSpan.FromSeconds(2));

        /// <summary>
        /// Pairs are joined in order as key=value with &amp; between them and no escaping. For
        /// example, (a,1),(b,2) gives a=1&amp;b=2, and no pairs give an empty string.
        /// </summary>
        public static string ToQueryString(this IEnumerable<KeyValuePair<string, string>> values)
        {
            var sb = new StringBuilder();

            var first = true;
            foreach (var kvP in values)
            {
                if (!first)
                {
                    sb.Append("&" + kvP.Key + "=" + kvP.Value);
                }
                else
                {
                    sb.Append(kvP.Key + "=" + kvP.Value);
                    first = false;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Every match becomes the all-zero GUID string, so ids in the URI do not show in the
        /// message.
        /// </summary>
        public static string MaskGuid(this string s)
        {
            return GuidRegex.Replace(s, System.Guid.Empty.ToString());
        }
    }
}
