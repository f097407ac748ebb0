/*
 * Holds a nullable boolean search value; GetValue returns it boxed, or null when it is unset.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateBoolSearchValue : SearchTemplateSearchValue
    {
        public bool? Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}
