/*
 * Request payload for commenting on an endorsement within a disclosed dossier, identified by case,
 * dossier and endorsement id.
 */
using Newtonsoft.Json;
using System;

namespace PrivaVia.Product.F2.Common.PublicDisclosure
{
	public class AddCommentToPublicDisclosureEndorsementArgs
	{
		public long CaseNodeId { get; set; }
		public long DossierNodeId { get; set; }
		public long EndorsementId { get; set; }
		public string Comment { get; set; }
		public DateTime LastUpdated { get; set; }
	}
}
