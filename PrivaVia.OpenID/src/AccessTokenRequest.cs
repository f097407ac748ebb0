/*
 * Holds OAuth 2.0 token request parameters under their wire names, including the assertion fields
 * used for JWT-based client authentication.
 */
namespace PrivaVia.OpenID
{
    public class AccessTokenRequest
    {
        public string grant_type { get; set; }
        public string code { get; set; }
        public string redirect_uri { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string client_assertion { get; set; }
        public string client_assertion_type { get; set; }
    }
}
