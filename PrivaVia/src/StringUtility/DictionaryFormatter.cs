using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PrivaVia.StringUtility
{
    /// <summary>
    /// For more general purpose formatting 
    /// </summary>
    public class DictionaryFormatter : ICustomFormatter, IFormatProvider
    {
        private Dictionary<string, object> _values;

        /// <summary>
        /// Static method for thread safe access to a DictionaryFormatter per proposed invocation, given a parameter dictionary.
        /// </summary>
        public static string Format(string format, Dictionary<string, object> parameters)
        {
            var formatter = new DictionaryFormatter(parameters);
            // Only format items such as {name} reach the custom formatter; the single Empty
            // argument fills every {0}-style index slot.
            return string.Format(formatter, format, string.Empty);
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public DictionaryFormatter(Dictionary<string, object> values)
        {
            _values = values;
        }

        /// <summary>
        /// Format the provided string to the desired format
        /// </summary>
        /// <param name="format">What is going to be formatted</param>
        /// <returns>The formatted string</returns>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // The format text after the colon in a placeholder is used as the dictionary key. A
            // key with a null value becomes an empty string.
            if(_values.ContainsKey(format))
                return (_values[format] ?? string.Empty).ToString();

            // A missing key throws rather than leaving the placeholder unfilled.
            throw new ArgumentException(string.Format("No value provided for '{0}'", format));
        }

        /// <summary>
        /// Simple functor for requested format string type
        /// </summary>
        public object GetFormat(Type formatType)
        {
            // string.Format asks for an ICustomFormatter; returning this sends every format item
            // to Format above.
            if(formatType == typeof(ICustomFormatter))
                return this;
            return null;
        }
    }

}
