/*
 * Runtime indexer whose Type narrows to an indexer signature, with Invoke applying it to argument
 * values.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

public interface IValueIndexable : IValue
{
    new ITypeIndexable Type { get; }
    object? Invoke(IReadOnlyList<object?> args);
}
