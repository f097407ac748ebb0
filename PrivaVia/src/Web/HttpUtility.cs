/*
 * Parses a URL query string into a NameValueCollection whose ToString rebuilds a query. The public
 * overloads validate their arguments and strip one leading '?'. They then fill a private
 * collection subclass through the internal parser, which walks '&'-separated pairs and
 * percent-decodes names and values with the chosen encoding (UTF-8 by default).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace PrivaVia.Web
{
    public sealed class HttpUtility
    {
        public static NameValueCollection ParseQueryString(string query)
        {
            return ParseQueryString(query, Encoding.UTF8);
        }

        public static NameValueCollection ParseQueryString(string query, Encoding encoding)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));

            // An empty query or a lone '?' yields an empty collection without parsing.
            if (query.Length == 0 || (query.Length == 1 && query[0] == '?'))
            {
                return new HttpQSCollection();
            }

            if (query[0] == '?')
            {
                query = query.Substring(1);
            }

            var result = new HttpQSCollection();
            ParseQueryString(query, encoding, result);
            return result;
        }

        internal static void ParseQueryString(string query, Encoding encoding, NameValueCollection result)
        {
            if (query.Length == 0)
                return;
            
            // The whole query is HTML-decoded before splitting, so "&amp;" becomes '&' and
            // separates pairs.
            string decoded = WebUtility.HtmlDecode(query);
            int decodedLength = decoded.Length;
            int namePos = 0;
            bool first = true;
            // Each pass handles one pair starting at namePos. The loop ends through the break once
            // the last pair, the one with no '&' after it, has been added.
            while (namePos <= decodedLength)
            {
                int valuePos = -1, valueEnd = -1;
                for (int q = namePos; q < decodedLength; q++)
                {
                    // Only the first '=' in a pair splits name from value, so "a=b=c" gives name
                    // "a" and value "b=c".
                    if (valuePos == -1 && decoded[q] == '=')
                    {
                        valuePos = q + 1;
                    }
                    else if (decoded[q] == '&')
                    {
                        valueEnd = q;
                        break;
                    }
                }

                if (first)
                {
                    first = false;
                    // A second leading '?' is also skipped, because the public overload has
                    // already stripped one.
                    if (decoded[namePos] == '?')
                        namePos++;
                }

                string name;
                if (valuePos == -1)
                {
                    // A segment without '=' is stored as a value under a null name: "a=1&b" adds
                    // ("a","1") and (null,"b").
                    name = null;
                    valuePos = namePos;
                }
                else
                {
                    // The length leaves out the '=' itself: for "ab=1", valuePos is 3, so the name
                    // is the two characters "ab".
                    name = UrlDecode(decoded.Substring(namePos, valuePos - namePos - 1), encoding);
                }

                if (valueEnd < 0)
                {
                    // A namePos of -1 marks the last pair. A trailing '&', as in "a=1&", still
                    // produces one more pass, which adds an empty value under a null name.
                    namePos = -1;
                    valueEnd = decoded.Length;
                }
                else
                {
                    namePos = valueEnd + 1;
                }

                string value = UrlDecode(decoded.Substring(valuePos, valueEnd - valuePos), encoding);

                // NameValueCollection.Add keeps repeated names, so "x=1&x=2" stores both values
                // under "x".
                result.Add(name, value);
                if (namePos == -1)
                    break;
            }
        }

        private static string UrlDecode(string s, Encoding e)
        {
            var sb = new StringBuilder();
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Consecutive %XX escapes are gathered as bytes and decoded together, so a
                // multi-byte sequence becomes one character. A '%' not followed by two hex digits
                // is kept as it is.
                if (c == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                {
                    bytes.Add((byte)Convert.ToInt32(s.Substring(i + 1, 2), 16));
                    i += 2;
                    continue;
                }
                if (bytes.Count > 0)
                {
                    sb.Append(e.GetString(bytes.ToArray()));
                    bytes.Clear();
                }
                // '+' stands for a space, as in form encoding.
                sb.Append(c == '+' ? ' ' : c);
            }
            if (bytes.Count > 0)
                sb.Append(e.GetString(bytes.ToArray()));
            return sb.ToString();
        }

        private sealed class HttpQSCollection : NameValueCollection
        {
            public override string ToString()
            {
                int count = Count;
                if (count == 0)
                    return "";
                StringBuilder sb = new StringBuilder();
                var keys = AllKeys;
                for (int i = 0; i < count; i++)
                {
                    // Values are URL-encoded, but keys are written as stored; the trailing '&' is
                    // dropped below.
                    sb.AppendFormat("{0}={1}&", keys[i], WebUtility.UrlEncode(this[keys[i]]));
                }
                if (sb.Length > 0)
                    sb.Length--;
                return sb.ToString();
            }
        }
    }
}
