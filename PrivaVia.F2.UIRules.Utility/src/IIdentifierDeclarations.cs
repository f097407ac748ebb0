/*
 * Full identifier contract that joins lookup, declaration and resolution, and adds record field
 * types and value coercion for an identifier given by name or by definition.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
    public interface IIdentifierDeclarations : IIdentifierDeclarationLookup, IIdentifierDeclarator, IIdentifierResolver
    {
        public bool IsLocalProperty(string identifier);
        ExpressionType GetRecordFieldType(string identifier, string recordType);
        /// <summary>
        /// Redeclares CreateNewScope with this interface as its return type, hiding the three
        /// inherited versions, so an implementing class must supply each of them.
        /// </summary>
        IIdentifierDeclarations CreateNewScope();

        /// <summary>
        /// Both overloads default to silent false and nullable true.
        /// </summary>
        object? Coerce(string identifier, object? value, bool silent = false, bool nullable = true);
        object? Coerce(IdentifierDefinition prop, object? value, bool silent = false, bool nullable = true);
    }
}
