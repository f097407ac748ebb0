/*
 * Plain settings bag that IMAPProvider.LogOn fills from the endpoint, user name and password
 * strings and hands to IMAPSession; which fields get set depends on AuthenticationMethod.
 */
namespace PrivaVia.CMail.LimilabsProvider
{
	internal class IMAPConnectionConfig
	{
		public bool UseSSL { get; set; }
		public string ServerAddress { get; set; }
		public ushort ServerPort { get; set; }
		public IMAPAuthenticationMethod AuthenticationMethod { get; set; }
		public string OAuthConsumerKey { get; set; }
		public string OAuthConsumerSecret { get; set; }
		public string OAuthUrlTemplate { get; set; }
		public string OAuth2ServiceAccountId { get; set; }
		public string OAuth2Scope { get; set; }
		public string OAuth2TokenEndpoint { get; set; }
		public string OAuth2PrivateKeyFile { get; set; }
		public string OAuth2PrivateKeyFileSecret { get; set; }
		public bool OAuth2UseImpersonation { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
		/// <summary>
		/// When true, the session enables Mail.dll logging and routes its trace output to the debug
		/// log.
		/// </summary>
		public bool Trace { get; set; }
	}
}
