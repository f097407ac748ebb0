/*
 * Overload set of callables whose FindBestOverload picks a signature for argument types, or null.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface ITypeInvokableGroup : IType
{
    ITypeInvokable? FindBestOverload(IReadOnlyList<ExpressionType> args);
}
