using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    /// <summary>
    /// Base scope definition
    /// </summary>
    [XmlInclude(typeof(AllPartiesScopeDefinition))]
    [XmlInclude(typeof(InvolvedPartiesScopeDefinition))]
    public abstract class PartyScopeDefinitionBase
    {
    }

    /// <summary>
    /// Scope definition base
    /// </summary>
    public abstract class PartyScopeBaseDefinition : PartySearchBaseDefinition
    {
        /// <summary>
        /// The relative scpe of the search. I.e: Document, Case or both
        /// </summary>
        [XmlAttribute("Scope")]
        public RelatedSearchScope Scope { get; set; }


        /// <summary>
        /// Corresponding BaseDocumentType search from declared scope
        /// </summary>
        public BaseDocumentTypesSearch TypesSearch
        {
            // Same mapping as KeywordSearchDefinition.TypesSearch; the default scope maps to
            // Dossier.
            get
            {
                switch (Scope)
                {
                    case RelatedSearchScope.Case:
                        return BaseDocumentTypesSearch.Cases;
                    case RelatedSearchScope.CaseOrDossier:
                        return BaseDocumentTypesSearch.DossiersAndCases;
                    default:
                        return BaseDocumentTypesSearch.Dossiers;
                }
            }
        }

        public override bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties)
        {
            // The type search is set only when some filter was added, so an empty condition leaves
            // the type search field untouched.
            if (base.AddCondition(args, parties))
            {
                setTypesSearch(args, TypesSearch);
                return true;
            }

            return false;
        }
    }
}
