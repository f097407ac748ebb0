/*
 * Runtime callable whose Type narrows to a callable signature, with Invoke applying it to argument
 * values.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

public interface IValueInvokable : IValue
{
    new ITypeInvokable Type { get; }
    object? Invoke(IReadOnlyList<object?> args);
}
