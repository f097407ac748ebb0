/*
 * Read-only view of declared identifiers and types. Each category of name (property, variable,
 * lambda parameter, and enumeration, set, record and list type) has an Is predicate and a Get
 * accessor. The collections and string-keyed maps expose all declared properties, variables and
 * types at once. TypeConverterDefinition supplies an ExpressionTypeConverter, the kind
 * StandardInvokableGroupType uses for argument checks.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
    public interface IIdentifierDeclarationLookup
    {
        bool IsProperty(string id);
        bool IsVariable(string id);
        bool IsIdentifier(string id);
        bool IsEnumerationType(string id);
        bool IsSetType(string id);
        bool IsRecordType(string id);
        bool IsListType(string id);
        bool IsDeclaredTypeName(string id);
        bool IsLambdaParameter(string id);

        IdentifierDefinition GetIdentifier(string id);
        Property GetProperty(string id);
        Variable GetVariable(string id);
        EnumerationType GetEnumerationType(string id);
        SetType GetSetType(string id);
        RecordType GetRecordType(string id);
        ListType GetListType(string id);
        ExpressionType GetType(string id);
        LambdaParameter GetLambdaParameter(string id);

        IReadOnlyCollection<ExpressionType> Types { get; }
        IReadOnlyCollection<Property> Properties { get; }
        IReadOnlyDictionary<string, Property> PropertyMap { get; }
        IReadOnlyCollection<Variable> Variables { get; }
        IReadOnlyDictionary<string, Variable> VariableMap { get; }
        ExpressionTypeConverter TypeConverterDefinition { get; }
    }
}
