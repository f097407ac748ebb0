/*
 * Holds the identity provider and a page number that is kept as a string.
 */
namespace F2ExtensionGenerator.Base.Specification
{
	public class SignatureInformation
	{
		public string IdentityProvider { get; set; }

		public string PageNo { get; set; }
	}
}
