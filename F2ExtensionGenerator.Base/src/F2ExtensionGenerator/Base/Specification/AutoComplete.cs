/*
 * Holds the settings of one auto-complete attached to a field. When layout information is
 * gathered, the object adds itself to the shared AutoCompletes list, where the generator can find
 * it later.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.SelfService.Common;
using F2ExtensionGenerator.Base.Specification.Layouts;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// Suggestions for a field's value from an external web service.
    /// </summary>
    public class AutoComplete : Layouts.Base
    {
        /// <summary>
        /// A fresh GUID string is set on creation. DataField writes it as AutoCompleteId to link
        /// the field to this entry.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();
        public string PropertyName { get; set; }
        public string Url { get; set; }
        public HttpMethodType Method { get; set; }
        public FormatType Format { get; set; }
        public int MinLength { get; set; }
        public int Delay { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
        public List<Output> Outputs { get; set; }
        public string Receiver { get; set; }
        public string Secret { get; set; }

        public void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            // Nothing is checked for duplicates, so a second call for the same object adds it a
            // second time.
            info.AutoCompletes.Add(this);
        }
    }
}
