/*
 * Lets an args type carry a settable parties-without-access argument object.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
	public interface IHasPartiesWithoutAccessArgs
	{
		PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
	}
}
