/*
 * Contract for a named reference type that reports member types using an environment, coerces
 * values for a member, and compares two values.
 */
namespace PrivaVia.F2.UIRules.Utility.Types
{
    public interface IReferenceTypeDefinition
    {
        string Name { get; }

        bool HasMemberInfo(string identifierName, IReferenceTypeEnvironment env);
        ExpressionType GetMemberInfo(string identifierName, IReferenceTypeEnvironment env);

        object Coerce(string identifierName, object value, bool silent);

        bool AreEqual(object left, object right);
    }
}
