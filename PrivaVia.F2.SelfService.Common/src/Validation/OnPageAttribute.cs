/*
 * Marks a property with the page numbers it appears on, once per property.
 */
using System;

namespace PrivaVia.F2.SelfService.Common.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OnPageAttribute : Attribute
    {
        public int[] OnPages { get; set; }

        public OnPageAttribute(int[] pages)
        {
            OnPages = pages;
        }

    }
}
