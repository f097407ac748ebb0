using System;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common.Rendering
{
    /// <summary>
    /// Attribute which can be added to a property to specify the tooltip used when rendering the value
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ToolTipAttribute : Attribute
    {
        /// <summary>
        /// Text shown as the tooltip when the property's value is rendered.
        /// </summary>
        public string ToolTip { get; set; }

        public ToolTipAttribute(string toolTip)
        {
            ToolTip = toolTip;
        }
    }
}
