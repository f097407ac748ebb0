/*
 * Describes an external validator as XML-serialized data: a format, a target URL, a reaction, an
 * optional authorization section and a wrapped list of Input items, on top of the inherited Name.
 * Authorization holds either plain element text or a nested JwtAuthorization element whose Secret
 * and Receiver come from attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.F2.SelfService.Common;

namespace F2ExtensionGenerator.Base.Definitions
{

    public class ExternalValidatorDefinition : ValidatorDefinition
    {

        [XmlElement("Format")]
        public FormatType Format { get; set; }

        [XmlElement("Url")]
        public string Url { get; set; }

        [XmlElement("Authorization")]
        public ValidationAuthorizationDefinition Authorization { get; set; }

        [XmlElement("Reaction")]
        public ReactionType Reaction { get; set; }

        [XmlArray("Inputs")]
        [XmlArrayItem("Input", typeof(InputDefinition))]
        public List<InputDefinition> Inputs { get; set; }

    }

    public class ValidationAuthorizationDefinition
    {
        
        [XmlText]
        public string SimpleSecret { get; set; }

        [XmlElement("JwtAuthorization")]
        public ValidationJWTAuthorizationDefinition JwtAuthorization { get; set; }

    }

    public class ValidationJWTAuthorizationDefinition
    {

        [XmlAttribute("Secret")]
        public string Secret { get; set; }

        [XmlAttribute("Receiver")]
        public string Receiver { get; set; }
    
    }

}
