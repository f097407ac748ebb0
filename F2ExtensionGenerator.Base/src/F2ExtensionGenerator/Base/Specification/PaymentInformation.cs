/*
 * Holds the payment provider, the cart page name and the InsertDefaultPage text.
 */
namespace F2ExtensionGenerator.Base.Specification
{
	public class PaymentInformation
	{
		public string PaymentProvider { get; set; }

		public string CartPageName { get; set; }

		public string InsertDefaultPage { get; set; }
	}
}
