/*
 * Holds a validation pattern and its message, read from the Pattern and Message XML attributes,
 * with a copy constructor that copies both.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    public class RegexValidatorDefinition
    {
        [XmlAttribute("Pattern")]
        public string Pattern { get; set; }

        [XmlAttribute("Message")]
        public string ErrorMessage { get; set; }

        public RegexValidatorDefinition()
        {
        }

        public RegexValidatorDefinition(RegexValidatorDefinition src)
        {
            Pattern = src.Pattern;
            ErrorMessage = src.ErrorMessage;
        }
    }
}
