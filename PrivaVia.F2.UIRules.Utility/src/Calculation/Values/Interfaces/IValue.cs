/*
 * Runtime value that reports its calculation type as an ExpressionType.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

public interface IValue
{
    ExpressionType Type { get; }
}
