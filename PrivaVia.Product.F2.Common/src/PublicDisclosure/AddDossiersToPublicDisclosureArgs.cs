/*
 * Request payload for adding several dossiers to one case's disclosure; IncludedDocumentNodeIds is
 * a set, so repeated ids collapse to one.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.PublicDisclosure
{
	public class AddDossiersToPublicDisclosureArgs
	{
		public long CaseNodeId { get; set; }
		public List<PublicDisclosureDossierArgs> Dossiers { get; set; }
		public bool IsPersonalDataDisclosure { get; set; }
		public HashSet<long> IncludedDocumentNodeIds { get; set; }
	}
}
