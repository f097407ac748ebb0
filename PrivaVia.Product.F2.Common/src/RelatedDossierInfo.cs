/*
 * Describes one line in a list of related dossiers. A line can be a dossier, a receiver
 * registration, a personal control or a unit control. The base classes hold the node id, party id,
 * title and document number. This class adds mail addressing, reply and forward links, the send
 * date and unit data. BuildFromDossier maps an F2Dossier onto the full constructor.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	[Serializable]
	public class RelatedDossierInfo : RelatedDossierMassOperationArgs
	{
		public RelatedDossierType Type { get; set; }
		public RelatedDossierLineType LineType { get; set; }
		/// <summary>
		/// The four Is* flags are read-only views of LineType, so at most one of them is true for a
		/// given line.
		/// </summary>
		public bool IsReceiverReg { get { return LineType == RelatedDossierLineType.ReceiverRegistration; } }
		public bool IsPersonalControl { get { return LineType == RelatedDossierLineType.PersonalControl; } }
		public bool IsUnitControl { get { return LineType == RelatedDossierLineType.UnitsPersonalControl; } }
		public bool IsDossier { get { return LineType == RelatedDossierLineType.Dossier; } }
		public long? DossierDocumentNodeId { get; set; }
		public string ResponsibleName { get; set; }
		public bool? Seen { get; set; }
		public string FromName { get; set; }
		public string ToNames { get; set; }
		public string CCNames { get; set; }
		public string BCCNames { get; set; }
		public long? ReplyToDossierId { get; set; }
		public long? ReplyToDossierDocumentNumber { get; set; }
		public long? ForwardOfDossierId { get; set; }
		public long? ForwardOfDocumentNumber { get; set; }
		public DateTime? SendDate { get; set; }
		public List<long> RequisitionIds { get; set; }
		public bool CanEdit { get; set; }
		public string UnitName { get; set; }
		public int? UnitDocId { get; set; }

		/// <summary>
		/// Base fields start as node 0, no party, no title and document number 0.
		/// </summary>
		public RelatedDossierInfo() : base(0, null, null, 0)
		{
		}
		

		/// <summary>
		/// Copies from source, but DossierDocumentNodeId, CanEdit, UnitName and UnitDocId are not
		/// assigned here. They keep their defaults of null, false, null and null. RequisitionIds
		/// ends as a new empty list rather than the source's list.
		/// </summary>
		public RelatedDossierInfo(RelatedDossierInfo source) : base(source.NodeId, source.NodePartyId, source.DossierTitle, source.DocumentNumber)
		{
			Type = source.Type;
			LineType = source.LineType;
			ResponsibleName = source.ResponsibleName;
			Seen = source.Seen;
			NodePartyId = source.NodePartyId;
			FromName = source.FromName;
			ToNames = source.ToNames;
			CCNames = source.CCNames;
			BCCNames = source.BCCNames;
			ReplyToDossierId = source.ReplyToDossierId;
			ReplyToDossierDocumentNumber = source.ReplyToDossierDocumentNumber;
			ForwardOfDossierId = source.ForwardOfDossierId;
			ForwardOfDocumentNumber = source.ForwardOfDocumentNumber;
			RequisitionIds = source.RequisitionIds;
			SendDate = source.SendDate;
			RequisitionIds = new List<long>();
		}

		/// <summary>
		/// A null documentNumber reaches the base as 0 through GetValueOrDefault. orgId is stored
		/// in UnitDocId. The requisitionIds argument is overwritten by a new empty list at the end,
		/// so callers always get an empty list.
		/// </summary>
		public RelatedDossierInfo(RelatedDossierType type, RelatedDossierLineType lineType, long dossierNodeId, long? dossierDocumentNodeId, string title, string responsibleName, bool? seen, long? nodePartyId, long? documentNumber, string from, string to, string cc, string bcc, long? replyToDossierId, long? replyToDocumentNumber, long? forwardOfDossierId, long? forwardOfDocumentNumber, DateTime? sendDate, List<long> requisitionIds, bool canEdit, string unitName = null, int? orgId = null)
			: base(dossierNodeId, nodePartyId, title, documentNumber.GetValueOrDefault())
		{
			Type = type;
			LineType = lineType;
			DossierDocumentNodeId = dossierDocumentNodeId;
			ResponsibleName = responsibleName;
			Seen = seen;
			FromName = from;
			ToNames = to;
			CCNames = cc;
			BCCNames = bcc;
			ReplyToDossierId = replyToDossierId;
			ReplyToDossierDocumentNumber = replyToDocumentNumber;
			ForwardOfDossierId = forwardOfDossierId;
			ForwardOfDocumentNumber = forwardOfDocumentNumber;
			SendDate = sendDate;
			RequisitionIds = requisitionIds;
			CanEdit = canEdit;
			UnitName = unitName;
			UnitDocId = orgId;
			RequisitionIds = new List<long>();
		}

		/// <summary>
		/// Builds a line with Type GivenDossier and LineType Dossier, so IsDossier is true. It
		/// passes no party id and no requisitions, and leaves unitName and orgId at null.
		/// </summary>
		public static RelatedDossierInfo BuildFromDossier(F2Dossier dossier)
		{
			return new RelatedDossierInfo(RelatedDossierType.GivenDossier,
										RelatedDossierLineType.Dossier,
										dossier.NodeId,
										dossier.DossierDocumentId,
										dossier.Title,
										dossier.ResponsibleName,
										dossier.SeenByCaseWorker,
										null,
										dossier.DocumentNumber,
										dossier.SenderName,
										dossier.ReceiverNames,
										dossier.CCReceiverNames,
										dossier.BCCReceiverNames,
										dossier.ReplyToDossier,
										dossier.ReplyToDossierNumber,
										dossier.ForwardOfDossier,
										dossier.ForwardOfDossierNumber,
										dossier.MailSendDate,
										null,
										dossier.CanEdit());
		}
	}
}
