using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace callerio.biOnyx.Shared.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// The object's public readable properties as name/value text, for telemetry and logs; an
        /// HTTP response gives its status code, reason and request. Null gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ToPayloadDictionary(this object value)
        {
            var result = new Dictionary<string, string>();
            if (value == null)
            {
                return result;
            }

            if (value is System.Net.Http.HttpResponseMessage response)
            {
                result["StatusCode"] = ((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture);
                result["ReasonPhrase"] = response.ReasonPhrase ?? string.Empty;
                result["RequestMethod"] = response.RequestMessage?.Method?.Method ?? string.Empty;
                result["RequestUri"] = response.RequestMessage?.RequestUri?.ToString() ?? string.Empty;
                return result;
            }

            if (value is string || value.GetType().IsPrimitive)
            {
                result["Value"] = value.ToString();
                return result;
            }

            foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object propertyValue;
                try
                {
                    propertyValue = property.GetValue(value);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }

                result[property.Name] = propertyValue switch
                {
                    null => string.Empty,
                    string s => s,
                    IEnumerable e => "[" + string.Join(", ", e.Cast<object>()) + "]",
                    _ => propertyValue.ToString(),
                };
            }

            return result;
        }

        /// <summary>
        /// The text between the first <paramref name="start"/> and the following <paramref name="end"/>;
        /// empty when either is missing.
        /// </summary>
        public static string Between(this string value, string start, string end)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var from = value.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
            {
                return string.Empty;
            }

            from += start.Length;
            var to = value.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? string.Empty : value.Substring(from, to - from);
        }

        /// <summary>
        /// The text cut to at most <paramref name="maxLength"/> characters.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }

            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// True for no collection and for an empty one.
        /// </summary>
        public static bool NullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// Adds the items one by one (for collections without AddRange).
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
