/*
 * Maps a References XML document to a Key attribute and seventeen typed lists of reference
 * entries. Each list gathers all elements of one name placed directly under the root. Each
 * IdentityReference subtype adds itself to its own list through AddToDefinition. So a definition
 * is built with the key constructor, passed to each reference, and can then be written by
 * XmlSerializer. The parameterless constructor serves deserialization and leaves the lists unset.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    /// <summary>
    /// The root element must be References in this exact namespace, or XmlSerializer will not match
    /// the document.
    /// </summary>
    [XmlRoot("References", Namespace = "http://privavia.com/F2Service/IdentityReferences/schema/2018/03/06")]
    public class IdentityReferencesDefinition
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        /// <summary>
        /// XmlElement on a list writes each entry as a repeated sibling element with no wrapping
        /// element, so one MeReference element becomes one list item.
        /// </summary>
        [XmlElement("MeReference")]
        public List<IdentityReferenceDefinition> MeReferences { get; set; }

        [XmlElement("MyUnitReference")]
        public List<IdentityReferenceDefinition> MyUnitReferences { get; set; }

        [XmlElement("DossierSenderReference")]
        public List<IdentityReferenceDefinition> DossierSenderReferences { get; set; }

        [XmlElement("UserReference")]
        public List<IdentityReferencesUserDefinition> UserReferences { get; set; }

        [XmlElement("UnitReference")]
        public List<IdentityReferencesPartyNumberDefinition> UnitReferences { get; set; }

        [XmlElement("TeamReference")]
        public List<IdentityReferencesPartyNumberDefinition> TeamReferences { get; set; }

        [XmlElement("DistributionListReference")]
        public List<IdentityReferencesPartyNumberDefinition> DistributionListReferences { get; set; }

        /// <summary>
        /// From here on, the property names drop the element names' Reference suffix. For example,
        /// ExternalPartyReference elements fill ExternalParties.
        /// </summary>
        [XmlElement("ExternalPartyReference")]
        public List<IdentityReferencesPartyNumberDefinition> ExternalParties { get; set; }

        [XmlElement("SecurityGroupReference")]
        public List<IdentityReferencesPartyNumberDefinition> SecurityGroups { get; set; }

        /// <summary>
        /// Keyword, journal plan, action code and disposal code entries all use the same type,
        /// whose Abbreviation element is read into ExternalId.
        /// </summary>
        [XmlElement("KeywordAbbreviationReference")]
        public List<IdentityReferencesExternalIdDefinition> Keywords { get; set; }

        [XmlElement("JournalPlanAbbreviationReference")]
        public List<IdentityReferencesExternalIdDefinition> JournalPlans { get; set; }

        [XmlElement("ActionCodeAbbreviationReference")]
        public List<IdentityReferencesExternalIdDefinition> ActionCodes { get; set; }

        [XmlElement("DisposalCodeAbbreviationReference")]
        public List<IdentityReferencesExternalIdDefinition> DisposalCodes { get; set; }

        [XmlElement("ProgressCodeReference")]
        public List<IdentityReferencesNameDefinition> ProgressCodes { get; set; }

        [XmlElement("DateTimeReference")]
        public List<IdentityReferencesDateTimeDefinition> DateTimes { get; set; }

        [XmlElement("TaskGuideReference")]
        public List<IdentityReferencesTaskGuideDefinition> TaskGuides { get; set; }

        [XmlElement("TitleReference")]
        public List<IdentityReferencesStringDefinition> Titles { get; set; }

        /// <summary>
        /// Leaves every list null. The AddToDefinition methods call Add on TaskGuides, Titles,
        /// TeamReferences, UnitReferences and UserReferences, so those lists must be created before
        /// use.
        /// </summary>
        public IdentityReferencesDefinition()
        {

        }

        /// <summary>
        /// Creates all seventeen lists empty, so any subtype can append without a null check.
        /// </summary>
        public IdentityReferencesDefinition(string key)
        {
            Key = key;

            MeReferences = new List<IdentityReferenceDefinition>();
            MyUnitReferences = new List<IdentityReferenceDefinition>();
            DossierSenderReferences = new List<IdentityReferenceDefinition>();
            UserReferences = new List<IdentityReferencesUserDefinition>();
            UnitReferences = new List<IdentityReferencesPartyNumberDefinition>();
            TeamReferences = new List<IdentityReferencesPartyNumberDefinition>();
            DistributionListReferences = new List<IdentityReferencesPartyNumberDefinition>();
            ExternalParties = new List<IdentityReferencesPartyNumberDefinition>();
            SecurityGroups = new List<IdentityReferencesPartyNumberDefinition>();
            Keywords = new List<IdentityReferencesExternalIdDefinition>();
            JournalPlans = new List<IdentityReferencesExternalIdDefinition>();
            ActionCodes = new List<IdentityReferencesExternalIdDefinition>();
            DisposalCodes = new List<IdentityReferencesExternalIdDefinition>();
            ProgressCodes = new List<IdentityReferencesNameDefinition>();
            DateTimes = new List<IdentityReferencesDateTimeDefinition>();
            TaskGuides = new List<IdentityReferencesTaskGuideDefinition>();
            Titles = new List<IdentityReferencesStringDefinition>();
        }
    }
}
