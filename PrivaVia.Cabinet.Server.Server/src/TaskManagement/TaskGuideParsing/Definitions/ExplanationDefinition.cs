/*
 * Describes an explanation given as inner XML text, with optional FileName and DocumentId
 * attributes.
 */
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ExplanationDefinition
    {
        [System.Xml.Serialization.XmlAttribute("FileName")]
        public string FileName { get; set; }

        [System.Xml.Serialization.XmlAttribute("DocumentId")]
        public string DocumentId { get; set; }

        [System.Xml.Serialization.XmlText]
        public string Text { get; set; }

        /// <summary>
        /// Only Text is localization-checked, and FileName and DocumentId are not examined.
        /// whereIsThis is passed through as the location suffix in any message.
        /// </summary>
        public void Check(CheckArgs args, string whereIsThis)
        {
            args.CheckLocalization(Text, whereIsThis);
        }
    }


}
