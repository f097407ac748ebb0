/*
 * Loads the related-search configuration from an XML file into a RelatedSearchDefinition tree. The
 * XmlSerializer attributes map each element name under Searches to a concrete SearchDefinitionBase
 * subtype, and each definition can later turn itself into a DTO through ToDTO. RelatedSearchParser
 * plugs into SingleFileWatchParser: the constructor sets the source path and watcher filter, and
 * Parse deserializes the file with reader settings built from RelatedSearch.xsd. A missing file or
 * any parse failure yields null after logging, so a bad configuration does not throw out of Parse.
 */
using PrivaVia.FileHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;
using System.Xml.Serialization;
using System.Configuration;
using log4net;
using System.Xml;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    #region F2 classes

    /// <summary>
    /// Root element is Related in the schema namespace; every element name listed on
    /// SearchCollection must match one mapped subtype or deserialization fails.
    /// </summary>
    [XmlRoot("Related", Namespace = RelatedSearchParserConstants.SearchSchemaNamespace)]
    public class RelatedSearchDefinition
    {
        /// <summary>
        /// Collection of all searches defined in related search configuration
        /// </summary>
        [XmlArray("Searches")]
        [XmlArrayItem("PartySearch", typeof(PartySearchDefinition))]
        [XmlArrayItem("PartyWebSearch", typeof(PartyWebSearchDefinition))]
        [XmlArrayItem("DossierSearch", typeof(DossierSearchDefinition))]
        [XmlArrayItem("DossierWebSearch", typeof(DossierWebSearchDefinition))]
        [XmlArrayItem("CaseSearch", typeof(CaseSearchDefinition))]
        [XmlArrayItem("CaseWebSearch", typeof(CaseWebSearchDefinition))]
        [XmlArrayItem("CaseCopySearch", typeof(CaseCopySearchDefinition))]
        [XmlArrayItem("F2pPartyOpenFirstMatch", typeof(F2pPartyOpenFirstMatchDefinition))]
        [XmlArrayItem("F2pPartyCaseSearch", typeof(F2pPartyCaseSearchDefinition))]
        [XmlArrayItem("F2pPartySearch", typeof(F2pPartySearchDefinition))]
        public List<SearchDefinitionBase> SearchCollection { get; set; }

        /// <summary>
        /// Get all registry parties with registered DocSearchIds
        /// </summary>
        public HashSet<int> GetAllRegistryPartiesDocSearchIds()
        {
            var docids = new HashSet<int>();
            // Only PartySearchDefinition entries contribute ids, and a null SearchCollection makes
            // this call throw.
            foreach (var search in SearchCollection.OfType<PartySearchDefinition>())
            {
                // One shared set is filled by every party search, so a DocSearchId used in several
                // searches appears once.
                search.GetAllRegistryPartiesDocSearchIds(docids);
            }

            return docids;
        }

    }

    /// <summary>
    /// XmlInclude tells the serializer about each derived type it may meet where the base type is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(PartySearchDefinition))]
    [XmlInclude(typeof(PartyWebSearchDefinition))]
    [XmlInclude(typeof(DossierSearchDefinition))]
    [XmlInclude(typeof(DossierWebSearchDefinition))]
    [XmlInclude(typeof(CaseSearchDefinition))]
    [XmlInclude(typeof(CaseWebSearchDefinition))]
    [XmlInclude(typeof(CaseCopySearchDefinition))]
    [XmlInclude(typeof(F2pPartyOpenFirstMatchDefinition))]
    [XmlInclude(typeof(F2pPartyCaseSearchDefinition))]
    [XmlInclude(typeof(F2pPartySearchDefinition))]
    public abstract class SearchDefinitionBase
    {
        /// <summary>
        /// Title of the tab
        /// </summary>
        [XmlAttribute("Title")]
        public string Title { get; set; }

        /// <summary>
        /// parties defaults to null, so implementations that resolve registry parties need a list
        /// passed in.
        /// </summary>
        public abstract RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null);
    }

    public class RelatedSearchParserConstants
    {
        //Namespaces
        public const string SearchSchemaNamespace = "http://privavia.com/relatedsearch/search/schema/2016/07/19";
    }

    #endregion

    public class RelatedSearchParser : SingleFileWatchParser<RelatedSearchDefinition>
    {
        #region Instance fields

        /// <summary>
        /// Each parser instance keeps its own serializer for repeated reloads.
        /// </summary>
        private ProtectedXmlSerializer<RelatedSearchDefinition> RelatedSearchXmlSerializer = new ProtectedXmlSerializer<RelatedSearchDefinition>();

        #endregion

        #region Constructors

        public RelatedSearchParser()
        {
            // The two app-setting values are null when their keys are absent; they are passed with
            // two literal relative paths, and the base class decides how they combine into
            // SourcePath.
            SetAppSettingsKeysSingleFile(ConfigurationManager.AppSettings["RelatedSearch.ConfigurationPath"], ConfigurationManager.AppSettings["RelatedSearch.SchemaDir"], "RelatedSearches/RelatedSearch.config", "RelatedSearches/");
            // Limits the base class's watcher to the file named RelatedSearch.config, so other
            // files in the folder do not trigger a reload.
            Watcher.Filter = "RelatedSearch.config";
        }

        #endregion

        #region SingleFileWatchParser

        protected override RelatedSearchDefinition Parse()
        {
            try
            {
                // A missing file is logged as a warning rather than an error and returns null.
                if (System.IO.File.Exists(SourcePath))
                {
                    var settings = CreateXmlReaderSettings("RelatedSearch.xsd");
                    var relatedSearchXMLRoot = RelatedSearchXmlSerializer.Deserialize(SourcePath, settings);

                    return relatedSearchXMLRoot;
                }

                Logger.WarnFormat("No related search config file at '{0}'.", SourcePath);
                return null;
            }
            catch (Exception e)
            {
                //We do not want a failure to parse a searchConfig.xml to prevent the application from starting.
                Logger.Error("Failed parsing related search config", e);
                // Callers must treat null as no configuration.
                return null;
            }
        }

        #endregion

    }
}
