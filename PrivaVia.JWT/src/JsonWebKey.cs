/*
 * One JSON web key as listed in a key set; JsonWebKeySet reads its kid, alg, kty and the RSA
 * modulus n and exponent e.
 */
namespace PrivaVia.JWT
{
	public class JsonWebKey
	{
		public string kid { get; set; }
		public string alg { get; set; }
		public string kty { get; set; }
		public string use { get; set; }
		public string[] key_ops { get; set; }

		public string n { get; set; }
		public string e { get; set; }
	}
}
