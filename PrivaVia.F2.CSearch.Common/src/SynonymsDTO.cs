/*
 * Describes the synonyms applied to a search as keyword and synonym-list pairs, plus a comment
 * that LocalizedComment runs through the default file localizer on every read.
 */
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.F2.CSearch.Common
{
    public class SynonymDescriptionDTO
    {
        /// <summary>
        /// The delegate is bound once, when the type is initialized, and all instances share it.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public List<SynonymsDTO> SynonymsIncludedInSearch { get; set; }
        
        public string Comment { get; set; }    
        
        public string LocalizedComment { get => _(Comment); }

    }

    public class SynonymsDTO
    {
        public string Keyword { get; set; }
        public List<string> Synonyms { get; set; }

        public SynonymsDTO() { }
        public SynonymsDTO(string keyword, List<string> synonyms) { Keyword = keyword; Synonyms = synonyms; }
    }
}
