/*
 * Declares PublicDisclosureResult, a public class with no members.
 */
namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
	public class PublicDisclosureResult
	{
		
	}
}
