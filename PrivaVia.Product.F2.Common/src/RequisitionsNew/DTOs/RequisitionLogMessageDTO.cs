/*
 * Concrete requisition log entry types, one per logged event, grouped under three abstract bases
 * that add a Comment, a party reference or a DossierLink. Every concrete class overrides
 * ToViewModel with the same one-line body. The body is repeated rather than inherited because this
 * must have the concrete static type for the builder's matching overload to be chosen at compile
 * time.
 */
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Product.F2.Common.RequisitionsNew.Interfaces;

namespace PrivaVia.Product.F2.Common.RequisitionsNew.DTOs
{
	/// <summary>
	/// Inside this class, this has static type RequisitionCreatedLogMessageDTO, so the call binds
	/// to the builder overload for that type; the same body in a base class would not pick this
	/// overload.
	/// </summary>
	public class RequisitionCreatedLogMessageDTO : RequisitionLogMessageBaseDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionEditedAfterSendLogMessageDTO : RequisitionLogMessageBaseDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	/// <summary>
	/// Shared base for entries that log a free-text comment; it has no ToViewModel, so each
	/// subclass must supply one.
	/// </summary>
	public abstract class RequisitionCommentedLogMessageDTO : RequisitionLogMessageBaseDTO
	{
		public string Comment { get; set; }
	}

	public class RequisitionAcceptedLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	/// <summary>
	/// Derives straight from the base, so unlike RequisitionAcceptedLogMessageDTO it has no Comment
	/// property.
	/// </summary>
	public class RequisitionAcceptedWithoutCommentLogMessageDTO : RequisitionLogMessageBaseDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionReceiverAssessedLogMessageDTO : RequisitionLogMessageBaseDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionSaveExecutionCommentLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionExecutedLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	/// <summary>
	/// Needs both a party and a comment but can inherit from only one base, so it takes the party
	/// base and declares its own Comment; it is not a RequisitionCommentedLogMessageDTO.
	/// </summary>
	public class RequisitionExecutorChangedLogMessageDTO : RequisitionNodePartyLogMessageDTO
	{
		public string Comment { get; set; }

		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionRejectedLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionRetractedLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	/// <summary>
	/// Shared base for entries naming a party; NodePartyId is nullable, so an entry can carry a
	/// display title without an id.
	/// </summary>
	public abstract class RequisitionNodePartyLogMessageDTO : RequisitionLogMessageBaseDTO
	{
		public long? NodePartyId { get; set; }

		public string PartyDisplayTitle { get; set; }
	}

	public class RequisitionSendLogMessageDTO : RequisitionNodePartyLogMessageDTO
	{
		/// <summary>
		/// Send entries also record whether a new responsible was set.
		/// </summary>
		public bool SetNewResponsible { get; set; }
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionForwardedLogMessageDTO : RequisitionNodePartyLogMessageDTO
	{
		/// <summary>
		/// Declares its own Comment for the same single-inheritance reason as the executor change
		/// entry.
		/// </summary>
		public string Comment { get; set; }
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionAnsweredLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	/// <summary>
	/// Shared base for entries that point at a reply dossier through a DossierLink, which may or
	/// may not grant access.
	/// </summary>
	public abstract class RequisitionDossierLogMessageDTO : RequisitionLogMessageBaseDTO
	{
		public DossierLink DossierLink { get; set; }
	}

	public class CreatedReplyDossierLogMessageDTO : RequisitionDossierLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionReplyDossierChangedLogMessageDTO : RequisitionDossierLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionReplyDossierRemovedLogMessageDTO : RequisitionDossierLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionReplyDossierSentLogMessageDTO : RequisitionDossierLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionReplyDossierApprovedLogMessageDTO : RequisitionDossierLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionCompletedLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionFinishedLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}

	public class RequisitionAutomaticFinishedFailedLogMessageDTO : RequisitionCommentedLogMessageDTO
	{
		public override void ToViewModel(IRequisitionLogMessageVMBuilder builder) => builder.ToViewModel(this);
	}
}
