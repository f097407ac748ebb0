/*
 * Related-dossier actions: CleanupWhenSending is zero and CloseRelatedDossiers is one.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
	public enum RelatedDossierActionType
	{
		CleanupWhenSending = 0,
		CloseRelatedDossiers
	}
}
