/*
 * Decides whether the current user may execute an incoming distributed requisition, overriding
 * ExecuteRequisitionArgs.CanExecute so calls through a base reference also use these rules. State
 * checks come first and the first failure's localized message is returned.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/execute
	/// </summary>
	public class ExecuteIncomingDistributedRequisitionArgs : ExecuteRequisitionArgs
	{
		/// <summary>
		/// Kontroller om det er muligt at udføre beskeden
		/// </summary>
		public override CanResult CanExecute(IRequisition req, bool dossierIsLocked)
		{
			if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be executed because the dossier is locked."));
			if (req.Retracted)
				return CanResult.Failure(_("The requisition cannot be executed because it has been retracted"));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be executed because it has already been closed."));
			if (req.AnswerSent)
				return CanResult.Failure(_("The requisition cannot be executed because an answer has already been sent"));
			if (req.RelevantApprovalApproved)
				return CanResult.Failure(_("The requisition cannot be executed because the answer has already been approved."));
			if (req.Executed)
				return CanResult.Failure(_("The requisition cannot be executed because it has already been executed"));
			// Either condition grants access: membership of the receiving unit, or being the
			// dedicated executor. A user outside the unit whose id is ExecutorDocId passes; with
			// HasReceiver false only that executor passes, and short-circuiting then skips reading
			// ReceiverUnitDocId.Value.
			if ((req.HasReceiver == false || RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value) == false)
				&& (req.ExecutorDocId.HasValue == false || RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value) == false))
				return CanResult.Failure(_("You cannot execute this requisition because you are not in the executing unit or the current dedicated executor - only users in {0} and the current dedicated executor can execute the requisition", req.ReceiverUnitName));

			return CanResult.Success;
		}
	}
}
