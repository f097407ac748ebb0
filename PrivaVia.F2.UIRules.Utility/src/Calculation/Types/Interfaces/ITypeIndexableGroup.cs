/*
 * Indexer overload set that picks a signature for given argument types, or null.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface ITypeIndexableGroup : IType
{
    ITypeIndexable? FindBestOverload(IReadOnlyList<ExpressionType> args);
}
