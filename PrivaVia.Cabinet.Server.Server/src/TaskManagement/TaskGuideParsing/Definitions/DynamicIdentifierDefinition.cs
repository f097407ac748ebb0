/*
 * Holds the name of a dynamic identifier, read from the Name XML attribute. It carries data only,
 * with no checks or methods of its own.
 */
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class DynamicIdentifierDefinition
    {
        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }

    }

}
