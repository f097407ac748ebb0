/*
 * Validation entry that refers to a validator by Name. Check adds an error when the name matches
 * no global validator and no validator of the record type in scope. CreateStateValidation passes
 * the name on unchanged with the given context.
 */
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ValidationDefinition: ValidationBaseDefinition
    {
        [XmlAttribute]
        public string Name { get; set; }

        public override void Check(CheckArgs args)
        {
            CheckName(args);
        }

        private void CheckName(CheckArgs args)
        {
            // A local match requires a record scope and a record whose Extends equals the scope
            // name. The "== true" makes a missing record count as no match.
            bool isValidLocalValidator = args.RecordScope != null && 
                args.RecordTypes.Records.FirstOrDefault(r => r.Extends == args.RecordScope.Name)?.NamedValidators.Any(v => v.Name == Name) == true;
            if (!isValidLocalValidator && !args.NamedValidators.Any(v => v.Name == Name))
            {
                // The message names the record type only when a record scope exists.
                string message = (args.RecordScope == null)
                    ? $"Name attribute with value '{Name}' in Validation does not refer to a global validator."
                    : $"Name attribute with value '{Name}' in Validation does not refer to a global validator or to a validator for the record type '{args.RecordScope.Name}'";
                args.Errors.Add(new CheckError(message));
            }
        }

        public override StateValidation CreateStateValidation(StateValidationContextEnum context)
        {
            return new StateValidation(context, Name);
        }
    }
}
