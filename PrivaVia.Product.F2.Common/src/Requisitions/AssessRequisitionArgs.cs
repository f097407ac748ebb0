using System;
using System.Xml.Serialization;
using PrivaVia.Castle;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/assess
	/// </summary>
	[XmlInclude(typeof(NewAssessRequisitionArgs))]
	public class AssessRequisitionArgs
	{
		/// <summary>
		/// The underscore delegate lets each refusal text be wrapped in _( ) so it is localized,
		/// with {0} placeholders filled from the extra arguments.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Id på den rekvisition der skal lukkes.
		/// </summary>
		public long RequisitionId { get; set; } = 0;
		/// <summary>
		/// DossierNodeId - er unikt identifikation af et dossierelement. 
		/// Det er i øvrigt ikke tilladt at indsætte en rekvisition direkte på en sag
		/// </summary>
		public long DossierNodeId { get; set; } = 0;

		/// <summary>
		/// Argumenter til at opdatere lukningen
		/// </summary>
		public AssessUpdateRequisitionArgs AssessUpdateArgs { get; set; }

		/// <summary>
		/// Dato for vurdering.
		/// </summary>
		public DateTime? AssessedDate { get; set; }
		/// <summary>
		/// Id på den person der har vurdert.
		/// </summary>
		public int? AssessedByDocId { get; set; }
		/// <summary>
		/// Id på den person der har vurdert.
		/// </summary>
		public int? AssessedByMembershipId { get; set; }

		/// <summary>
		/// Kontroller om det er muligt at lukke requisitionen
		/// </summary>
		public CanResult CanAssess(IRequisition req, bool dossierIsLocked, bool isSystemUser)
		{
            // The shared setting is read on every call, so a change to it takes effect on the next
            // check without rebuilding these args.
            var allInvolvedCanComplete = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().Requisition_AllInvolvedCanComplete;

            // The checks run in a fixed order and the first failure wins, so the user sees the
            // most basic blocking reason first: lock, then lifecycle state, then unit membership.
            if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be closed because the dossier is locked."));
			if (req.Created == false)
				return CanResult.Failure(_("The requisition cannot be closed because it has not been created"));
			if (req.Retracted)
				return CanResult.Failure(_("The requisition cannot be closed because it has been retracted."));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be closed because it has already been closed."));
            // Any one of executed, answer sent or approval approved counts as finished work;
            // forced assess mode lets a close go through with none of them. This line reads
            // AssessUpdateArgs, so that object must be set before the call.
            if (!req.Executed && !req.RelevantAnswerSent && !req.RelevantApprovalApproved && AssessUpdateArgs.IsForcedAssessMode == false)
                return CanResult.Failure(_("The requisition cannot be closed because it has not been executed."));

            // System users skip both membership branches. Otherwise the wider "any involved party"
            // rule applies only when the virtual hook says so; the strict creating-unit rule
            // applies in every other case.
            if (!isSystemUser && AllUsersWithAccessCanComplete(allInvolvedCanComplete))
            {
                // The user counts as involved if any one holds: in the creating unit, in the
                // receiver unit, the named executor, or in the return-to unit. Optional ids are
                // tested for a value before use. CreatedByUnitDocId is read with .Value.
                if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value) &&
                    !(req.ReceiverUnitDocId.HasValue && RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value)) &&
                    !(req.ExecutorDocId.HasValue && RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)) &&
                    !(req.ReturnToUnitDocId.HasValue && RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId)))
                {
                    return CanResult.Failure(_("You cannot close this requisition because you are not involved in the requisition."));
                }
            }
            else if (!isSystemUser && !RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
				return CanResult.Failure(_("You cannot close this requisition because you are not in the creating unit - only users in {0} can close the requisition.", req.CreatedByUnitName));

			return CanResult.Success;
		}

		/// <summary>
		/// In the base class the shared setting alone is not enough; forced assess mode must also
		/// be on. NewAssessRequisitionArgs drops that second condition.
		/// </summary>
		protected virtual bool AllUsersWithAccessCanComplete(bool allUsersWithAccessCanComplete)
			=> allUsersWithAccessCanComplete && AssessUpdateArgs.IsForcedAssessMode;

		/// <summary>
		/// Kontroller om det er muligt at automatisk lukke requisitionen når svaret er afsendt.
		/// </summary>
		public CanResult CanAutomaticallyAssess(IRequisition req)
		{
			if (!req.Executed)
				return CanResult.Failure(_("The requisition cannot be closed because it has not been executed."));
			if (req.AnswerCreated)
				return CanResult.Failure(_("The requisition cannot be closed because an answer has been created."));

			return CanResult.Success;
		}
	}

    /// <summary>
    /// Args to create a new assessment
    /// </summary>
    [Serializable]
    public class NewAssessRequisitionArgs : AssessRequisitionArgs
    {
        /// <summary>
        /// For a new assessment the shared setting alone decides whether all involved parties may
        /// close.
        /// </summary>
        protected override bool AllUsersWithAccessCanComplete(bool allUsersWithAccessCanComplete)
            => allUsersWithAccessCanComplete;
    }
}
