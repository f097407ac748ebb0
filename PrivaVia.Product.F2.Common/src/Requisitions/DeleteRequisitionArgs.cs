using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/delete
	/// </summary>
	public class DeleteRequisitionArgs
	{
		/// <summary>
		/// Localizes refusal texts; {0} is filled from the extra arguments.
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Id på den rekvisition der skal slettes
		/// </summary>
		public long RequisitionId { get; set; } = default;

		/// <summary>
		/// Kontroller om det er muligt at slette requisitionen
		/// </summary>
		public CanResult CanDelete(IRequisition req, bool dossierIsLocked)
		{
			// First failure wins: lock, not created, closed, sent, then creating unit.
			if (dossierIsLocked)
				return CanResult.Failure(_("You cannot delete this requisition because the dossier is locked."));
			if (req.Created == false)
				return CanResult.Failure(_("The requisition cannot be deleted because it has not been created"));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be deleted because it has already been closed."));
			// Once sent, the receiver may already hold it, so it can no longer be deleted.
			if (req.Sent)
				return CanResult.Failure(_("The requisition cannot be deleted because it has been sent"));
			// Only the creating unit may delete. CreatedByUnitDocId is read with .Value.
			if (RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value) == false)
				return CanResult.Failure(_("You cannot delete this requisition because you are not in the creating unit - only users in {0} can delete the requisition", req.CreatedByUnitName));

			return CanResult.Success;
		}
	}
}
