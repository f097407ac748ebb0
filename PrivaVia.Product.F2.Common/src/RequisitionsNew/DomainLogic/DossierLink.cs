/*
 * Points at a dossier by node id, with title and dossier id filled in at once or later through
 * SetDossierInformation.
 */
namespace PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic
{
	public class DossierLink
	{
		public string Title { get; set; }

		public long NodeId { get; set; }

		public long? DossierId { get; set; }

		/// <summary>
		/// True only when DossierId is set; DossierLink(dossierNodeId) leaves it false until
		/// SetDossierInformation passes a non-null id.
		/// </summary>
		public bool HasAccessToDossier => DossierId != null;

		public DossierLink()
		{
		}

		public DossierLink(long dossierNodeId)
		{
			NodeId = dossierNodeId;
		}

		public DossierLink(string dossierTitle, long dossierNodeId, long? dossierId)
		{
			Title = dossierTitle;
			NodeId = dossierNodeId;
			DossierId = dossierId;
		}

		public void SetDossierInformation(string dossierTitle, long? dossierId)
		{
			Title = dossierTitle;
			DossierId = dossierId;
		}
	}
}
