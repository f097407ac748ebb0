/*
 * Header fields used by JwtCryptoKeyLoader to choose a key are alg and kid; typ is carried but not
 * consulted.
 */
namespace PrivaVia.JWT
{
	public class JwtHeader
	{
		public string typ { get; set; }
		public string alg { get; set; }
		public string kid { get; set; }

	}
}
