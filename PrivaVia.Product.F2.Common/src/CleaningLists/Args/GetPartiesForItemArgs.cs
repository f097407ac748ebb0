/*
 * Request naming one item node whose parties are wanted.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public class GetPartiesForItemArgs
	{
		public long ItemNodeId { get; set; }
	}
}
