using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia;
using PrivaVia.Product.F2.Common.DigitalMail;
using PrivaVia.Product.F2.Common.Endorsements;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.NodeChanged;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.Dossiers;

namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// Serves as a data transfer class for dossier data in the dossier sidebar.
	/// </summary>
	[Serializable]
	public class AdditionalF2DossierInfo
	{
		/// <summary>
		/// Empty constructor for deserialization.
		/// </summary>
		public AdditionalF2DossierInfo() {}

		public EsdhParty Creator { get; set; }
		public EsdhParty Responsible { get; set; }
		public int? ResponsibleUnitDocId { get; set; }
		/// <summary>
		/// The list properties have no default value and stay null unless a caller or deserializer
		/// sets them.
		/// </summary>
		public List<EsdhParty> Receivers { get; set; }
		public List<EsdhParty> SpecificReceivers { get; set; }
		public EsdhParty Sender { get; set; }
		public EsdhParty SpecificSender { get; set; }
		public List<EsdhParty> ReplyTo { get; set; }
		public EndorsementsDTO Endorsements { get; set; }
		public List<F2Chat> Chats { get; set; }
		public List<RequisitionDTO> Requisitions { get; set; }
		public List<EsdhParty> ReceiverRegistrations { get; set; }
		public List<EsdhParty> SupplementaryUnits { get; set; }
		public List<EsdhParty> SupplementaryCaseWorkers { get; set; }

		/// <summary>
		/// All supplementary parties (case workers and units) on the dossier should be displayed in one list, but that does not mean that we stopped calling case workers for case workers and organizational units for units, internally. Hence, we have included an AllSupplementaryParties property for this display purpose. Use this property instead of calling SupplementaryUnits.Union(SupplementaryCaseWorkers) everywhere to make the intent clear.
		/// </summary>
		public List<EsdhParty> AllSupplementaryParties => (SupplementaryCaseWorkers ?? new List<EsdhParty>()).Union(SupplementaryUnits ?? new List<EsdhParty>()).ToList();

		public List<EsdhParty> InvolvedParties { get; set; }
		public List<EsdhParty> CcForDossier { get; set; }
		public List<EsdhParty> BccForDossier { get; set; }
		public List<KeyWord> KeyWords { get; set; }
		public List<F2Dossier.VersionEntry> DossierVersions { get; set; }
		public List<NodeAccess> CaseSecurityGroups { get; set; }
		public List<NodeAccess> SecurityGroups { get; set; }
		public ExtensionData ExtensionData { get; set; }
		public List<string> ActiveExtensions { get; set; }
		public CaseBase.CaseStatus? CaseStatus { get; set; }
		public NodeChangedInfoDTO DossierRelevantCaseFieldsLastUpdated { get; set; }
		public string NavigationUrl { get; set; }
		public DispatchEvent OutputManagerDispatchEvent { get; set; }
		public DateTime? OutputManagerDispatchEventLatestAcquired { get; set; }
		public PostalType? OutputManagerPostalType { get; set; }
		public ChannelSelectionType? OutputManagerSelectedChannel { get; set; }
		public GetChannelChoiceDTO OutputManagerChannelAvailability { get; set; }
		public DigitalMailDispatchInfoDTO DigitalMailDispatchInfoDTO { get; set; }
		public string DigitalMailErrorMessage { get; set; }
		public DigitalMailIsRegisteredDTO DigitalMailIsRegisteredDTO { get; set; }
		public bool IsBOMRelated { get; set; }
		public RequisitionDTO RelatedRequisition { get; set; }
		public string NodeLockDescription { get; set; }
		public DossierCopyOverviewDTO DossierCopyOverviewDTO { get; set; }
		public List<EsdhParty> CaseSecurityGroupsPartyList { get; set; }
		public List<EsdhParty> DossierSecurityGroupsPartyList { get; set; }

		/// <summary>
		/// Marked XmlIgnore because it is computed from the two lists below and would otherwise be
		/// written out redundantly; it throws if either list is null.
		/// </summary>
		[XmlIgnore]
		public List<EsdhParty> CombinedAccessRestriction => CaseSecurityGroupsPartyList.Concat(DossierSecurityGroupsPartyList).ToList();

		public bool AccessToCase { get; set; }

		/// <summary>
		/// NgDP is for displaying ESI clients our own representation of an external dossier
		/// </summary>
		public NgDPDossierDataDTO NgDPDossierData { get; set; }
		public NgDPDispatchInfoDTO NgDPDispatchInfoDTO { get; set; }
	}
}
