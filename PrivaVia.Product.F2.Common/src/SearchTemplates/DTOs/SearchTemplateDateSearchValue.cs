/*
 * Holds a nullable date search value; GetValue returns it boxed, or null when it is unset.
 */
using System;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateDateSearchValue : SearchTemplateSearchValue
    {
        public DateTime? Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}
