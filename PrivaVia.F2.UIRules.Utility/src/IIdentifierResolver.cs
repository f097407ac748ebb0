/*
 * Resolution contract that opens a nested scope, declares typed lambda parameters and offers
 * PromoteList for a parent property.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
    public interface IIdentifierResolver : IIdentifierDeclarationLookup
    {
        IIdentifierResolver CreateNewScope();
        LambdaParameter DeclareLambdaParameter(string name, ExpressionType type);
        void PromoteList(Property parent);
    }
}
