/*
 * Placement relative to another node: before, after, or as its last child.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
	public enum PositionType
	{
		Before,
		After,
		LastChildOf,
	}
}
