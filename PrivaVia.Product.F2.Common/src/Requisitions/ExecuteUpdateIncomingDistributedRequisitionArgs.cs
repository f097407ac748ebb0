/*
 * Decides whether the pending execution of an incoming distributed requisition may still be
 * edited, using the same state and access rules as executing it, and defines the result returned
 * by that update. The result carries the updated DistributedRequisitionDTO together with the
 * parties that would lose read access through the change. CanUpdate overrides the base method, so
 * callers holding an ExecuteUpdateRequisitionArgs reference get these rules.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/execute/update
	/// </summary>
	public class ExecuteUpdateIncomingDistributedRequisitionArgs : ExecuteUpdateRequisitionArgs
	{
		/// <summary>
		/// Kontroller om det er muligt at opdatere rekvisitionen
		/// </summary>
		public override CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
		{
			if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
			if (req.Retracted)
				return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
			if (req.AnswerSent)
				return CanResult.Failure(_("The requisition cannot be updated because an answer has already been sent"));
			if (req.RelevantApprovalApproved)
				return CanResult.Failure(_("The requisition cannot be updated because the answer has already been approved."));
			// Editing is only open before execution; once Executed is set the requisition is
			// refused here, after the answer and approval checks.
			if (req.Executed)
				return CanResult.Failure(_("The requisition cannot be updated because it has already been executed"));
			// Same access rule as execution: receiving-unit member or dedicated executor;
			// short-circuiting avoids reading ReceiverUnitDocId.Value when HasReceiver is false.
			if ((req.HasReceiver == false || RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value) == false) 
				&& (req.ExecutorDocId.HasValue == false || RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value) == false))
				return CanResult.Failure(_("You cannot update this requisition because you are not in the executing unit or the current dedicated executor - only users in {0} and the current dedicated executor can update the requisition", req.ReceiverUnitName));

			return CanResult.Success;
		}
	}

	/// <summary>
	/// Returværdier i brug Requisition/distributed/execute/update
	/// </summary>
	public class ExecuteUpdateIncomingDistributedRequisitionResult
	{
		/// <summary>
		/// Det opdaterede DTO objekt
		/// </summary>
		public DistributedRequisitionDTO DistributedRequisitionDTO { get; set; } = null;

		/// <summary>
		/// Hvilke parterer vil ved dette valg ikke have læseadgang
		/// </summary>
		public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
	}
}
