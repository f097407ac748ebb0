/*
 * Receives the OpenID discovery document, whose snake_case properties match its JSON fields;
 * TimeToLive is not read from the document but set from response caching headers.
 */
using PrivaVia.Caching;
using System;

namespace PrivaVia.OpenID
{
    public class OpenIdConfiguration : CacheExtensions.IHaveTimeToLive
    {
        public string issuer { get; set; }
        public string authorization_endpoint { get; set; }
        public string token_endpoint { get; set; }
        public string end_session_endpoint { get; set; }
        public string userinfo_endpoint { get; set; }

        public string[] token_endpoint_auth_methods_supported { get; set; }

        public string jwks_uri { get; set; }

        public TimeSpan TimeToLive { get; set; }
    }
}
