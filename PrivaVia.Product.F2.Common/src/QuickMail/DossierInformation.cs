/*
 * Title, body, recipient lists and attachment ids for a quick mail dossier.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.QuickMail
{
	public class DossierInformation
	{
		public string Title { get; set; }
		public string BodyText { get; set; }
        /// <summary>
        /// To, CC and Xbc start as empty lists, but AttachedDocumentNodeIds has no initializer and
        /// stays null until set.
        /// </summary>
        public List<MailPartyReference> To { get; set; } = new List<MailPartyReference>();
        public List<MailPartyReference> CC { get; set; } = new List<MailPartyReference>();
        public List<MailPartyReference> Xbc { get; set; } = new List<MailPartyReference>();
		public List<long> AttachedDocumentNodeIds { get; set; }
	}
}
