using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.GDPR
{
	/// <summary>
	/// One text hit: the text shown (with highlight when enabled) and the search text that found
	/// it.
	/// </summary>
	public class GDPRContentHit
	{
		public string Text { get; set; }

		public string SearchText { get; set; }

		public GDPRContentHit() { }

		public GDPRContentHit(string text, string searchText)
		{
			Text = text;
			SearchText = searchText;
		}
	}

	/// <summary>
	/// How a searched party stands on a case or dossier.
	/// </summary>
	public class GDPRPartyMatch
	{
		public string Title { get; set; }

		public PartyType PartyType { get; set; }

		public long NodePartyId { get; set; }

		public int? DossierPartyTypeId { get; set; }

		public EnumTypeItem DossierPartyType { get; set; }
	}

	/// <summary>
	/// An item of the GDPR search result tree; Identifier is its node (or item) id, which tells
	/// items of one type apart.
	/// </summary>
	public abstract class GDPRSearchItemDTO
	{
		public GDPRSearchResultType ResultType { get; set; }

		public string Title { get; set; }

		public bool IsIncluded { get; set; }

		public bool IsHandled { get; set; }

		public bool IsPartyMatch { get; set; }

		public bool IsContentMatch { get; set; }

		public List<GDPRPartyMatch> PartyContext { get; set; } = new List<GDPRPartyMatch>();

		public List<GDPRContentHit> Content { get; set; } = new List<GDPRContentHit>();

		public abstract long? Identifier { get; }
	}

	/// <summary>
	/// An item that holds others (a case holds dossiers, a dossier holds documents, chats, ...).
	/// </summary>
	public abstract class GDPRParentItemDTO : GDPRSearchItemDTO
	{
		public List<GDPRSearchItemDTO> ContentContext { get; set; } = new List<GDPRSearchItemDTO>();
	}

	/// <summary>
	/// A case; without CaseNodeId it is the group of the dossiers that have no case.
	/// </summary>
	public class GDPRCaseItemDTO : GDPRParentItemDTO
	{
		public long? CaseNodeId { get; set; }

		public override long? Identifier => CaseNodeId;

		public GDPRCaseItemDTO() { }

		public GDPRCaseItemDTO(bool isIncluded, bool isHandled, List<GDPRDossierItemDTO> dossiersWithoutCase)
		{
			ResultType = GDPRSearchResultType.F2Case;
			IsIncluded = isIncluded;
			IsHandled = isHandled;
			ContentContext = dossiersWithoutCase?.Cast<GDPRSearchItemDTO>().ToList() ?? new List<GDPRSearchItemDTO>();
		}
	}

	public class GDPRDossierItemDTO : GDPRParentItemDTO
	{
		public long DossierNodeId { get; set; }

		public long? DossierDocumentId { get; set; }

		public long? CaseNodeId { get; set; }

		public string CaseNumber { get; set; }

		public override long? Identifier => DossierNodeId;
	}

	/// <summary>
	/// An item under a dossier (or a case); ParentId is the node id of that parent.
	/// </summary>
	public abstract class GDPRChildItemDTO : GDPRSearchItemDTO
	{
		public long ParentId { get; set; }
	}

	public class GDPRDocumentItemDTO : GDPRChildItemDTO
	{
		public long DocumentNodeId { get; set; }

		public long DocumentId { get; set; }

		public F2DocumentType F2DocumentType { get; set; }

		public string FileExtension { get; set; }

		public override long? Identifier => DocumentNodeId;
	}

	public class GDPRChatItemDTO : GDPRChildItemDTO
	{
		public long ChatId { get; set; }

		public override long? Identifier => ChatId;
	}

	public class GDPRNoteItemDTO : GDPRChildItemDTO
	{
		public long NoteId { get; set; }

		public NodeTypes ParentNodeType { get; set; }

		public override long? Identifier => NoteId;
	}

	public class GDPRRequisitionItemDTO : GDPRChildItemDTO
	{
		public long RequisitionId { get; set; }

		public override long? Identifier => RequisitionId;
	}

	public class GDPREndorsementItemDTO : GDPRChildItemDTO
	{
		public long EndorsementId { get; set; }

		public NodeTypes ParentNodeType { get; set; }

		public override long? Identifier => EndorsementId;
	}
}
