/*
 * InlineValidation and Validation elements inside Validations are read as the two matching
 * subclasses, and Check passes the whole list, in XML order, to
 * ValidationDefinitionHelper.CheckValidationContext.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ValidationContextDefinition : IHaveValidationContext
    {
        [XmlArray("Validations"), XmlArrayItem("InlineValidation", typeof(InlineValidationDefinition)), XmlArrayItem("Validation", typeof(ValidationDefinition))]
        public List<ValidationBaseDefinition> Validations { get; set; }

        public virtual void Check(CheckArgs args)
        {
            ValidationDefinitionHelper.CheckValidationContext(args, Validations);
        }
    }
}
