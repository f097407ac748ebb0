/*
 * Keyword and text extension-data search conditions. The keyword condition finds a keyword by
 * ExternalId and restricts the search to that single keyword id with a scope-derived type search;
 * the text condition copies Value into one of twenty named text fields chosen by Key. Neither
 * carries registry parties, so both leave the DocSearchId set unchanged, and both report that they
 * added a condition.
 */
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class KeywordSearchDefinition : SearchCondition
    {
        [XmlAttribute("Scope")]
        public RelatedSearchScope Scope { get; set; }

        /// <summary>
        /// Corresponding BaseDocumentType search from declared scope
        /// </summary>
        public BaseDocumentTypesSearch TypesSearch
        {
            get
            {
                // Scope values without a case fall back to Dossiers; for example Scope =
                // CaseOrDossier gives DossiersAndCases.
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

        [XmlAttribute("ExternalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Keyword conditions reference no registry parties.
        /// </summary>
        public override void GetAllRegistryPartiesDocSearchIds(HashSet<int> docids)
        {
        }

        public override bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties)
        {
            // Takes the first keyword whose ExternalId equals the configured one; later matches
            // are ignored.
            var item = PrivaVia.Product.F2.Common.DynamicEnums.Impl.KeyWords().Values.FirstOrDefault(k => k.ExternalId == this.ExternalId);
            // Id is an int here, so the check is false only when no keyword matched, and then the
            // arguments stay unchanged.
            if (item?.Id != null)
            {
                // Assigns a new one-element list, replacing any keyword ids set by an earlier
                // keyword condition in the same search.
                args.KeywordIds = new List<int> { item.Id };
                args.KeyWordTypeSearch = TypesSearch;
            }
            // Returns true even when no keyword matched.
            return true;
        }
    }

    /// <summary>
    /// Lets the serializer recognise both extension-data subtypes where this base type is declared.
    /// </summary>
    [XmlInclude(typeof(TextExtensionDataSearchDefinition))]
    [XmlInclude(typeof(BoolExtensionDataSearchDefinition))]
    public abstract class ExtensionDataSearchDefinitionBase : SearchCondition
    {
        /// <summary>
        /// Extension-data conditions reference no registry parties.
        /// </summary>
        public override void GetAllRegistryPartiesDocSearchIds(HashSet<int> docSearchIds)
        {
        }
    }

    public class TextExtensionDataSearchDefinition : ExtensionDataSearchDefinitionBase
    {
        [XmlAttribute("Key")]
        public TextExtensionDataKeys Key { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Each key sets exactly one field; a key with no case leaves the arguments unchanged, and
        /// a later condition with the same key overwrites an earlier value.
        /// </summary>
        public override bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties)
        {
            // WARNING: Since this is capitalized in the search args and not in the entities, there is no way of checking
            // (at compile time) whether the ex-data values in the configuration still are valid when we just cast according
            // to the current configuration.

            switch (Key)
            {
                case TextExtensionDataKeys.Text01:
                    args.Text01 = Value;
                    break;
                case TextExtensionDataKeys.Text02:
                    args.Text02 = Value;
                    break;
                case TextExtensionDataKeys.Text03:
                    args.Text03 = Value;
                    break;
                case TextExtensionDataKeys.Text04:
                    args.Text04 = Value;
                    break;
                case TextExtensionDataKeys.Text05:
                    args.Text05 = Value;
                    break;
                case TextExtensionDataKeys.Text06:
                    args.Text06 = Value;
                    break;
                case TextExtensionDataKeys.Text07:
                    args.Text07 = Value;
                    break;
                case TextExtensionDataKeys.Text08:
                    args.Text08 = Value;
                    break;
                case TextExtensionDataKeys.Text09:
                    args.Text09 = Value;
                    break;
                case TextExtensionDataKeys.Text10:
                    args.Text10 = Value;
                    break;
                case TextExtensionDataKeys.CaseText01:
                    args.CaseText01 = Value;
                    break;
                case TextExtensionDataKeys.CaseText02:
                    args.CaseText02 = Value;
                    break;
                case TextExtensionDataKeys.CaseText03:
                    args.CaseText03 = Value;
                    break;
                case TextExtensionDataKeys.CaseText04:
                    args.CaseText04 = Value;
                    break;
                case TextExtensionDataKeys.CaseText05:
                    args.CaseText05 = Value;
                    break;
                case TextExtensionDataKeys.CaseText06:
                    args.CaseText06 = Value;
                    break;
                case TextExtensionDataKeys.CaseText07:
                    args.CaseText07 = Value;
                    break;
                case TextExtensionDataKeys.CaseText08:
                    args.CaseText08 = Value;
                    break;
                case TextExtensionDataKeys.CaseText09:
                    args.CaseText09 = Value;
                    break;
                case TextExtensionDataKeys.CaseText10:
                    args.CaseText10 = Value;
                    break;
            }

            // Returns true for every key, including ones no case handles.
            return true;
        }
    }
}
