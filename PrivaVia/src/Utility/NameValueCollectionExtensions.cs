using System;
using System.Collections.Specialized;
using System.Globalization;

namespace PrivaVia
{
    public static class NameValueCollectionExtensions
    {
        /// <summary>
        /// The value under the key converted to T, or defaultValue when the key is missing or empty.
        /// </summary>
        public static T Get<T>(this NameValueCollection collection, string key, T defaultValue)
        {
            var value = collection[key];
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
