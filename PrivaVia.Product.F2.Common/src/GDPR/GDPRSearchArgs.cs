using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Cases;

namespace PrivaVia.Product.F2.Common.GDPR
{
	/// <summary>
	/// One search argument as typed or saved: its kind and its text.
	/// </summary>
	public class GDPRSearchArgumentItem
	{
		public GDPRSearchArgumentType Type { get; set; }

		public string Content { get; set; }
	}

	public class GDPRInitialSearchArgs
	{
		public List<GDPRSearchArgumentItem> Items { get; set; } = new List<GDPRSearchArgumentItem>();
	}

	/// <summary>
	/// The parties found for the initial arguments, and the texts to search for.
	/// </summary>
	public class GDPRInitialSearchDTO
	{
		public List<EsdhParty> Parties { get; set; }

		public List<string> Texts { get; set; }
	}

	/// <summary>
	/// A null GDPRSearchId is a search not saved yet.
	/// </summary>
	public class GDPRSearchArgs
	{
		public int? GDPRSearchId { get; set; }

		public List<EsdhParty> Parties { get; set; } = new List<EsdhParty>();

		public List<string> SearchTexts { get; set; } = new List<string>();
	}

	public class GDPRSearchDTO
	{
		public List<GDPRCaseItemDTO> Cases { get; set; }
	}

	public class GDPRGetDocumentArgs
	{
		public long DocumentId { get; set; }

		public long? DocumentNodeId { get; set; }
	}

	/// <summary>
	/// The documents of the dossier, less those the client lists already.
	/// </summary>
	public class GDPRDossierDocumentsArgs
	{
		public long DossierNodeId { get; set; }

		public List<long> ExistingDocumentIds { get; set; } = new List<long>();
	}

	public class GDPRDossierDocumentsDTO
	{
		public List<GDPRDocumentItemDTO> Documents { get; set; }
	}

	public class GDPRCasePreviewArgs
	{
		public long CaseNodeId { get; set; }
	}

	/// <summary>
	/// The dossiers of the case, less those the client lists already.
	/// </summary>
	public class GDPRCaseDossiersArgs
	{
		public long CaseNodeId { get; set; }

		public List<long> ExistingDossierNodeIds { get; set; } = new List<long>();
	}

	public class GDPRCaseDossiersDTO
	{
		public List<GDPRDossierItemDTO> Dossiers { get; set; }
	}

	/// <summary>
	/// A saved search as listed in the overview.
	/// </summary>
	public class GDPROverviewItemDTO
	{
		public int Id { get; set; }

		public string Title { get; set; }

		public DateTime? LastUpdated { get; set; }

		public string LastUpdatedBy { get; set; }

		public int NumberOfPublicDisclosures { get; set; }
	}

	public class GetGDPROverviewItemArgs
	{
		public int Id { get; set; }
	}

	public class GDPRDeleteOverviewItemArgs
	{
		public int ItemId { get; set; }
	}

	/// <summary>
	/// A result item as saved with a search; ParentId is the node id of a document's dossier.
	/// </summary>
	public class GDPRSavedSearchItemDTO
	{
		public long? Identifier { get; set; }

		public GDPRSearchResultType ResultType { get; set; }

		public bool IsIncluded { get; set; }

		public bool IsHandled { get; set; }

		public long? ParentId { get; set; }
	}

	public class GetSavedGDPRSearchArgs
	{
		public int GDPRSearchId { get; set; }
	}

	public class SavedGDPRSearchDTO
	{
		public int GDPRSearchId { get; set; }

		public List<GDPRSearchArgumentItem> InitialSearchItems { get; set; }

		public GDPRInitialSearchDTO SearchArguments { get; set; }

		public List<GDPRSavedSearchItemDTO> SearchItems { get; set; }
	}

	/// <summary>
	/// A null GDPRSearchId saves a new search.
	/// </summary>
	public class SaveGDPRSearchArgs
	{
		public int? GDPRSearchId { get; set; }

		public string GDPRTitle { get; set; }

		public List<GDPRSearchArgumentItem> InitialSearchArguments { get; set; } = new List<GDPRSearchArgumentItem>();

		public List<GDPRSearchArgumentItem> SearchArguments { get; set; } = new List<GDPRSearchArgumentItem>();

		public List<GDPRSavedSearchItemDTO> SaveSearchItems { get; set; } = new List<GDPRSavedSearchItemDTO>();
	}

	public class GDPRSaveAndCreatePublicDisclosureCaseArgs
	{
		public SaveGDPRSearchArgs SaveGDPRSearchArgs { get; set; }

		public CreateCaseArgs CreateCaseArgs { get; set; }

		public string PublicDisclosureTitle { get; set; }
	}

	public class GDPRGetPersonDataDisclosuresArgs
	{
		public int GDPRSearchId { get; set; }
	}
}
