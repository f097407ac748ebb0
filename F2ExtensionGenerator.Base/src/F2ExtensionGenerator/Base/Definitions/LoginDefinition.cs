/*
 * Holds login settings read from XML: an IdentityProvider attribute, a LogoutOnSubmit flag and a
 * wrapped Validations list of named references.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions
{

    public class LoginDefinition
    {

        public LoginDefinition() {
            // XmlSerializer runs this constructor before applying attributes, so LogoutOnSubmit
            // stays true whenever the attribute is absent.
            LogoutOnSubmit = true;
        }

        [XmlAttribute("IdentityProvider")]
        public string IdentityProvider { get; set; }

        [XmlAttribute("LogoutOnSubmit")]
        public bool LogoutOnSubmit { get; set; }

        [XmlArray("Validations")]
        [XmlArrayItem("Validation", typeof(ValidationDefinition))]
        public List<ValidationDefinition> Validations { get; set; }

    }

}
