using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.ExternalValidators;
using F2ExtensionGenerator.Base.Specification.InternalValidators;

namespace F2ExtensionGenerator.Base.Specification.Types
{
    /// <summary>
    /// A record type of an extension, with its inline and external validators and the pages on
    /// which its list fields run them.
    /// </summary>
    public class RecordType : PrivaVia.F2.UIRules.Utility.Types.RecordType
    {
        public List<InlineValidator> InlineValidators { get; set; } = new List<InlineValidator>();
        public ExternalValidatorList ExternalValidators { get; set; } = new ExternalValidatorList();
        public List<InlineValidationPage> InlineValidationPages { get; } = new List<InlineValidationPage>();
        public List<List<ExternalValidation>> ExternalValidations { get; } = new List<List<ExternalValidation>>();
        /// <summary>Properties computed for drop-down titles and outputs over records of this type.</summary>
        public List<Properties.Property> DropDownListProperties { get; } = new List<Properties.Property>();

        /// <summary>The name of the generated record class.</summary>
        public string ClassName => Name + "Record";

        public RecordType(string name, IEnumerable<Property> properties = null, IEnumerable<Variable> variables = null)
            : base(name, properties, variables)
        {
        }
    }
}
