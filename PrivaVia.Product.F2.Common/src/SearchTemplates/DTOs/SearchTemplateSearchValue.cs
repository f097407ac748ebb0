/*
 * Abstract base for a typed search value identified by Id; GetValue returns the subclass's value
 * boxed as an object.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    /// <summary>
    /// The six value types are registered for XML serialization through the base type; a new kind
    /// of value must be listed here.
    /// </summary>
    [XmlInclude(typeof(SearchTemplateBoolSearchValue))]
    [XmlInclude(typeof(SearchTemplateDateSearchValue))]
    [XmlInclude(typeof(SearchTemplateEnumSearchValue))]
    [XmlInclude(typeof(SearchTemplateIntSearchValue))]
    [XmlInclude(typeof(SearchTemplateStringSearchValue))]
    [XmlInclude(typeof(SearchTemplateDecimalSearchValue))]
    public abstract class SearchTemplateSearchValue
    {
        protected SearchTemplateSearchValue()
        {
        }
        public string Id { get; set; }

        public abstract object GetValue();

    }
}
