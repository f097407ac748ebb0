/*
 * Holds the parameters of an OpenID Connect logout request to the end-session endpoint.
 */
namespace PrivaVia.OpenID
{
    public class EndSessionRequest
    {
        public string id_token_hint { get; set; }
        public string post_logout_redirect_uri { get; set; }
        public string state { get; set; }
    }
}
