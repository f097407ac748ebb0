/*
 * Marks a property as holding several files and stores a maximum count, info text and a flag to
 * hide that info. With no AttributeUsage, it takes the defaults: any target, single use,
 * inherited.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common.Rendering
{
    /// <summary>
    /// Attribute which will specify property as containing multiple files
    /// </summary>
    public class MultipleFilesAttribute : Attribute
    {
        public int Max { get; set; }
        public string InfoText { get; set; }
        public bool HideInfo { get; set; }

        public MultipleFilesAttribute(int max, string infoText, bool hideInfo)
        {
            this.Max = max;
            this.InfoText = infoText;
            this.HideInfo = hideInfo;
        }
    }
}
