/*
 * Lets a result type carry a settable parties-without-access result object.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
	public interface IHasPartiesWithoutAccessResult
	{
		PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
	}
}
