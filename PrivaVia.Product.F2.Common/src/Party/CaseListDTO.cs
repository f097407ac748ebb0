/*
 * A list of case rows, each carrying the shared case base fields.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class CaseListDTO
	{
		public CaseListItemDTO[] Cases { get; set; }
	}

	public class CaseListItemDTO : CaseItemBaseDTO
	{
	}
}
