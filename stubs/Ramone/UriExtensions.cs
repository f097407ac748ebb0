// Part of the small replacement for Ramone (see Request.cs): a query string added to an address.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace Ramone
{
    public static class UriExtensions
    {
        /// <summary>
        /// Returns the address with the entries of a dictionary, or the public properties of any
        /// other object, added to its query string, escaped; null values are left out.
        /// </summary>
        public static Uri AddQueryParameters(this Uri url, object parameters)
        {
            if (parameters == null) return url;
            var pairs = parameters is IDictionary dictionary
                ? dictionary.Keys.Cast<object>().Select(k => (Name: Convert.ToString(k, CultureInfo.InvariantCulture), Value: dictionary[k]))
                : parameters.GetType().GetProperties().Select(p => (Name: p.Name, Value: p.GetValue(parameters)));
            var query = string.Join("&", pairs.Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
            if (query.Length == 0) return url;
            var builder = new UriBuilder(url);
            builder.Query = string.IsNullOrEmpty(builder.Query) ? query : builder.Query.TrimStart('?') + "&" + query;
            return builder.Uri;
        }
    }
}
