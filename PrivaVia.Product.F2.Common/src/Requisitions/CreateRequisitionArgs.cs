using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/create/standard
	/// </summary>
	public class CreateRequisitionArgs : ICreateRequisitionArgs
	{
		/// <summary>
		/// DossierNodeId - er unikt identifikation af et dossierelement. 
		/// Det er i øvrigt ikke tilladt at indsætte en rekvisition direkte på en sag
		/// </summary>
		public long DossierNodeId { get; set; } = 0;

		/// <summary>
		/// Modtagervalg
		/// </summary>
		public int? ReceiverDocId { get; set; } = null;
		/// <summary>
		/// Modtagervalg
		/// </summary>
		public int? ReceiverMembershipId { get; set; } = null;

		/// <summary>
		/// Svar skal retuneres til denne enhed eller denne person
		/// </summary>
		public int? ReturnToDocId { get; set; } = null;

		/// <summary>
		/// Svar skal retuneres til denne enhed eller denne person
		/// </summary>
		public int? ReturnToMembershipId { get; set; } = null;

		/// <summary>
		/// Expliciet bruger til at udføre denne requisition. Hvis blank udføres denne af enheden valgt i ReceiverDocId.
		/// </summary>
		public int? ExecutorDocId { get; set; } = null;
		/// <summary>
		/// Expliciet bruger til at udføre denne requisition. Hvis blank udføres denne af enheden valgt i ReceiverDocId.
		/// </summary>
		public int? ExecutorMembershipId { get; set; } = null;


		/// <summary>
		/// Kravet om at rekvisitionen skal være sendt via SR-eboks, FOCUSnet, Digital Post eller Intern Post
		/// </summary>
		public VisibleForTypes VisibleFor { get; set; } = VisibleForTypes.Unknown;

		/// <summary>
		/// Hvornår skal svaret på denne rekvisition være retuneret.
		/// </summary>
		public DateTime? Deadline { get; set; } = null;

		/// <summary>
		/// En nærmere beskrivelse af hvorfor en rekvisation bliver sendt
		/// </summary>
		public string Description { get; set; } = null;
        
		/// <summary>
		/// Requisition types to attach, set as given by the caller.
		/// </summary>
		public List<RequisitionTypeDTO> RequisitionTypes { get; set; }

		/// <summary>
		/// Parties taking part in the requisition.
		/// </summary>
		public List<EsdhParty> Contributors { get; set; }

		/// <summary>
		/// Extra users who receive the requisition besides the receiver.
		/// </summary>
		public List<UserReference> AdditionalRecipients { get; set; }

		/// <summary>
		/// Oprettelsesdato - uspeificeret = dags dato
		/// </summary>
		public DateTime? CreatedDate { get; set; }

		/// <summary>
		/// Parameterless constructor, so the args can be built and then filled property by
		/// property.
		/// </summary>
		public CreateRequisitionArgs()
		{
		}

		/// <summary>
		/// Copy constructor. The three lists are shared with the source object, not cloned, so
		/// changing one list changes both. CreatedDate, NotifyCreatorOnExecuted and
		/// IsVanillaRequisition are not copied and keep their defaults.
		/// </summary>
		public CreateRequisitionArgs(CreateRequisitionArgs args)
		{
			this.DossierNodeId = args.DossierNodeId;
			this.ReceiverDocId = args.ReceiverDocId;
			this.ReceiverMembershipId = args.ReceiverMembershipId;
			this.ReturnToDocId = args.ReturnToDocId;
			this.ReturnToMembershipId = args.ReturnToMembershipId;
			this.ExecutorDocId = args.ExecutorDocId;
			this.ExecutorMembershipId = args.ExecutorMembershipId;
			this.VisibleFor = args.VisibleFor;
			this.Deadline = args.Deadline;
			this.InternalDeadline = args.InternalDeadline;
			this.Description = args.Description;
			this.RequisitionTypes = args.RequisitionTypes;
			this.Contributors = args.Contributors;
			this.AdditionalRecipients = args.AdditionalRecipients;
			this.FinishRequisitionWhenDeadlineIsOverdue = args.FinishRequisitionWhenDeadlineIsOverdue;
		}

		/// <summary>
		/// A receiver is a unit when only ReceiverDocId is given. Example: DocId 12 with no
		/// MembershipId gives true; DocId 12 with MembershipId 5 gives false; no DocId gives false.
		/// </summary>
		public bool ReceiverIsUnit => this.ReceiverDocId.HasValue && this.ReceiverMembershipId.HasValue == false;

		/// <summary>
		/// Skal der sendes notifikation til rekvirenten når rekvisitionen udføres/besvares.
		/// Standard True
		/// </summary>
		public bool? NotifyCreatorOnExecuted { get; set; } = null;

		/// <summary>
		/// Internal Deadline used to notify when the requisition is almost due or overdue
		/// </summary>
		public DateTime? InternalDeadline { get; set; } = null;

		/// <summary>
		/// Defaults to false; when set, the requisition may be finished once its deadline has
		/// passed.
		/// </summary>
		public bool FinishRequisitionWhenDeadlineIsOverdue { get; set; } = false;

		/// <summary>
		/// Koder der styrer hvilken type vanilla rekvisition (hvis nogen) der skal oprettes i den egne platform
		/// </summary>
		public bool IsVanillaRequisition { get; set; } = false;

		/// <summary>
		/// Kontroller om det er muligt at oprette requisitionen
		/// </summary>
		public CanResult CanCreate(IRequisition req)
		{
            // A requisition must hang on a dossier element, so a zero or negative DossierNodeId is
            // refused. This message is not localized.
            if (this.DossierNodeId <= 0)
                return CanResult.Failure("The requisition cannot be created as it is not based on a dossier");

            return CanResult.Success;
		}
	}

	/// <summary>
	/// DTO containing values to be used when payload data is provided with action/createForNewToController
	/// </summary>
	public class DataFromDataFileForNewRequisitionDTO
    {
		/// <summary>
		/// Hvornår skal svaret på denne rekvisition være retuneret.
		/// </summary>
		public DateTime? Deadline { get; set; } = null;

		/// <summary>
		/// En nærmere beskrivelse af hvorfor en rekvisation bliver sendt
		/// </summary>
		public string Description { get; set; } = null;

		/// <summary>
		/// Requisition type ids as plain integers, taken from the payload data file.
		/// </summary>
		public int[] RequisitionTypeIds { get; set; }

		/// <summary>
		/// Party the answer should go back to.
		/// </summary>
		public EsdhParty ReturnTo { get; set; }

		/// <summary>
		/// Marked obsolete so code uses the full constructor; a serializer still needs this empty
		/// one.
		/// </summary>
		[Obsolete("For serialization only")]
		public DataFromDataFileForNewRequisitionDTO()
        {
		}

		/// <summary>
		/// Fills all four values in one step.
		/// </summary>
		public DataFromDataFileForNewRequisitionDTO(
			DateTime? deadline,
			string description,
			int[] requisitionTypeIds, 
			EsdhParty returnTo)
		{
			this.Deadline = deadline;
			this.Description = description;
			this.RequisitionTypeIds = requisitionTypeIds;
			this.ReturnTo = returnTo;
		}
	}
}
