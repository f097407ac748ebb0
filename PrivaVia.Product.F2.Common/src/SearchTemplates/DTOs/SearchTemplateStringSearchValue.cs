/*
 * Holds a string search value; GetValue returns it unchanged, null included.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateStringSearchValue : SearchTemplateSearchValue
    {
        public string Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}
