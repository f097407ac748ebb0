/*
 * Byte-sized enum naming the two cleaning list kinds: case or dossier.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists
{
	public enum CleaningListType : byte
	{
		Case,
		Dossier
	}
}
