/*
 * Request payload for commenting on one document in a public disclosure, identified by case,
 * dossier and document node ids.
 */
using Newtonsoft.Json;
using System;

namespace PrivaVia.Product.F2.Common.PublicDisclosure
{
	public class AddCommentToPublicDisclosureDocumentArgs
	{
		public long CaseNodeId { get; set; }
		public long DossierNodeId { get; set;}
		public long DocumentNodeId { get; set; }
		public string Comment { get; set; }
		public DateTime LastUpdated { get; set; }
	}
}
