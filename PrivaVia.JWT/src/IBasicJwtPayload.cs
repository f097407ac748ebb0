/*
 * Claim contract shared by the dictionary and plain payloads, which lets JwtUtility fill and check
 * either one.
 */
namespace PrivaVia.JWT
{
	public interface IBasicJwtPayload
	{
		string iss { get; set; }
		string sub { get; set; }
		string aud { get; set; }
		long iat { get; set; }
		long exp { get; set; }
	}
}
