using System;
using System.Xml.Serialization;
using PrivaVia.Castle;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/update/assess
	/// </summary>
	[XmlInclude(typeof(NewAssessUpdateRequisitionArgs))]
	public class AssessUpdateRequisitionArgs
	{
		/// <summary>
		/// Refusal texts are localized through this delegate; {0} is filled from the extra
		/// arguments.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Id på den rekvisition der skal lukkes
		/// </summary>
		public long RequisitionId { get; set; } = 0;

		/// <summary>
		/// Er rekvisitionen blevet godkendt.
		/// </summary>
		public int? Assessment { get; set; } = null;
		/// <summary>
		/// Er rekvisitionen blevet godkendt. Denne er kun sat når source=Approval
		/// </summary>
		public bool? Approved { get; set; } = null;
		/// <summary>
		/// Kommentaren til i rekvisitionen om hvorfor denne er blevet godkendt eller ikke godkendt.
		/// </summary>
		public string AssessedComment { get; set; } = null;

		/// <summary>
		/// Dato for opdatering.
		/// </summary>
		public DateTime? UpdatedDate { get; set; }
		/// <summary>
		/// Id på den person der har opdateret.
		/// </summary>
		public int? UpdatedByDocId { get; set; }

		/// <summary>
		/// is used to force CanUpdate to allow updates when the service is called via the "Test Assessment" button or the requisition is CopyOnCreation
		/// </summary>
		public bool IsForcedAssessMode { get; set; } = false;

		/// <summary>
		/// Kontroller om det er muligt at opdatere lukningen
		/// </summary>
		public CanResult CanUpdate(IRequisition req, bool dossierIsLocked, bool isSystemUser = false)
		{
            // The setting is resolved from the container on each call, so this check follows the
            // current configuration.
            var allInvolvedCanComplete = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().Requisition_AllInvolvedCanComplete;

            // First failure wins, in this order: lock, retracted, not yet finished, already
            // closed, then unit membership.
            if (dossierIsLocked)
				return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
			if (req.Retracted)
				return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
            // Executed, answer sent or approval approved each count as finished;
            // IsForcedAssessMode bypasses this so a test assessment or copy-on-creation can update
            // an unfinished requisition.
            if (!req.Executed && !req.RelevantAnswerSent && !req.RelevantApprovalApproved && IsForcedAssessMode == false)
				return CanResult.Failure(_("The requisition cannot be updated because it has not been executed"));
			if (req.Assessed)
				return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));

            // System users skip membership checks. Others get the "any involved party" rule only
            // when the hook allows it, otherwise only the creating unit may update.
            if (!isSystemUser && AllUsersWithAccessCanComplete(allInvolvedCanComplete))
            {
                // Any single link is enough: creating unit, receiver unit, named executor, or
                // return-to unit. CreatedByUnitDocId is read with .Value.
                if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value) &&
                    !(req.ReceiverUnitDocId.HasValue && RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value)) &&
                    !(req.ExecutorDocId.HasValue && RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)) &&
                    !(req.ReturnToUnitDocId.HasValue && RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId)))
                {
                    return CanResult.Failure(_("You cannot close this requisition because you are not involved in the requisition."));
                }
            }
            else if (!isSystemUser && !RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
				return CanResult.Failure(_("You cannot update this requisition because you are not in the creating unit - only users in {0} can update the requisition", req.CreatedByUnitName));

			return CanResult.Success;
		}

		/// <summary>
		/// The base version needs both the shared setting and forced mode; the New subclass needs
		/// only the setting.
		/// </summary>
		protected virtual bool AllUsersWithAccessCanComplete(bool allUsersWithAccessCanComplete)
			=> allUsersWithAccessCanComplete && IsForcedAssessMode;
	}

	/// <summary>
	/// Args to create a new update assessment
	/// </summary>
	[Serializable]
	public class NewAssessUpdateRequisitionArgs : AssessUpdateRequisitionArgs
	{
		/// <summary>
		/// A new update assessment lets the shared setting alone open the check to all involved
		/// parties.
		/// </summary>
		protected override bool AllUsersWithAccessCanComplete(bool allUsersWithAccessCanComplete)
			=> allUsersWithAccessCanComplete;
	}
}
