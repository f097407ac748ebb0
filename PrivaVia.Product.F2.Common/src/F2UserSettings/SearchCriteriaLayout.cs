/*
 * Search criteria layout options, each a distinct bit from 0x1 to 0x10.
 */
namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	public enum SearchCriteriaLayout
	{
		Extended = 0x1,
		None = 0x2,
		Primary = 0x4,
		Extension = 0x8,
		Gis = 0x10,
	}
}
