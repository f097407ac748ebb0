/*
 * Holds an enum search value as a string; GetValue returns it unchanged.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateEnumSearchValue : SearchTemplateSearchValue
    {
        public string Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}
