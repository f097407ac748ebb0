/*
 * Extracts a login and password from an HTTP Basic Authorization header, which may arrive as
 * multi-valued pairs, single-valued pairs, a NameValueCollection or a single pair. Every
 * collection overload finds the header and delegates to the single-pair overload, which does the
 * parsing. Login and password are written only when parsing succeeds and the method returns true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Web
{
    public static class HttpBasicAuthenticationUtility
    {
        public static bool GetUsernamePassword(IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers, ref string login, ref string password, ILog logger = null)
        {
            // Header names match case-insensitively; when nothing matches, FirstOrDefault yields a
            // default pair with a null Key, which the next check rejects.
            var authorizationHeader = headers.FirstOrDefault(h => string.Equals(h.Key, "Authorization", System.StringComparison.OrdinalIgnoreCase));
            if (authorizationHeader.Key != null && authorizationHeader.Value != null)
            {
                // Each value of the header is tried in turn, and the first one that parses wins.
                foreach (var headerValue in authorizationHeader.Value)
                {
                    var header = new KeyValuePair<string, string>(authorizationHeader.Key, headerValue);
                    if (GetUsernamePassword(header, ref login, ref password, logger)) return true;
                }
            }
            return false;
        }

        public static bool GetUsernamePassword(IEnumerable<KeyValuePair<string, string>> headers, ref string login, ref string password, ILog logger = null)
        {
            var authorizationHeader = headers.FirstOrDefault(h => string.Equals(h.Key, "Authorization", System.StringComparison.OrdinalIgnoreCase));
            // With no Authorization header the default pair has a null key, so the single-pair
            // overload returns false.
            return GetUsernamePassword(new KeyValuePair<string, string>(authorizationHeader.Key, authorizationHeader.Value), ref login, ref password, logger);
        }

        public static bool GetUsernamePassword(NameValueCollection headerCollection, ref string username, ref string password, ILog logger = null)
        {
            // Every key is passed on because the single-pair overload ignores any header not named
            // Authorization.
            foreach (var key in headerCollection.AllKeys)
                if (GetUsernamePassword(new KeyValuePair<string, string>(key, headerCollection[key]), ref username, ref password, logger)) return true;
            return false;
        }

        public static bool GetUsernamePassword(KeyValuePair<string, string> header, ref string login, ref string password, ILog logger = null)
        {
            var result = false;
            if (string.Equals(header.Key, "Authorization", System.StringComparison.OrdinalIgnoreCase))
            {
                var authorizationValue = header.Value;
                // The scheme matches case-insensitively, so "Basic " and "BASIC " both pass; any
                // other scheme returns false.
                if (authorizationValue.StartsWith("BASIC ", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    if (logger != null)
                        logger.Debug("Got Basic authorization header.");
                    // Skips the six characters of "BASIC " and trims surrounding spaces from the
                    // encoded credentials.
                    var b64 = authorizationValue.Substring(6).Trim();
                    var decoded = Base64.Decode(b64, 1252);
                    // Splitting into at most two parts cuts only at the first colon, so the
                    // password may itself contain colons: "user:pa:ss" gives login "user" and
                    // password "pa:ss".
                    var parts = decoded.Split(new[] { ':' }, 2);
                    // Without a colon the credentials are rejected and the ref values keep what
                    // the caller passed in.
                    if (parts.Length == 2)
                    {
                        if (logger != null)
                            logger.Debug("Got login and password elements.");
                        login = parts[0];
                        password = parts[1];
                        result = true;
                    }
                }
            }
            return result;
        }
    }
}
