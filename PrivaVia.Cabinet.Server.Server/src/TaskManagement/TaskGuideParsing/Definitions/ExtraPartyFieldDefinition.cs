/*
 * Pairs a party field name with a value, both read from XML attributes.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.F2.UIRules.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ExtraPartyFieldDefinition
    {
        /// <summary>
        /// The XML attribute is called Name but is exposed as PartyField, so XML and code use
        /// different names for the same value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Name")] public string PartyField { get; set; }
        [System.Xml.Serialization.XmlAttribute("Value")] public string Value { get; set; }
    }



}
