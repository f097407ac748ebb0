/*
 * Calculation type whose values can be iterated, with every item typed as ItemType.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

public interface ITypeIterable : IType
{
    ExpressionType ItemType { get; }
}
