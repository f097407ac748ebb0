// A small replacement for Ramone, written from the project's calls: OAuth2 token requests at a
// session's token endpoint, the token kept on the session for later requests.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Jose;
using Ramone.Utility.JsonWebToken;

namespace Ramone.OAuth2
{
    public class OAuth2Settings
    {
        public enum DefaultClientAuthenticationMethods
        {
            /// <summary>Client id and secret in an HTTP Basic Authorization header.</summary>
            BasicAuthenticationHeader,
            /// <summary>Client id and secret as form fields of the token request.</summary>
            RequestBody,
            /// <summary>No client credentials are added.</summary>
            Other
        }

        public Uri TokenEndpoint { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public DefaultClientAuthenticationMethods ClientAuthenticationMethod { get; set; }
    }

    /// <summary>The JSON answer of a token endpoint (RFC 6749 section 5.1).</summary>
    public class OAuth2AccessTokenResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public long? expires_in { get; set; }
        public string refresh_token { get; set; }
        public string scope { get; set; }
    }

    public static class OAuth2Extensions
    {
        private const string SettingsKey = "Ramone.OAuth2.Settings";
        private const string TokenKey = "Ramone.OAuth2.AccessToken";

        public static ISession OAuth2_Configure(this ISession session, OAuth2Settings settings)
        {
            session.Items[SettingsKey] = settings;
            return session;
        }

        public static OAuth2Settings GetSettings(this ISession session)
        {
            if (!session.Items.TryGetValue(SettingsKey, out var settings))
                throw new InvalidOperationException("The session has no OAuth2 settings: call OAuth2_Configure first.");
            return (OAuth2Settings)settings;
        }

        /// <summary>
        /// Posts the fields to the token endpoint (with Basic client authentication when the settings
        /// ask for it); with useAccessToken the token is sent as a bearer token on the session's later
        /// requests.
        /// </summary>
        public static OAuth2AccessTokenResponse GetAndStoreAccessToken(this ISession session, NameValueCollection fields, bool useAccessToken)
        {
            var settings = session.GetSettings();
            var request = new Request(session, settings.TokenEndpoint).AsFormUrlEncoded().AcceptJson();
            if (settings.ClientAuthenticationMethod == OAuth2Settings.DefaultClientAuthenticationMethods.BasicAuthenticationHeader)
                request.Header("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                    Uri.EscapeDataString(settings.ClientID ?? "") + ":" + Uri.EscapeDataString(settings.ClientSecret ?? ""))));
            using (var response = request.Post<OAuth2AccessTokenResponse>(fields))
            {
                var token = response.Body;
                if (useAccessToken)
                {
                    session.Items[TokenKey] = token;
                    if (!session.RequestInterceptors.Exists(i => i is BearerTokenInterceptor))
                        session.RequestInterceptors.Add(new BearerTokenInterceptor());
                }
                return token;
            }
        }

        /// <summary>The JWT bearer grant (RFC 7523): an assertion signed with the given key.</summary>
        public static OAuth2AccessTokenResponse OAuth2_GetAccessTokenFromJWT(this ISession session, JwsAlgorithm algorithm, object signingKey, AssertionArgs args, bool useAccessToken)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new System.Collections.Generic.Dictionary<string, object>
            {
                { "iss", args.Issuer }, { "aud", args.Audience }, { "iat", now }, { "exp", now + 3600 }
            };
            if (args.Scope != null)
                claims["scope"] = args.Scope;
            if (args.Subject != null)
                claims["sub"] = args.Subject;
            var fields = new NameValueCollection
            {
                ["grant_type"] = "urn:ietf:params:oauth:grant-type:jwt-bearer",
                ["assertion"] = Jose.JWT.Encode(claims, signingKey, algorithm)
            };
            var settings = session.GetSettings();
            if (settings.ClientAuthenticationMethod == OAuth2Settings.DefaultClientAuthenticationMethods.RequestBody && settings.ClientID != null)
            {
                fields["client_id"] = settings.ClientID;
                fields["client_secret"] = settings.ClientSecret;
            }
            return session.GetAndStoreAccessToken(fields, useAccessToken);
        }

        private class BearerTokenInterceptor : IRequestInterceptor
        {
            public void HeadersReady(RequestContext context)
            {
                if (context.Session.Items.TryGetValue(TokenKey, out var token) && context.Request.Headers[HttpRequestHeader.Authorization] == null)
                    context.Request.Headers[HttpRequestHeader.Authorization] = "Bearer " + ((OAuth2AccessTokenResponse)token).access_token;
            }

            public void DataSent(RequestContext context)
            {
            }
        }
    }
}

namespace Ramone.Utility.JsonWebToken
{
    public class AssertionArgs
    {
        public string Issuer { get; set; }
        public string Audience { get; set; }
        public string Scope { get; set; }
        public string Subject { get; set; }
    }
}
