/*
 * Ask, open write-protected or open editable: how documents open from a non-edit dossier.
 */
namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	public enum OpenDocumentFromNonEditDossierEnum
	{
		AlwaysAsk = 0,
		OpenWriteProtected = 1,
		OpenEditable = 2,
	}
}
