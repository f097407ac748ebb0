/*
 * Groups case and party search templates under a localized title. The constructor starts both
 * lists empty so that callers can add to them without null checks.
 */
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplatesDTO
    {
        /// <summary>
        /// Localizing delegate used for the default title.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public List<CaseSearchTemplateDTO> CaseSearchTemplates { get; set; }
        public List<PartySearchTemplateDTO> PartySearchTemplates { get; set; }

        public string Title { get; set; }

        public SearchTemplatesDTO()
        {
            CaseSearchTemplates = new List<CaseSearchTemplateDTO>();
            PartySearchTemplates = new List<PartySearchTemplateDTO>();
            Title = _("Search templates");
        }
    }
}
