using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Comparison;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// A definition of a variable that is used in the task guide xml
    /// </summary>
    public abstract class VariableBaseDefinition
    {
        /// <summary>
        /// The name of the variable
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Extra information about the context from where this variable was loaded
        /// </summary>
        public string ErrorContext { get; set; }

        /// <summary>
        /// A comparer that is used to determine if two variables are identical
        /// </summary>
        public static IEqualityComparer<VariableBaseDefinition> NameComparer =>
            EqualityComparers.FromValueSelector<VariableBaseDefinition>(v => v.Name == null ? "" : v.Name.Trim());

        /// <summary>
        /// A comparer that is used to determine if two variables are identical
        /// </summary>
        public static IEqualityComparer<VariableBaseDefinition> BaseConditionComparer =>
            EqualityComparers.FromValueSelector<VariableBaseDefinition>(v => v.GetExpressionString());

        /// <summary>
        /// A comparer that is used to determine if two variables are identical
        /// </summary>
        public static IEqualityComparer<VariableBaseDefinition> TypeComparer =>
            EqualityComparers.FromValueSelector<VariableBaseDefinition>(v => v.GetVarType());

        /// <summary>
        /// A comparer that is used to determine if two variables are identical
        /// </summary>
        public static IEqualityComparer<VariableBaseDefinition> AnonymousVarComparer =>
            EqualityComparers.And(EqualityComparers.And(NameComparer, TypeComparer), BaseConditionComparer);

        /// <summary>
        /// Extract references to every field in expression depending on special type of Variable that can be Variant
        /// </summary>
        /// <param name="identifiers">References to fields</param>
        /// <param name="recordScope">Scope of variable: guide, record, process</param>
        /// <param name="env">Environment of processing hoisting</param>
        public void GetReferencedIdentifiers(HashSet<IdentifierReference> identifiers, string recordScope, ITaskGuideEnvironment env)
        {
            // References are resolved against the case references of the given record scope.
            env.Guide.VarUtil.GetIdentifiersFromExpression(GetExpressionString(), identifiers, env.GetCaseReferences(recordScope));
        }

        public abstract string GetExpressionString();

        /// <summary>
        /// Returns the type of this variable
        /// </summary>
        /// <returns>The type name</returns>
        public abstract string GetVarType();
    }
}
