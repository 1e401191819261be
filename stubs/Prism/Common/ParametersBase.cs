// Stands in for Prism.Core's ParametersBase: an ordered list of key/value parameters (a key may
// repeat), built from code or from a URI query, read back converted to the type asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Prism.Common
{
    /// <summary>Key/value parameters.</summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        /// <summary>Reads "a=1&amp;b=2" (a leading "?" is skipped); keys and values are URI-unescaped strings.</summary>
        protected ParametersBase(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }

            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var key = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                entries.Add(new KeyValuePair<string, object>(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value.Replace('+', ' '))));
            }
        }

        /// <summary>The first value of the key, or null.</summary>
        public object this[string key]
        {
            get
            {
                foreach (var entry in entries)
                {
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => entries.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));

        /// <summary>The first value of the key converted to <typeparamref name="T"/>; default when the key is missing.</summary>
        public T GetValue<T>(string key)
        {
            foreach (var entry in entries)
            {
                if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                {
                    return (T)Convert(entry.Value, typeof(T));
                }
            }

            return default;
        }

        /// <summary>
        /// The first value of the key converted to <typeparamref name="T"/>; false when the key is
        /// missing or its value can't be converted.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in entries)
            {
                if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                {
                    try
                    {
                        value = (T)Convert(entry.Value, typeof(T));
                        return true;
                    }
                    catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException
                        || e is ArgumentException || e is NotSupportedException)
                    {
                        break;
                    }
                }
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, value);
            }

            if (value is string s)
            {
                var converter = TypeDescriptor.GetConverter(target);
                if (converter.CanConvertFrom(typeof(string)))
                {
                    return converter.ConvertFromString(null, CultureInfo.CurrentCulture, s);
                }
            }

            return System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
        }
    }
}
