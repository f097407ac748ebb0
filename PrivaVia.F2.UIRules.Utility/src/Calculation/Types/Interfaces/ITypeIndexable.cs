/*
 * Signature of an indexer: the argument types it takes and the type it yields.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface ITypeIndexable : IType
{
    ExpressionType ReturnType { get; }
    IReadOnlyList<ExpressionType> ArgTypes { get; }
}
