/*
 * Detail view of a case, with the same fields as the shared case base.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class CaseDetailsDTO : CaseItemBaseDTO
	{
	}
}
