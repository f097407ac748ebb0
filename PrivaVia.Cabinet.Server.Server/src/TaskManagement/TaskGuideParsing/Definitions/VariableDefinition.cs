/*
 * Variable read from guide XML or copied from a variable in a fields file. Its value can be given
 * as an attribute or as a child element, and the Value property resolves which one applies. The
 * expression string is the Value, and the variable type is the Type attribute.
 */
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// A definition of a variable that is used in the task guide xml
    /// </summary>
    public class VariableDefinition: VariableBaseDefinition
    {
        public VariableDefinition()
        {

        }

        /// <summary>
        /// ErrorContext is set to the source's file name, so messages can point to the fields file
        /// the variable came from.
        /// </summary>
        public VariableDefinition(FieldsVariableDefinition src)
        {
            Name = src.Name;
            ErrorContext = src.FileName;
            Type = src.Type;
            Title = src.Title;
            Value = src.Value;
            Saved = src.Saved;
        }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("Saved")]
        public bool Saved { get; set; }

        [XmlElement("Value")]
        public string ValueElement;
        [XmlAttribute("Value")]
        public string ValueAttr;
        private string value;

        [XmlIgnore]
        public string Value { get
        {
            if (value == null)
                value = ValueAttr ?? ValueElement;

            return value ?? "";
        }
            set
            {
                this.value = value;
            } }

        public override string GetExpressionString()
        {
            return Value;
        }

        public override string GetVarType()
        {
            return Type;
        }
    }


}
