/*
 * Pairs a variable with a flag that tells whether it is a global variable placed inside a record.
 * The fields are public and can be set directly or through the constructor.
 */
using F2ExtensionGenerator.Base.Specification.Variables;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class MergeVariable
    {
        public Variable Variable;

        public bool IsGlobalVariableInRecord;

        public MergeVariable()
        {
        }

        public MergeVariable(Variable variable, bool isGlobalVariableInRecord)
        {
            this.Variable = variable;
            this.IsGlobalVariableInRecord = isGlobalVariableInRecord;
        }
    }
}
