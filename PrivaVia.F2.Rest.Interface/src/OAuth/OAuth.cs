/*
 * Carries a token to introspect and the resulting introspection answer, with property names
 * matching the lowercase wire fields; the nullable fields stay null when absent.
 */
namespace PrivaVia.F2.Rest.Interface.OAuth
{
    public class OAuth2TokenIntrospectionArgs
    {
        public string token { get; set; }
    }

    public class OAuth2TokenIntrospection
    {
        public bool active { get; set; }
        public string client_id { get; set; }
        public string username { get; set; }
        public int? organization_partyno { get; set; }
        public long? exp { get; set; }
    }
}
