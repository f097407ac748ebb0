/*
 * Abstract base of the requisition log entries, holding who submitted each entry and when.
 * XmlInclude lists the concrete entry types plus the abstract commented type, so XmlSerializer can
 * read and write them through this base; a new entry type must be added to the list.
 */
using System;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Product.F2.Common.RequisitionsNew.Interfaces;

namespace PrivaVia.Product.F2.Common.RequisitionsNew.DTOs
{
	[XmlInclude(typeof(RequisitionCreatedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionEditedAfterSendLogMessageDTO))]
	[XmlInclude(typeof(RequisitionCommentedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionAcceptedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionAcceptedWithoutCommentLogMessageDTO))]
	[XmlInclude(typeof(RequisitionRejectedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionSendLogMessageDTO))]
	[XmlInclude(typeof(RequisitionForwardedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionAnsweredLogMessageDTO))]
	[XmlInclude(typeof(CreatedReplyDossierLogMessageDTO))]
	[XmlInclude(typeof(RequisitionReplyDossierChangedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionReplyDossierRemovedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionReplyDossierSentLogMessageDTO))]
	[XmlInclude(typeof(RequisitionReplyDossierApprovedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionCompletedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionFinishedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionSaveExecutionCommentLogMessageDTO))]
	[XmlInclude(typeof(RequisitionExecutedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionExecutorChangedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionRetractedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionReceiverAssessedLogMessageDTO))]
	[XmlInclude(typeof(RequisitionAutomaticFinishedFailedLogMessageDTO))]
	public abstract class RequisitionLogMessageBaseDTO
	{
		public string Username { get; set; }

		public DateTime SubmissionDate { get; set; }

		/// <summary>
		/// Each subclass answers by calling builder.ToViewModel(this), so the builder overload for
		/// its concrete type runs without any type checks by callers that hold only this base type.
		/// </summary>
		public abstract void ToViewModel(IRequisitionLogMessageVMBuilder builder);
	}
}
