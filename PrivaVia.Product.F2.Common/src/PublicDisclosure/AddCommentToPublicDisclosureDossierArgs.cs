/*
 * Request payload for commenting on a whole dossier in a public disclosure, with no document id.
 */
using Newtonsoft.Json;
using System;

namespace PrivaVia.Product.F2.Common.PublicDisclosure
{
	public class AddCommentToPublicDisclosureDossierArgs
	{
		public long CaseNodeId { get; set; }
		public long DossierNodeId { get; set; }
		public string Comment { get; set; }
		public DateTime LastUpdated { get; set; }
	}
}
