/*
 * Holds a nullable decimal search value; GetValue returns it boxed, or null.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateDecimalSearchValue : SearchTemplateSearchValue
    {
        public decimal? Value { get; set; }

        public override object GetValue() => Value;
        
    }
}
