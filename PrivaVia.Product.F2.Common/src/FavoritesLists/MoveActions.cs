/*
 * Direction of a favorites move: before or after another entry.
 */
namespace PrivaVia.Product.F2.Common.FavoritesLists
{
	public enum MoveActions
	{
		Before,
		After
	}
}
