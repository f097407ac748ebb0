/*
 * Reads a bearer token from an Authorization header held in several collection shapes, and builds
 * such a header value. Each collection overload finds the header by its exact name and passes the
 * value to the string overload, which strips the scheme.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Log;
using System.Linq;
using System.Collections.Specialized;

namespace PrivaVia.Web
{
    public static class HttpBearerAuthenticationUtility
    {
        public const string AuthorizationHeaderName = "Authorization";

        public static bool GetBearerToken(IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers, out string token)
        {
            token = null;
            // The name match here is ordinal and case-sensitive, and only the first value of a
            // multi-valued header is examined.
            var authorizationHeader = headers.FirstOrDefault(h => h.Key == AuthorizationHeaderName).Value?.First();
            if (string.IsNullOrEmpty(authorizationHeader)) return false;

            return GetBearerToken(authorizationHeader, out token);
        }

        public static bool GetBearerToken(NameValueCollection headers, out string token)
        {
            token = null;
            var authorizationHeader = headers[AuthorizationHeaderName];
            if (authorizationHeader == null) return false;

            return GetBearerToken(authorizationHeader, out token);
        }

        public static bool GetBearerToken(IDictionary<string, string> headers, out string token)
        {
            token = null;
            if (!headers.ContainsKey(AuthorizationHeaderName)) return false;

            var authorizationHeader = headers[AuthorizationHeaderName];
            return GetBearerToken(authorizationHeader, out token);
        }

        public static bool GetBearerToken(string header, out string token)
        {
            token = null;
            // The scheme matches case-insensitively. For "Bearer  abc ", skipping the seven
            // characters of "BEARER " and trimming yields "abc".
            if (header.StartsWith("BEARER ", StringComparison.InvariantCultureIgnoreCase))
            {
                var extractedToken = header.Substring(7).Trim();
                // A header that carries only the scheme is rejected, and token stays null.
                if (string.IsNullOrEmpty(extractedToken)) return false;
                token = extractedToken;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the scheme spelling that GetBearerToken(string) accepts, so a generated header
        /// parses back to the same token.
        /// </summary>
        public static string GenerateBearerHeader(string token)
            => $"BEARER {token}";
    }
}
