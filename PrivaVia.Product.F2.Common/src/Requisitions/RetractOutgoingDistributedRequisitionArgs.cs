using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/retract
	/// </summary>
	public class RetractOutgoingDistributedRequisitionArgs
	{
		/// <summary>
		/// Protected so subclasses share this localizer.
		/// </summary>
		protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Id på den rekvisition der skal trækkes tilbage
		/// </summary>
		public long RequisitionId { get; set; } = 0;

		/// <summary>
		/// Dato for Retraction.
		/// </summary>
		public DateTime? RetractedDate { get; set; }
		/// <summary>
		/// Id på den person der har retracted.
		/// </summary>
		public int? RetractedByDocId { get; set; }
		/// <summary>
		/// Id på den person der har retracted.
		/// </summary>
		public int? RetractedByMembershipId { get; set; }

		/// <summary>
		/// Kontroller om det er muligt at trække beskeden tilbage
		/// </summary>
		public CanResult CanRetract(IRequisition req, bool dossierIsLocked)
		{
			// First failure wins: lock, retracted, closed, not sent, answered, approved, executed,
			// then creating unit.
			if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be retracted because the dossier is locked."));
			if (req.Retracted)
				return CanResult.Failure(_("The requisition cannot be retracted because it has already been retracted"));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be retracted because it has already been closed."));
			// Retraction only applies to a sent requisition with no finished work on the receiving
			// side yet.
			if (req.Sent == false)
				return CanResult.Failure(_("The requisition cannot be retracted because it has not been sent"));
			if (req.AnswerSent)
				return CanResult.Failure(_("The requisition cannot be retracted because an answer has already been sent"));
			if (req.RelevantApprovalApproved)
				return CanResult.Failure(_("The requisition cannot be retracted because the answer has already been approved."));
			if (req.Executed)
				return CanResult.Failure(_("The requisition cannot be retracted because it has been executed"));
			// Only the creating unit may retract; a requisition without one is refused here.
			if (RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId) == false)
				return CanResult.Failure(_("You cannot retract this requisition because you are not in the creating unit - only users in {0} can retract the requisition", req.CreatedByUnitName));

			return CanResult.Success;
		}
	}
}
