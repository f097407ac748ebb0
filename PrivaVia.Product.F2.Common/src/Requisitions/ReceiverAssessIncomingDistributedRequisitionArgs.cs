using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/assess/update
	/// </summary>
	public class ReceiverAssessIncomingDistributedRequisitionArgs
	{
		/// <summary>
		/// Localizes refusal texts for this check.
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Id på den rekvisition der skal accepteres
		/// </summary>
		public long RequisitionId { get; set; } = 0;

		/// <summary>
		/// Date of assessment.
		/// </summary>
		public DateTime? ReceiverAssessedDate { get; set; }

		/// <summary>
		/// Assessment value
		/// </summary>
		public int? ForeignReceiverAssessmentEnumTypeItemId { get; set; } = null;

		/// <summary>
		/// Comment
		/// </summary>
		public string ReceiverAssessedComment { get; set; }

		/// <summary>
		/// Kontroller om det er muligt at ække beskeden
		/// </summary>
		public CanResult CanAssess(IRequisition req, bool dossierIsLocked)
		{
			// Only the lock and receiver-unit membership are checked here; the requisition's state
			// is not tested.
			if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be receiver assessed because the dossier is locked."));
			// A missing receiver unit refuses the request, so .Value is read only when an id is
			// present.
			if (!req.ReceiverUnitDocId.HasValue || RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value) == false)
				return CanResult.Failure(_("The requisition can be receiver assessed only by members of the receiver's unit."));

			return CanResult.Success;
		}
	}
}
