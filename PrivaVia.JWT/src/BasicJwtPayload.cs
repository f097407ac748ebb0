/*
 * Holds the five standard claims as plain properties; JwtUtility.ReadToken decodes tokens into
 * this type, and claims without a matching property have nowhere to go.
 */
namespace PrivaVia.JWT
{
	public class BasicJwtPayload :
		IBasicJwtPayload
	{
		public string iss { get; set; }
		public string sub { get; set; }
		public string aud { get; set; }
		public long iat { get; set; }
		public long exp { get; set; }

		public BasicJwtPayload()
		{
		}

		public BasicJwtPayload(string issuer, string subject, string audience, long issuedAt, long expires)
		{
			iss = issuer;
			sub = subject;
			aud = audience;
			iat = issuedAt;
			exp = expires;
		}
	}
}
