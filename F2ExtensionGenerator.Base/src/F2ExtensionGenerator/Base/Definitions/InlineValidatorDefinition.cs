/*
 * Adds an expression and an error message, both read from XML attributes, to the named validator
 * base.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions
{

    public class InlineValidatorDefinition : ValidatorDefinition
    {

        [XmlAttribute("Expr")]
        public string Expr { get; set; }

        [XmlAttribute("ErrorMessage")]
        public string ErrorMessage { get; set; }

    }

}
