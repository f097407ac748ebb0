/*
 * Base for template column descriptions. Each concrete column type turns itself into an empty
 * condition value of the matching kind.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    /// <summary>
    /// The six subclasses are registered so that XmlSerializer can read and write them wherever
    /// this abstract type is declared; a new column type must be added here too.
    /// </summary>
    [XmlInclude(typeof(SearchTemplateBoolColumnDTO))]
    [XmlInclude(typeof(SearchTemplateDateColumnDTO))]
    [XmlInclude(typeof(SearchTemplateEnumColumnDTO))]
    [XmlInclude(typeof(SearchTemplateIntColumnDTO))]
    [XmlInclude(typeof(SearchTemplateStringColumnDTO))]
    [XmlInclude(typeof(SearchTemplateDecimalColumnDTO))]
    public abstract class SearchTemplateColumnDTO
    {
        protected SearchTemplateColumnDTO()
        {
        }

        public string Title { get; set; }
        public string Id { get; set; }
        public string SearchWatermark { get; set; }
        /// <summary>
        /// Controls whether SearchTemplateDTO builds a condition for this column.
        /// </summary>
        public bool Searchable { get; set; }

        public abstract SearchTemplateConditionValue GenerateEmptySearchCondition();
    } 
}
