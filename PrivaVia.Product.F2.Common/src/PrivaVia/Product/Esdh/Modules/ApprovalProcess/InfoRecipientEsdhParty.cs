using System;

using PrivaVia;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Product.Esdh.Modules.ApprovalProcess
{
	/// <summary>
	/// Help class for InfoRecipient, contains all relevant data when storing InfoRecipient in xml extension.
	/// </summary>
	[Serializable]
	public class InfoRecipientEsdhParty : EsdhParty
	{
		public long? RecipientTemplateId { get; set; }

		/// <summary>
		/// Ref to ~InfoRecipient in xml extension
		/// </summary>
		public long? InfoRecipientId { get; set; }

		/// <summary>
		/// Used to create Ids.
		/// </summary>
		public long DossierNodeId { get; set; }

		#region Used in user interface

		public bool Seen { get; set; }

		public string SeenRemark { get; set; }

		public DateTime? SeenDate { get; set; }

		/// <summary>
		/// Indicates which info recipient form this user belongs to.
		/// </summary>
		public int StepNumber { get; set; }

		#endregion Used in user interface


		public InfoRecipientEsdhParty() : base() { }
		/// <summary>
		/// Only the party data is copied; the IDs, seen state and step number keep their defaults.
		/// </summary>
		public InfoRecipientEsdhParty(EsdhParty party) : base(party)
		{
		}
		/// <summary>
		/// Same as the Party version, but with ID's included.
		/// </summary>
		public InfoRecipientEsdhParty(EsdhParty party, long infoRecipientId, long dossierNodeId, bool seen, string seenRemark, DateTime? seenDate, int stepNumber)
			: base(party)
		{
			// RecipientTemplateId is not set by this constructor and stays null.
			this.InfoRecipientId = infoRecipientId;
			this.DossierNodeId = dossierNodeId;
			this.Seen = seen;
			this.SeenRemark = seenRemark;
			this.SeenDate = seenDate;
			this.StepNumber = stepNumber;
		}
	}
}
