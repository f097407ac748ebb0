using PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.QualityStamp;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// This class can hold a case and any related data.
	/// If some of the nested data is null the caller will have to load them separately.
	/// </summary>
	public class F2CaseAndRelatedData
	{
		/// <summary>
		/// The case that was loaded.
		/// </summary>
		public F2Case Case { get; set; }
		/// <summary>
		/// All related keywords
		/// </summary>
		public KeyWord[] Keywords { get; set; }
		/// <summary>
		/// The related journal plan code.
		/// </summary>
		public EnumType.EnumTypeItemInfo JournalPlanCode { get; set; }
		/// <summary>
		/// All related action codes.
		/// </summary>
		public List<EnumType.EnumTypeItemInfo> ActionCodes { get; set; }
		/// <summary>
		/// All related dossiers.
		/// </summary>
		public List<F2DossierListEntry> Dossiers { get; set; }
		/// <summary>
		/// The case's folder structure.
		/// </summary>
		public CaseFoldersDTO FolderStructure { get; set; }
		/// <summary>
		/// Available progress codes
		/// </summary>
		public List<ProgressCodes.ProgressCode> ProgressCodes { get; set; }
		/// <summary>
		/// Related meeting dto
		/// </summary>
		public RelatedMeetingDTO RelatedMeeting { get; set; }
		/// <summary>
		/// Extension data
		/// </summary>
		public ExtensionData ExtensionData { get; set; }
		/// <summary>
		/// List of all active extension data
		/// </summary>
		public List<string> ActiveExtensions { get; set; }
		/// <summary>
		/// List of supplementary parties
		/// </summary>
		public List<EsdhParty> SupplParties { get; set; }
		/// <summary>
		/// List of case parties
		/// </summary>
		public List<EsdhParty> CaseParties { get; set; }

		/// <summary>
		/// List of case parties in their preview domain-agnostic grid item format
		/// </summary>
		public List<RelatedPartiesGridItemDTO> CasePartiesPreviewGridItems { get; set; }
		/// <summary>
		/// The responsible party
		/// </summary>
		public EsdhParty ResponsibleParty { get; set; }
		/// <summary>
		/// List of security groups
		/// </summary>
		public List<NodeAccess> SecurityGroups { get; set; }
		/// <summary>
		/// List of security groups as parties
		/// </summary>
		public List<EsdhParty> SecurityGroupsAsParties { get; set; }
		/// <summary>
		/// Endorsements DTO
		/// </summary>
		public Endorsements.EndorsementsDTO Endorsements { get; set; }
		/// <summary>
		///  Quality Stamp DTO containing quality stamp
		/// </summary>
		public QualityStampDTO QualityStamp { get; set; }
		/// <summary>
		/// List of related public notes
		/// </summary>
		public List<F2Chat> CaseNotes { get; set; }
		/// <summary>
		/// any lock descriptions related to the case (to be shown in the UI)
		/// </summary>
		public string NodeLockDescription { get; set; }
		/// <summary>
		/// Information about total amount of related cases
		/// </summary>
		public int? RelatedCasesCount { get; set; }
	}


	/// <summary>
	/// A special dossier list entry that knows whether it matches any search (used for searchModeMultiCase)
	/// </summary>
	[Serializable()]
	public class F2CaseSearchDossierListEntry : F2DossierListEntry
	{
		public F2CaseSearchDossierListEntry()
		{
		}
		/// <summary>
		/// Set per search result to tell a matching dossier apart from others listed for the same
		/// case.
		/// </summary>
		public bool MatchesSearch { get; set; }
	}
}
