/*
 * Result of creating a dossier from quick mail; the node id may be null.
 */
namespace PrivaVia.Product.F2.Common.QuickMail
{
	public class CreateDossierFromQuickMailResult
	{
		public long? DossierNodeId { get; set; }
	}
}
