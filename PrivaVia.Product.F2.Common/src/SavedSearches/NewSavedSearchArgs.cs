/*
 * Holds what is needed to create a saved search: search arguments and grid layouts as XML
 * documents, grouping flags for the main grid and the case dossier grid, user list settings, owner
 * fields, title and result type.
 */
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using System.Xml;

namespace PrivaVia.Product.F2.Common.SavedSearches
{
    public class NewSavedSearchArgs
    {
        public XmlDocument SearchArgumentsXml { get; set; }
        public XmlDocument LayoutSettingsXml { get; set; }
        public XmlDocument CaseDossierLayoutSetttingsXml { get; set; }
        public bool AutoGrouping { get; set; }
        public bool ShowGrouping { get; set; }
        public bool CaseDossierAutoGrouping { get; set; }
        public bool CaseDossierShowGrouping { get; set; }

        public F2UserListSettingsDTO UserListSettings { get; set; }
        public int? DocId { get; set; }
        public string Title { get; set; }
        public SearchResultType ResultType { get; set; }
        /// <summary>
        /// Derived from ResultType: Cases gives "CaseGrid", Dossiers gives "DossierGrid" and
        /// Documents gives "DocumentsGrid".
        /// </summary>
        public string GridName
        {
            get
            {
                if (ResultType == SearchResultType.Cases)
                    return "CaseGrid";
                if (ResultType == SearchResultType.Dossiers)
                    return "DossierGrid";
                if (ResultType == SearchResultType.Documents)
                    return "DocumentsGrid";

                // Any other ResultType, including values not named here, falls through to
                // "Requisitions".
                return "Requisitions";
            }
        }

        public int? OrgId { get; set; }

        public bool IsPersonalSearch { get; set; }
    }
}
