using System;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common.Rendering
{
    /// <summary>
    /// Attribute which can be added to an enum to select how the items should be sorted in dropdowns (ascending, descending or by enumeration order)
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public class EnumerationSortAttribute : Attribute
    {
        /// <summary>
        /// Sort mode as given in the text: ascending, descending or enumeration order.
        /// </summary>
        public string Sort { get; set; }

        public EnumerationSortAttribute(string sort)
        {
            Sort = sort;
        }
    }
}
