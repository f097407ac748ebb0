using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.ExternalValidators;
using F2ExtensionGenerator.Base.Specification.InternalValidators;

namespace F2ExtensionGenerator.Base.Specification.Types
{
    /// <summary>
    /// A record type of an extension, with its inline and external validators and the pages on
    /// which its list fields run them.
    /// </summary>
    public class RecordType : PrivaVia.F2.UIRules.Utility.Types.RecordType, IExtensionType
    {
        public List<InlineValidator> InlineValidators { get; set; } = new List<InlineValidator>();
        public ExternalValidatorList ExternalValidators { get; set; } = new ExternalValidatorList();
        public List<InlineValidationPage> InlineValidationPages { get; } = new List<InlineValidationPage>();
        public List<List<ExternalValidation>> ExternalValidations { get; } = new List<List<ExternalValidation>>();
        /// <summary>Properties computed for drop-down titles and outputs over records of this type.</summary>
        public List<Properties.Property> DropDownListProperties { get; } = new List<Properties.Property>();

        /// <summary>The name of the generated record class, as the generated expressions name it.</summary>
        public string ClassName => Name + "__Record";

        public RecordType(string name, IEnumerable<Property> properties = null, IEnumerable<Variable> variables = null)
            : base(name, properties, variables)
        {
        }

        /// <summary>
        /// The record class that list properties hold: its identity and its properties, with no
        /// page restriction on their rules.
        /// </summary>
        public string CreateTypeDefinitionCode(IExtensionIdentifierInfo identifierInfo, string extensionName)
            => "\r\n    [Serializable]\r\n    public class " + ClassName + " : IRecord\r\n    {\r\n      public string Record__Guid { get; set; }" +
               string.Concat(Properties.Cast<Properties.Property>().Select(p => p.CreateBasicProperty(null, Enumerable.Empty<string>()) + "\r\n" + p.CreateDisplayProperty(extensionName))) +
               "\r\n    }\r\n";
    }
}
