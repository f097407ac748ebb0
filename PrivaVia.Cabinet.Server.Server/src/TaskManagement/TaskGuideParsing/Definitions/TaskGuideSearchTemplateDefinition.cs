/*
 * Search template read from guide XML, with a name, an optional row limit, a type, a source and
 * parameter inputs. CopyFieldDefinitionValues overwrites Type, Source and LayoutOnly with values
 * from a fields-file template and leaves Name, MaxRows and Inputs as they are. Each input keeps
 * its raw expression text from the XML. Its Expr counterparts are XmlIgnore and are never read
 * from the XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class TaskGuideSearchTemplateDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("MaxRows")]
        public string _maxRows_S { get; set; }
        [XmlAttribute("LayoutOnly")]
        public bool LayoutOnly { get; set; }

        /// <summary>
        /// Parses the MaxRows attribute text: "250" gives 250, while null, "" or "abc" give null.
        /// </summary>
        [XmlIgnore]
        public int? MaxRows { get { if (!string.IsNullOrEmpty(_maxRows_S) && int.TryParse(_maxRows_S, out int result)) return result; return null; } }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("Source")]
        public string Source { get; set; }

       
        [XmlArray("Inputs"), XmlArrayItem("Input")]
        public List<InputDefinition> Inputs { get; set; }
        
        public void CopyFieldDefinitionValues(InfoFieldsSearchTemplateDefinition fieldDef)
        {
            Type = fieldDef.Type;
            Source = fieldDef.Source;
            LayoutOnly = fieldDef.LayoutOnly;
        }

        /// <summary>
        /// An input gives its expression as element text or as From and To child elements, and is
        /// bound to a parameter by name.
        /// </summary>
        public class InputDefinition
        {
            [XmlAttribute("Parameter")]
            public string Parameter { get; set; }

            [XmlText]
            public string InputExpression { get; set; }

            [XmlIgnore]
            public Expr Expression { get; set; }

            [XmlElement("From")]
            public string InputFromExpression { get; set; }

            [XmlIgnore]
            public Expr FromExpression { get; set; }

            [XmlElement("To")]
            public string InputToExpression { get; set; }

            [XmlIgnore]
            public Expr ToExpression { get; set; }
        }

    }
}
