/*
 * Holds a nullable integer search value; GetValue returns it boxed, or null when it is unset.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateIntSearchValue : SearchTemplateSearchValue
    {
        public int? Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}
