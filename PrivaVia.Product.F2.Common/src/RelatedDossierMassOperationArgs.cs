/*
 * Extends the dossier mass-operation arguments with an optional party id. NodeId, DossierTitle and
 * DocumentNumber are set on the inherited base.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
	[Serializable]
	public class RelatedDossierMassOperationArgs : DossierMassOperationArgs
	{
		public long? NodePartyId { get; set; }

		public RelatedDossierMassOperationArgs(long nodeId, long? nodePartyId, string dossierTitle, long documentNumber)
		{
			NodeId = nodeId;
			NodePartyId = nodePartyId;
			DossierTitle = dossierTitle;
			DocumentNumber = documentNumber;
		}
	}
}
