using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;
using PrivaVia.Product.F2.Common.WebTabs;
using PrivaVia.Cabinet.Server.Server.WebTabs;
using log4net;
using GridSettings = PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    #region PartySearch

    /// <summary>
    /// A search that produces result objects filtered by the configured conditions, evaluated
    /// against the current parties.
    /// </summary>
    public class PartySearchDefinition : SearchDefinitionBase
    {
        public PartySearchDefinition()
        {
            SearchConditions = new List<SearchCondition>();
        }

        /// <summary>
        /// Type of results to return. If empty, it defaults to Dossier
        /// </summary>
        [XmlAttribute("Type")]
        public RelatedSearchType Type { get; set; }

        /// <summary>
        /// Corresponding result type
        /// </summary>
        public GridSettings.SearchResultType ResultType
        {
            get
            {
                // Requsition is spelled as in the enum. Any value not listed, including the
                // default, maps to DossierOpen.
                switch (Type)
                {
                    case RelatedSearchType.Case:
                        return GridSettings.SearchResultType.Cases;
                    case RelatedSearchType.Document:
                        return GridSettings.SearchResultType.Documents;
                    case RelatedSearchType.Requsition:
                        return GridSettings.SearchResultType.Requisitions;
                    default:
                        return GridSettings.SearchResultType.Dossiers;
                }
            }
        }

        /// <summary>
        /// Collection of search conditions
        /// </summary>
        [XmlArray("Conditions")]
        [XmlArrayItem("ResponsibleUnit", typeof(ResponsibleUnitSearchDefinition))]
        [XmlArrayItem("Responsible", typeof(ResponsibleSearchDefinition))]
        [XmlArrayItem("InvolvedParty", typeof(InvolvedPartySearchDefinition))]
        [XmlArrayItem("AllParty", typeof(AllPartySearchDefinition))]
        [XmlArrayItem("From", typeof(FromSearchDefinition))]
        [XmlArrayItem("To", typeof(ToSearchDefinition))]
        [XmlArrayItem("Keyword", typeof(KeywordSearchDefinition))]
        [XmlArrayItem("TextExtensionData", typeof(TextExtensionDataSearchDefinition))]
        [XmlArrayItem("BoolExtensionData", typeof(BoolExtensionDataSearchDefinition))]
        public List<SearchCondition> SearchConditions { get; set; }

        /// <summary>
        /// Every condition writes into one shared argument object, so two conditions targeting the
        /// same field combine or overwrite in configuration order.
        /// </summary>
        public F2DossierSearchArguments ToSearchArg(List<EsdhParty> parties)
        {
            var args = F2DossierSearchArguments.Empty();
            foreach (var conf in SearchConditions)
            {
                // The bool returned by AddCondition is ignored here; a condition that adds nothing
                // still leaves the search in place.
                conf.AddCondition(args, parties);
            }

            return args;
        }

        /// <summary>
        /// Get all registry parties inside of this search
        /// Used to add the registry parties to the DossierResultDTOs
        /// See RelatedDossierService
        /// </summary>
        /// <param name="docSearchIds">List of doc search ids</param>
        public void GetAllRegistryPartiesDocSearchIds(HashSet<int> docSearchIds)
        {
            foreach (var condition in SearchConditions)
            {
                // Conditions without registry parties implement this as a no-op.
                condition.GetAllRegistryPartiesDocSearchIds(docSearchIds);
            }
        }

        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties)
        {
            // SearchArgs is built per call from the given parties, so the DTO reflects the parties
            // at call time, not at parse time.
            var dto = new RelatedPartySearchDTO()
            {
                Title = this.Title,
                SearchType = this.ResultType,
                SearchArgs = this.ToSearchArg(parties)
            };

            return dto;
        }
    }
    #endregion

    #region PartyWebSearch

    /// <summary>
    /// A search that opens a URL built from party properties instead of running a stored search.
    /// </summary>
    public class PartyWebSearchDefinition : SearchDefinitionBase
    {
        public PartyUrlSearchDefinition Url { get; set; }

        public override RelatedSearchBaseDTO ToDTO(List<EsdhParty> parties = null)
        {
            // Url, PartyArgs and AllowedInternalPrefixes are dereferenced directly; a
            // PartyWebSearch without a Url element throws here. Parties are not used.
            var dto = new RelatedPartyWebSearchDTO()
            {
                Title = this.Title,
                UrlMask = this.Url.Mask,
                OpenExternally = this.Url.OpenExternally,
                PartyProperties = this.Url.PartyArgs.Select(p => new PartyWebSearchPropertyDTO() { PartyProperty = p.PartyProperty, SpaceDelimiter = p.SpaceDelimiter }).ToList(),
                AllowedInternalPrefixes = this.Url.AllowedInternalPrefixes.Select(a => new AllowedInternalPrefixDTO() { Prefix = a.Prefix }).ToList()
            };

            return dto;
        }
    }

    /// <summary>
    /// URL template plus the party properties substituted into it.
    /// </summary>
    public class PartyUrlSearchDefinition
    {
        /// <summary>
        /// Url mask
        /// </summary>
        [XmlAttribute("Mask")]
        public string Mask { get; set; }

        [XmlAttribute("OpenExternally")]
        public bool OpenExternally { get; set; }

        /// <summary>
        /// Url search argument to
        /// </summary>
        [XmlArray("PartyArgs")]
        [XmlArrayItem("PartyArg")]
        public List<PartyWebSearchArgDefinition> PartyArgs { get; set; }

        /// <summary>
        /// Initialized to an empty list so a missing AllowedInternalPrefixes element still yields
        /// an empty DTO list.
        /// </summary>
        [XmlArray("AllowedInternalPrefixes")]
        [XmlArrayItem("AllowedInternalPrefix")]
        public List<AllowedInternalPrefixDefinition> AllowedInternalPrefixes { get; set; } = new List<AllowedInternalPrefixDefinition>();



    }

    /// <summary>
    /// One party property to insert into the URL mask, with the text used in place of spaces.
    /// </summary>
    public class PartyWebSearchArgDefinition
    {
        [XmlAttribute("PartyProperty")]
        public string PartyProperty { get; set; }

        [XmlAttribute("SpaceDelimiter")]
        public string SpaceDelimiter { get; set; }
    }

    #endregion

    #region Search conditions

    /// <summary>
    /// Can only be one of the conditions. I.e Specify responsibleunits or respoinsible etc in the xml
    /// Since it is a list should be able to give an error if multiple have been specified.
    /// </summary>
    [XmlInclude(typeof(ResponsibleUnitSearchDefinition))]
    [XmlInclude(typeof(ResponsibleSearchDefinition))]
    [XmlInclude(typeof(InvolvedPartySearchDefinition))]
    [XmlInclude(typeof(AllPartySearchDefinition))]
    [XmlInclude(typeof(FromSearchDefinition))]
    [XmlInclude(typeof(ToSearchDefinition))]
    [XmlInclude(typeof(KeywordSearchDefinition))]
    [XmlInclude(typeof(TextExtensionDataSearchDefinition))]
    [XmlInclude(typeof(BoolExtensionDataSearchDefinition))]
    public abstract class SearchCondition
    {
        /// <summary>
        /// Adds this condition's filters to args. Returns whether any filter was added; parties is
        /// the lookup source for DocSearchId references.
        /// </summary>
        public abstract bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties);
        /// <summary>
        /// Adds the DocSearchIds this condition references to the shared set.
        /// </summary>
        public abstract void GetAllRegistryPartiesDocSearchIds(HashSet<int> docSearchIds);
    }

    #region NodeSearchCondition

    /// <summary>
    /// NodeSearchCondition base
    /// </summary>
    public abstract class NodeSearchDefinitionBase : SearchDefinitionBase
    {
        /// <summary>
        /// Parties specify which "tree node" to filter on
        /// </summary>
        [XmlArray("PartyScope")]
        [XmlArrayItem("AllParties", typeof(AllPartiesScopeDefinition))]
        [XmlArrayItem("InvolvedParties", typeof(InvolvedPartiesScopeDefinition))]
        public List<PartyScopeDefinitionBase> PartyScopes { get; set; }
    }
    #endregion

    #region PartyCondition

    /// <summary>
    /// Base class for party conditions. Allows for conditions regarding parties
    /// </summary>
    public abstract class PartySearchBaseDefinition : UnitSearchBaseDefinition
    {
        /// <summary>
        /// Me search definition
        /// </summary>
        [XmlElement("Me")]
        public MeSearchDefinition Me { get; set; }

        /// <summary>
        /// For later use when comparing search conditions
        /// </summary>
        public virtual bool isValidParty(EsdhParty party)
        {
            // Default accepts every party; subclasses narrow it, for example to internal parties
            // only.
            return true;
        }

        public override bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties)
        {
            // Each present element adds its own entry, so Selected, registry, MyUnit and Me
            // entries can coexist in one list.
            bool addFilter = false;

            if (SelectedParties != null)
            {
                searchConditionList(args).Add(new F2DossierSearchArguments.PersonOrUnit() { SelectedParties = true });
                addFilter = true;
            }

            if (RegistryParties != null && RegistryParties.Any())
            {
                foreach (var registry in RegistryParties)
                {
                    // isValidParty is passed as a delegate so overrides in subclasses decide which
                    // resolved parties are accepted.
                    registry.AddCondition(searchConditionList(args), parties, isValidParty);
                }

                // Set true even if no registry party resolved, so the caller treats the condition
                // as applied with possibly no entries.
                addFilter = true;
            }

            if (MyUnit != null)
            {
                searchConditionList(args).Add(new F2DossierSearchArguments.PersonOrUnit() { IsMyUnit = true });
                addFilter = true;
            }

            if (Me != null)
            {
                searchConditionList(args).Add(new F2DossierSearchArguments.PersonOrUnit() { IsMe = true });
                addFilter = true;
            }

            return addFilter;
        }

        /// <summary>
        /// Picks the argument list this condition fills, for example From, To or Involved.
        /// </summary>
        public abstract List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args);

        /// <summary>
        /// If a type search setting needs to be applied
        /// </summary>
        public abstract void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch);
    }

    /// <summary>
    /// Associates a party within the search with a specific DocSearchId
    /// </summary>
    public class PartySearchConditionDefinition
    {
        /// <summary>
        /// Shared across instances; unresolved party numbers are logged here rather than failing
        /// the search.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(PartySearchConditionDefinition));

        /// <summary>
        /// DocSearchId
        /// </summary>
        [XmlAttribute("PartyNo")]
        public int DocSearchId { get; set; }

        /// <summary>
        /// Adds according to a validity function
        /// </summary>
        public void AddCondition(List<F2DossierSearchArguments.PersonOrUnit> list,
            List<EsdhParty> parties,
            Func<EsdhParty, bool> validityFunc)
        {
            //Get the relevant party used in the search
            var setparty = parties.FirstOrDefault(p => p.DocSearchId == DocSearchId);

            //Add the condition if the party is found and is valid
            if (setparty != null && setparty.DocId.HasValue && validityFunc(setparty))
            {
                // Requires a DocId; a party matched by DocSearchId but without DocId is skipped
                // and logged.
                list.Add(new F2DossierSearchArguments.PersonOrUnit()
                {
                    DocId = setparty.DocId.Value,
                    Name = setparty.DisplayTitle
                });
            }
            else
            {
                // Only the first party with a matching DocSearchId is used; duplicates are
                // ignored.
                logger.Warn(string.Format("The party with DocSearchId {0} was not found or it is not valid in the given condition", DocSearchId));
            }
        }

        /// <summary>
        /// Adds a specific responsible unit argument
        /// </summary>
        public void AddCondition(List<F2DossierSearchArguments.ResponsibleUnitOrMyUnit> list, List<EsdhParty> parties)
        {
            var setparty = parties.FirstOrDefault(p => p.DocSearchId == DocSearchId);

            // Only internal organizations count as units. Like the person overload, a DocId is
            // required.
            if (setparty != null && setparty.DocId.HasValue && setparty.IsOrganization && !setparty.IsExternal)
            {
                list.Add(new F2DossierSearchArguments.ResponsibleUnitOrMyUnit()
                {
                    DocId = setparty.DocId.Value,
                    Name = setparty.DisplayTitle
                });
            }
            else
            {
                // The condition is dropped silently from the search apart from this log entry.
                logger.Warn(string.Format("The party with DocSearchId {0} was not found or is not a unit", DocSearchId));
            }
        }
    }
    #endregion
    #endregion

}
