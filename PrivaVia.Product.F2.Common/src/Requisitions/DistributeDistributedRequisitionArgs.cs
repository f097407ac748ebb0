/*
 * Decides whether a sent distributed requisition may be passed on to another receiver; checks run
 * in order and the first failing rule returns its localized message, otherwise Success. Because
 * the method is declared with new, it hides the base CanDistribute only when called through this
 * type; a call through a DistributeRequisitionArgs reference runs the base version.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/distribute
	/// </summary>
	public class DistributeDistributedRequisitionArgs : DistributeRequisitionArgs
	{
		/// <summary>
		/// Kontroller om det er muligt at vidresende beskeden
		/// </summary>
		public new CanResult CanDistribute(IRequisition req, bool dossierIsLocked)
		{
			if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be distributed because the dossier is locked."));
			if (req.Retracted)
				return CanResult.Failure(_("The requisition cannot be distributed because it has been retracted"));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be distributed because it has already been closed."));
			if (req.Sent == false)
				return CanResult.Failure(_("The requisition cannot be distributed because it has not been sent"));
			if (req.Seen == true)
				return CanResult.Failure(_("The requisition cannot be distributed because it has been accepted."));
			if (req.AnswerSent)
				return CanResult.Failure(_("The requisition cannot be distributed because an answer has already been sent"));
			// A missing receiving unit fails here before Value is read, so only members of the
			// receiving unit get past this line.
			if (!req.ReceiverUnitDocId.HasValue || RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value) == false)
				return CanResult.Failure(_("You cannot distribute this requisition because you are not in the receiving unit - only users in {0} can update the requisition", req.ReceiverUnitName));
			// This tests the args' own ReceiverDocId, not the requisition's.
			if (ReceiverDocId.HasValue == false)
				return CanResult.Failure(_("The requisition cannot be distributed without a receiver"));

			return CanResult.Success;
		}
	}
}
