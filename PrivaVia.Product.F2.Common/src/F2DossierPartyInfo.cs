/*
 * Gathers every party linked to a dossier, with single roles such as creator, responsible and
 * sender, and list roles such as receivers, reply-to, supplementary units and copy recipients.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	[Serializable]
	public class F2DossierPartyInfo
	{
		public EsdhParty Creator { get; set; }
		public EsdhParty Responsible { get; set; }
		/// <summary>
		/// Like every list in this class, this stays null until a caller assigns it, so it must be
		/// created before adding.
		/// </summary>
		public List<EsdhParty> Receivers { get; set; }
		public List<EsdhParty> SpecificReceivers { get; set; }
		public EsdhParty Sender { get; set; }
		public EsdhParty SpecificSender { get; set; }
		public List<EsdhParty> ReplyTo { get; set; }
		public List<EsdhParty> ReceiverRegistrations { get; set; }
		public List<EsdhParty> SupplementaryUnits { get; set; }
		public List<EsdhParty> SupplementaryCaseWorkers { get; set; }
		public List<EsdhParty> InvolvedParties { get; set; }
		public List<EsdhParty> CcForDossier { get; set; }
		public List<EsdhParty> BccForDossier { get; set; }
	}
}
