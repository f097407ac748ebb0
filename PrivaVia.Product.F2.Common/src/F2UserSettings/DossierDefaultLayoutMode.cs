/*
 * Default dossier layout choice: normal is zero and full is one.
 */
namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	public enum DossierDefaultLayoutMode
	{
		NormalLayout = 0,

		FullLayout = 1,
	}
}
