using System;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common.Rendering
{
    /// <summary>
    /// Attribute which will specify property where auto complete should be used
    /// </summary>
    public class AutoCompleteAttribute : Attribute
    {
        /// <summary>
        /// URL the renderer uses to fetch auto-complete suggestions for the property.
        /// </summary>
        public string URL { get; set; }

        public AutoCompleteAttribute(string url)
        {
            URL = url;
        }
    }
}
