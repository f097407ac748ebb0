using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Data carrier for one requisition. Most "has happened" flags are not stored but derived from
	/// whether the matching date or doc id is set, so setting a date is what moves the requisition
	/// forward; clearing it moves it back.
	/// </summary>
	[Serializable()]
	public class RequisitionDTO : IRequisition, IRequisitionDTO
	{
		/// <summary>
		/// Requistion egenskab (ReqId property).
		/// </summary>
		public long Id { get; set; }

		/// <summary>
		/// Måste sättas till aktuell requisition.
		/// </summary>
		public long NodeId { get; set; }

		/// <summary>
		/// Displaytitle på requisition
		/// </summary>
		public string DisplayTitle { get; set; }

		/// <summary>
		/// Datum dossier skapades (CreationDate property).
		/// </summary>
		public DateTime? CreatedDate { get; set; }

		/// <summary>
		/// Visar om aktuellt dossier är skapat eller inte.
		/// </summary>
		public bool Created
		{
			// A requisition counts as created only once CreatedDate is set; a DTO built with just
			// a node id reports false here.
			get { return CreatedDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som skapade dossieret.
		/// </summary>
		public int? CreatedByDocId { get; set; }

		/// <summary>
		/// Namn på membership som skapade dossieret.
		/// </summary>
		public string CreatedByUserName { get; set; }

		/// <summary>
		/// Id på membership som skapade dossieret.
		/// </summary>
		public int? CreatedByMembershipId { get; set; }

		/// <summary>
		/// UnitName på användaren som skapade dossiert.
		/// </summary>
		public string CreatedByUnitName { get; set; }

		/// <summary>
		/// UnitDocId på användaren som skapade dossiert.
		/// </summary>
		public int? CreatedByUnitDocId { get; set; }
		/// <summary>
		/// Plain flags with no derived logic in this class; Status and Equals both ignore them.
		/// </summary>
		public bool IsExternalRequisition { get; set; }
		public bool IsDistributedRequisition { get; set; }
		/// <summary>
		/// Id på dokumentet som refererar till användaren som skall granska och verkställa dossiert.
		/// </summary>
		public int? ReceiverDocId { get; set; }

		/// <summary>
		/// Receiver user name.
		/// </summary>
		public string ReceiverUserName { get; set; }

		/// <summary>
		/// Id på membership som skall granska och verkställa dossiert.
		/// </summary>
		public int? ReceiverMembershipId { get; set; }

		/// <summary>
		/// UnitName på användaren som skall granska och verkställa dossiert.
		/// </summary>
		public string ReceiverUnitName { get; set; }

		/// <summary>
		/// UnitDocId på användaren som skall granska och verkställa dossiert.
		/// </summary>
		public int? ReceiverUnitDocId { get; set; }

		/// <summary>
		/// Kept alongside the flat Receiver* fields but not synchronized with them: HasReceiver
		/// looks only at ReceiverDocId, and Equals skips this object.
		/// </summary>
		public EsdhParty Receiver { get; set; }

		/// <summary>
		/// Visar om artikeln har en mottagare eller inte.
		/// </summary>
		public bool HasReceiver
		{
			// Depends only on the doc id, so a receiver given by name or membership id alone still
			// reads as having none.
			get { return ReceiverDocId.HasValue; }
		}

		/// <summary>
		/// Visar om artikeln har en returnTo eller inte.
		/// </summary>
		public bool HasReturnTo
		{
			get { return ReturnToDocId.HasValue; }
		}
		/// <summary>
		/// Id på dokumentet som refererar till användaren som skall returnera dossiert.
		/// </summary>
		public int? ReturnToDocId { get; set; }

		/// <summary>
		/// Namn på användaren som skall returnera dossiert.
		/// </summary>
		public string ReturnToUserName { get; set; }

		/// <summary>
		/// Id på membership som skall returnera dossiert.
		/// </summary>
		public int? ReturnToMembershipId { get; set; }

		/// <summary>
		/// UnitName på användaren som skall returnera dossiert.
		/// </summary>
		public string ReturnToUnitName { get; set; }

		/// <summary>
		/// UnitDocId på användaren som skall returnera dossiert.
		/// </summary>
		public int? ReturnToUnitDocId { get; set; }

		/// <summary>
		/// Like Receiver, this party object is separate from the ReturnTo* fields and is left out
		/// of equality.
		/// </summary>
		public EsdhParty ReturnTo { get; set; }

		public VisibleForTypes VisibleFor { get; set; }

		/// <summary>
		/// Visar datumet som artikeln skickades.
		/// </summary>
		public DateTime? SentDate { get; set; }

		/// <summary>
		/// Visar om dossieret har sänts eller inte.
		/// </summary>
		public bool Sent
		{
			// Sent depends only on SentDate; the SentBy* fields can be filled while this stays
			// false.
			get { return SentDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som skickade dossiert.
		/// </summary>
		public int? SentByDocId { get; set; }

		/// <summary>
		/// Namn på membership som skickade dossiert.
		/// </summary>
		public string SentByUserName { get; set; }

		/// <summary>
		/// Id på membership som skickade dossiert.
		/// </summary>
		public int? SentByMembershipId { get; set; }

		/// <summary>
		/// Unit name på användaren som skickade dossiert.
		/// </summary>
		public string SentByUnitName { get; set; }

		/// <summary>
		/// Unit docid på användaren som skickade dossiert.
		/// </summary>
		public int? SentByUnitDocId { get; set; }

		/// <summary>
		/// Visar om svaret har skapats eller inte.
		/// </summary>
		public bool AnswerCreated { get; set; }

		/// <summary>
		/// Visar om svaret finns åtkomliga.
		/// </summary>
		public bool AnswerAccessible
		{
			// Both the answer dossier id and its node id must be set; either one alone still gives
			// false. AnswerCreated is a separate stored flag and is not consulted.
			get { return AnswerDossierId.HasValue && AnswerDossierNodeId.HasValue; }
		}

		/// <summary>
		/// Tidpunkt då svaret skapades.
		/// </summary>
		public DateTime? AnswerCreatedDateTime { get; set; }

		/// <summary>
		/// Behörighetsgrupp som skapade svaret.
		/// </summary>
		public string AnswerCreatedBy { get; set; }

		/// <summary>
		/// Dossier nodeid på requisitiionens svar.
		/// </summary>
		public long? AnswerDossierNodeId { get; set; }

		/// <summary>
		/// Dossier id på requisitiionens svar.
		/// </summary>
		public long? AnswerDossierId { get; set; }

		/// <summary>
		/// Visar om svaret har skickats eller inte.
		/// </summary>
		public bool AnswerSent { get; set; }

		/// <summary>
		/// Visar om det relevanta svaret har skickats.  Relevant svar är i kontrollärende alltid uppföljningssvaret.
		/// </summary>
		public bool RelevantAnswerSent { get; set; }

		/// <summary>
		/// Deprecated. Behörighetsnamnet på personen som skickade svaret.
		/// </summary>
		public string AnswerSentBy { get; set; }

		/// <summary>
		/// Tidspunkten som svaret skickade.
		/// </summary>
		public DateTime? AnswerSentDateTime { get; set; }

		/// <summary>
		/// Visar om svarets godkännandeprocess blev godkänt eller inte.
		/// </summary>
		public bool AnswerApprovalApproved { get; set; }

		/// <summary>
		/// Visar om det relevanta svarets godkännandeprocess blev godkänt eller inte.
		/// </summary>
		public bool RelevantApprovalApproved { get; set; }

		/// <summary>
		/// Tidpunkten som svarets godkännandeprocess blev godkänt.
		/// </summary>
		public DateTime? ApprovalApprovedDateTime { get; set; }

		/// <summary>
		/// Namnet på användaren som godkände svarets godkännande.
		/// </summary>
		public string ApprovalApprovedByUserName { get; set; }

		/// <summary>
		/// Datumet som artikeln ändrades efter det att artikeln har sänts.
		/// </summary>
		public DateTime? EditedAfterSentDate { get; set; }

		/// <summary>
		/// Visar om artikeln har ändrats efter det att den har sänts eller inte.
		/// </summary>
		public bool EditedAfterSent
		{
			get { return EditedAfterSentDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som ändrade dossiert efter det att det har sänts.
		/// </summary>
		public int? EditedAfterSentByDocId { get; set; }

		/// <summary>
		/// Name på användaren som utfört artikelns ändringar efter det att den har skickats.
		/// </summary>
		public string EditedAfterSentByUserName { get; set; }

		/// <summary>
		/// Visar om artikeln har en utförare eller inte.
		/// </summary>
		public bool HasExecutor
		{
			// Only ExecutorDocId decides this; the Executor party object is not consulted.
			get { return ExecutorDocId.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som utförde dossiert.
		/// </summary>
		public int? ExecutorDocId { get; set; }

		/// <summary>
		/// Namn på membership som utför dossiert.
		/// </summary>
		public string ExecutorUserName { get; set; }

		/// <summary>
		/// Id på membership som utför dossiert.
		/// </summary>
		public int? ExecutorMembershipId { get; set; }

		/// <summary>
		/// UnitName på membership som utför dossiert.
		/// </summary>
		public string ExecutorUnitName { get; set; }

		/// <summary>
		/// Unit docId på membership som utför dossiert.
		/// </summary>
		public int? ExecutorUnitDocId { get; set; }

		public EsdhParty Executor { get; set; }

		/// <summary>
		/// Datum dossier retraherades (Retractedate).
		/// </summary>
		public DateTime? RetractedDate { get; set; }

		/// <summary>
		/// Visar om aktuellt dossier är retraherad eller inte.
		/// </summary>
		public bool Retracted
		{
			get { return RetractedDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som retraherade dossieret.
		/// </summary>
		public int? RetractedByDocId { get; set; }

		/// <summary>
		/// Namn på membership som retraherade dossieret.
		/// </summary>
		public string RetractedByUserName { get; set; }

		/// <summary>
		/// Id på membership som retraherade dossieret.
		/// </summary>
		public int? RetractedByMembershipId { get; set; }

		/// <summary>
		/// UnitName på användaren som retraherade dossiert.
		/// </summary>
		public string RetractedByUnitName { get; set; }

		/// <summary>
		/// UnitDocId på användaren som retraherade dossiert.
		/// </summary>
		public int? RetractedByUnitDocId { get; set; }

		/// <summary>
		/// Datum dossier mottogs.
		/// </summary>
		public DateTime? SeenDate { get; set; }

		/// <summary>
		/// Visar om aktuellt dossier har mottagits eller inte.
		/// </summary>
		public bool Seen
		{
			// Status maps a seen requisition to Accepted.
			get { return SeenDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som mottog dossieret.
		/// </summary>
		public int? SeenByDocId { get; set; }

		/// <summary>
		/// Namn på membership som mottog dossieret.
		/// </summary>
		public string SeenByUserName { get; set; }

		/// <summary>
		/// Id på membership som mottog dossieret.
		/// </summary>
		public int? SeenByMembershipId { get; set; }

		/// <summary>
		/// UnitName på användaren som mottog dossiert.
		/// </summary>
		public string SeenByUnitName { get; set; }

		/// <summary>
		/// UnitDocId på användaren som mottog dossiert.
		/// </summary>
		public int? SeenByUnitDocId { get; set; }

		/// <summary>
		/// Mottagarens kommentar i samband med "seende" av requisitionen.
		/// </summary>
		public string SeenComment { get; set; }

		/// <summary>
		/// Datum dossier verkställdes.
		/// </summary>
		public DateTime? ExecutedDate { get; set; }

		/// <summary>
		/// Visar om aktuellt dossier har verkställts eller inte.
		/// </summary>
		public bool Executed
		{
			get { return ExecutedDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som verkställde dossieret.
		/// </summary>
		public int? ExecutedByDocId { get; set; }

		/// <summary>
		/// Namn på membership som verkställde dossieret.
		/// </summary>
		public string ExecutedByUserName { get; set; }

		/// <summary>
		/// Id på membership som verkställde dossieret.
		/// </summary>
		public int? ExecutedByMembershipId { get; set; }

		/// <summary>
		/// Behörighetsgruppens namn som verkställde dossiert.
		/// </summary>
		public string ExecutedByUnitName { get; set; }

		/// <summary>
		/// NodeId för den behörighetsgrupp som verkställde dossiert.
		/// </summary>
		public int? ExecutedByUnitDocId { get; set; }

		/// <summary>
		/// Kommentar som lämnats i samband med verkställande av artikeln.
		/// </summary>
		public string ExecutedComment { get; set; }

		/// <summary>
		/// Datum dossier godkändes.
		/// </summary>
		public DateTime? AssessedDate { get; set; }

		/// <summary>
		/// Visar om aktuellt dossier har godkänts eller inte.
		/// </summary>
		public bool Assessed
		{
			get { return AssessedDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som godkände dossieret.
		/// </summary>
		public int? AssessedByDocId { get; set; }

		/// <summary>
		/// Namn på membership som godkände dossieret.
		/// </summary>
		public string AssessedByUserName { get; set; }

		/// <summary>
		/// Id på membership som godkände dossieret.
		/// </summary>
		public int? AssessedByMembershipId { get; set; }

		/// <summary>
		/// UnitName på användaren som godkände dossiert.
		/// </summary>
		public string AssessedByUnitName { get; set; }

		/// <summary>
		/// UnitDocId på användaren som godkände dossiert..
		/// </summary>
		public int? AssessedByUnitDocId { get; set; }

		/// <summary>
		/// Utfallet som avgjorts i samband med godkännandet.
		/// </summary>
		public int? Assessment { get; set; }

		/// <summary>
		/// Orignial godkännande från EsdhRequisition. Signalerar om artikelns godkännandet har blivit godkänt eller inte.
		/// </summary>
		public bool Approved { get; set; }

		/// <summary>
		/// Kommentaren som har lämnats i samband med att dossiert togs ställning till av reviewer.
		/// </summary>
		public string AssessedComment { get; set; }

		/// <summary>
		/// Dossiers svarsdatum
		/// </summary>
		public DateTime? Deadline { get; set; }

		/// <summary>
		/// Korytext som motsvarar beskrivning av dossieret.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Signalerar om creatorn i workflow ska meddelas när "Verkställ"-steget har utförts i artikelns workflow.
		/// </summary>
		public bool NotifyCreatorOnExecuted { get; set; }

		public string OriginalDossiersSenderName { get; set; }

		public string OriginalDossiersSenderEmail { get; set; }

		public DateTime? OriginalDossiersLetterDate { get; set; }

		/// <summary>
		/// Används om artikeln blev mottagen av levererad artiklar.
		/// </summary>
		public long? SyncRequisitionId { get; set; }

		#region New ------------
		/// <summary>
		/// Datum dossier avslogs.
		/// </summary>
		public DateTime? RejectedDate { get; set; }

		/// <summary>
		/// Ärendets status.
		/// </summary>
		public RequisitionStatusTypes Status
		{
			// Checks run from the most final state down, and the first match wins, so the order of
			// the branches is the rule. A retracted requisition reports Retracted even if it was
			// also assessed. Approved counts only together with an AssessedDate; Approved alone
			// falls through. Executed is also reported when only the relevant answer was sent or
			// approved, with no ExecutedDate. Seen outranks EditedAfterSent, which outranks Sent.
			// For example, SentDate and SeenDate set, nothing else: Accepted.
			get
			{
				if (Retracted)
					return RequisitionStatusTypes.Retracted;
				else if (Approved && Assessed)
					return RequisitionStatusTypes.Approved;
				else if (Assessed)
					return RequisitionStatusTypes.Assessed;
				else if (Executed || RelevantAnswerSent || RelevantApprovalApproved)
					return RequisitionStatusTypes.Executed;
				else if (Seen)
					return RequisitionStatusTypes.Accepted;
				else if (EditedAfterSent)
					return RequisitionStatusTypes.EditedAfterSent;
				else if (Sent)
					return RequisitionStatusTypes.Sent;
				else
					return RequisitionStatusTypes.Created;
			}
		}
		/// <summary>
		/// Stored as given and never derived from the dates; it can disagree with Status.
		/// </summary>
		public RequisitionStatuses NewStatus { get; set; }

		/// <summary>
		/// Datum artikeln uppdateras senast.
		/// </summary>
		public DateTime LastUpdatedDateTime { get; set; }

		/// <summary>
		/// Id på dokumentet som refererar till membershipen som senast uppdaterade dossiert.
		/// </summary>
		public int? LastUpdatedByDocId { get; set; }

		/// <summary>
		/// Behörighetsnamnet av membershipen som senast uppdaterade dossiert.
		/// </summary>
		public string LastUpdatedByUserName { get; set; }

		#endregion

		/// <summary>
		/// Lista med de ärendetyper som finns kopplade till ärendet.
		/// </summary>
		public List<RequisitionTypeDTO> RequisitionTypes { get; set; }

		/// <summary>
		/// Lista med de behörigheter som finns kopplade till ärendet.
		/// </summary>
		public List<EsdhParty> Contributors { get; set; }

		/// <summary>
		/// Visar om sändningen failade.
		/// </summary>
		public bool SendFailed { get; set; }

		/// <summary>
		/// Ytterligare mottagare med kopior av ärendet
		/// </summary>
		public List<EsdhParty> AdditionalRecipients { get; set; }

		/// <summary>
		/// Datum ärendet hanterades av mottagaren.
		/// </summary>
		public DateTime? ReceiverAssessedDate { get; set; }

		/// <summary>
		/// Visar om ärendet har hanterats eller inte.
		/// </summary>
		public bool ReceiverAssessed
		{
			// Derived only from ReceiverAssessedDate and not used by Status, so receiver handling
			// does not change the reported state.
			get { return ReceiverAssessedDate.HasValue; }
		}

		/// <summary>
		/// Id på dokumentet som refererar till användaren som hanterade ärendet.
		/// </summary>
		public int? ReceiverAssessedByDocId { get; set; }

		/// <summary>
		/// Namn på membership som hanterade ärendet.
		/// </summary>
		public string ReceiverAssessedByUserName { get; set; }

		/// <summary>
		/// Id på membership som hanterade ärendet.
		/// </summary>
		public int? ReceiverAssessedByMembershipId { get; set; }

		/// <summary>
		/// Avdelningens namn som hanterade ärendet.
		/// </summary>
		public string ReceiverAssessedByUnitName { get; set; }

		/// <summary>
		/// Avdelningens id som hanterade ärendet.
		/// </summary>
		public int? ReceiverAssessedByUnitDocId { get; set; }

		/// <summary>
		/// Mottagarens utfall av sitt ställningstagande..
		/// </summary>
		public int? ReceiverAssessment { get; set; }

		/// <summary>
		/// Kommentaren som mottagaren har lämnat i samband med att dossiert hanterade.
		/// </summary>
		public string ReceiverAssessedComment { get; set; }

		/// <summary>
		/// Dossiers svarsdatum
		/// </summary>
		public DateTime? InternalDeadline { get; set; }

		/// <summary>
		/// Meddelanden för aktuellt dossier
		/// </summary>
		public List<RequisitionLogMessageBaseDTO> LogMessages { get; set; }
		/// <summary>
		/// Stored setting; this class only compares it in Equals.
		/// </summary>
		public bool FinishRequisitionWhenDeadlineIsOverdue { get; set; }
		public bool IsLatestDesign { get; set; }

		/// <summary>
		/// Datum dossier vidarebefordrades.
		/// </summary>
		public DateTime? ForwardedDate { get; set; }

		/// <summary>
		/// Constructor som sätter nollvärden.
		/// </summary>
		public RequisitionDTO()
		{
		}

		/// <summary>
		/// Constructor som sätter node id för ett dossier.
		/// </summary>
		/// <param name="dossierNodeId">Node id för aktuellt dossier.</param>
		public RequisitionDTO(long dossierNodeId)
		{
			// Sets only the node id; every date stays null, so Status starts as Created.
			NodeId = dossierNodeId;
		}

		/// <summary>
		/// Constructor som sätter node id för ett dossier.
		/// </summary>
		/// <param name="dossierNodeId">Node id för aktuellt dossier.</param>
		/// <param name="notifyCreatorOnExecute">Signalerar om creatorn i workflow ska meddelas när "Verkställ"-steget har utförts i artikelns workflow.</param>
		public RequisitionDTO(long dossierNodeId, bool notifyCreatorOnExecute)
		{
			NodeId = dossierNodeId;
			// Everything else keeps its default, as with the single-argument constructor.
			NotifyCreatorOnExecuted = notifyCreatorOnExecute;
		}

		/// <summary>
		/// Value equality over ids, membership ids, dates, comments and a few flags. User and unit
		/// names, party objects, lists, the answer fields and NewStatus are not compared, so two
		/// DTOs that differ only there are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is RequisitionDTO)
			{
				// Any subclass instance also passes the type test and is compared on these fields
				// alone.
				var next = (RequisitionDTO)obj;
				return
					Id == next.Id &&
					NodeId == next.NodeId &&
					CreatedDate == next.CreatedDate &&
					CreatedByDocId == next.CreatedByDocId &&
					CreatedByMembershipId == next.CreatedByMembershipId &&
					ReceiverDocId == next.ReceiverDocId &&
					ReceiverMembershipId == next.ReceiverMembershipId &&
					ReturnToDocId == next.ReturnToDocId &&
					ReturnToMembershipId == next.ReturnToMembershipId &&
					VisibleFor == next.VisibleFor &&
					SentDate == next.SentDate &&
					SentByDocId == next.SentByDocId &&
					SentByMembershipId == next.SentByMembershipId &&
					ExecutorDocId == next.ExecutorDocId &&
					ExecutorMembershipId == next.ExecutorMembershipId &&
					RetractedDate == next.RetractedDate &&
					RetractedByDocId == next.RetractedByDocId &&
					RetractedByMembershipId == next.RetractedByMembershipId &&
					SeenDate == next.SeenDate &&
					SeenByDocId == next.SeenByDocId &&
					SeenByMembershipId == next.SeenByMembershipId &&
					ExecutedDate == next.ExecutedDate &&
					ExecutedByDocId == next.ExecutedByDocId &&
					ExecutedByMembershipId == next.ExecutedByMembershipId &&
					ExecutedComment == next.ExecutedComment &&
					AssessedDate == next.AssessedDate &&
					AssessedByDocId == next.AssessedByDocId &&
					AssessedByMembershipId == next.AssessedByMembershipId &&
					Assessment == next.Assessment &&
					Approved == next.Approved &&
					AssessedComment == next.AssessedComment &&
					Deadline == next.Deadline &&
					Description == next.Description &&
					LastUpdatedDateTime == next.LastUpdatedDateTime &&
					LastUpdatedByDocId == next.LastUpdatedByDocId &&
					InternalDeadline == next.InternalDeadline &&
					FinishRequisitionWhenDeadlineIsOverdue == next.FinishRequisitionWhenDeadlineIsOverdue &&
					RejectedDate == next.RejectedDate &&
					IsLatestDesign == next.IsLatestDesign &&
					ForwardedDate == next.ForwardedDate;
			}
			// Null and objects of other types are never equal.
			return false;
		}

		/// <summary>
		/// Hash built from Id and NodeId, both compared in Equals, so equal DTOs get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return PrivaVia.Utility.HashCodeHelper.CalculateHash(Id, NodeId);
		}
	}
}
