using System;
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/accept/update
	/// </summary>
	public class AcceptUpdateDistributedRequisitionArgs : IInternalDeadlineUpdateArgs
	{
		/// <summary>
		/// Protected so subclasses share the same localizer for their refusal texts.
		/// </summary>
		protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Id på den rekvisition der skal acceptes
		/// </summary>
		public long RequisitionId { get; set; } = 0;

		/// <summary>
		/// Dato for opdatering.
		/// </summary>
		public DateTime? UpdatedDate { get; set; }
		/// <summary>
		/// Id på den person der har opdateret.
		/// </summary>
		public int? UpdatedByDocId { get; set; }

		/// <summary>
		/// Svarfristen er blevet ændret.
		/// </summary>
		public DateTime? Deadline { get; set; }

		/// <summary>
		/// En nærmere beskrivelse af hvorfor en rekvisation bliver sendt
		/// </summary>
		public string Description { get; set; } = null;

		/// <summary>
		/// Requisition types as changed at accept time.
		/// </summary>
		public List<RequisitionTypeDTO> RequisitionTypes { get; set; }

		/// <summary>
		/// Internal Deadline used to notify when the requisition is almost due or overdue
		/// </summary>
		public DateTime? InternalDeadline { get; set; } = null;

		/// <summary>
		/// Kontroller om det er muligt at opdatere rekvisitionen
		/// </summary>
		public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
		{
			// First failure wins, in this order: lock, retracted, closed, not sent, accepted,
			// answered.
			if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
			if (req.Retracted)
				return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
			// The update only applies between sending and acceptance; before that it has not been
			// sent.
			if (req.Sent == false)
				return CanResult.Failure(_("The requisition cannot be updated because it has not been sent"));
			// Once the receiver has accepted (Seen), its terms are fixed.
			if (req.Seen == true)
				return CanResult.Failure(_("The requisition cannot be updated because it has been accepted."));
			// After an answer is sent the requisition is finished for the receiver.
			if (req.AnswerSent)
				return CanResult.Failure(_("The requisition cannot be updated because an answer has already been sent"));

			return CanResult.Success;
		}
	}
}
