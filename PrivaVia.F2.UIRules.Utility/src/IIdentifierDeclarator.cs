/*
 * Declaration side of identifier handling. It turns type names into ExpressionType values and
 * declares enumeration, set, record and list types, properties and variables, with each Declare
 * method returning the declared object. TryParseTypeName reports failure through its bool result,
 * while ParseTypeName takes a context string alongside the name.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
    public interface IIdentifierDeclarator : IIdentifierResolver, IIdentifierDeclarationLookup
    {
        bool TryParseTypeName(string typeName, out ExpressionType type);
        ExpressionType ParseTypeName(string typeName, string context);
        EnumerationType DeclareEnumerationType(EnumerationType enumeration);
        SetType DeclareSetType(SetType @set);
        RecordType DeclareRecordType(RecordType @record);
        ListType DeclareListType(ListType list);
        Property DeclareProperty(string name, string typeName, bool skipUnSupportedTypes = false);
        Property DeclareProperty(Property p);
        Variable DeclareVariable(string name, string typeName, bool isAnonymous, bool skipUnSupportedTypes = false);
        Variable DeclareVariable(Variable v);
        IIdentifierDeclarator CreateNewScope();
    }
}
