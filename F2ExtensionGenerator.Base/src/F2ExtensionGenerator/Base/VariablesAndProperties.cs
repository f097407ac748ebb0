/*
 * Pairs a property or variable with the list property whose record type contains it. The parent is
 * null for a top-level member. AllProperties and AllVariables yield these pairs.
 */
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Variables;

namespace F2ExtensionGenerator.Base
{
    public class PropertyResult
    {
        public ListProperty ParentProperty { get; set; }
        public Property Property { get; set; }
        public PropertyResult(ListProperty pp, Property p)
        { ParentProperty = pp; Property = p; }
    }

    public class VariableResult
    {
        public ListProperty ParentProperty { get; set; }
        public Variable Variable { get; set; }
        public VariableResult(ListProperty pp, Variable v)
        {ParentProperty = pp; Variable = v; }
    }
}
