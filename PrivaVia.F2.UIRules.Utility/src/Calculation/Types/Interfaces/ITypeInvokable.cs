/*
 * Signature of a callable: ordered argument types plus a return type, implemented by
 * StandardInvokableType.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface ITypeInvokable : IType
{
    ExpressionType ReturnType { get; }
    IReadOnlyList<ExpressionType> ArgTypes { get; }
}
