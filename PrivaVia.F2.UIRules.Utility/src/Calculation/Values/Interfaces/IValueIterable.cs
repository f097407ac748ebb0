/*
 * Iterable runtime value whose Type narrows to ITypeIterable and whose Values yields its items,
 * which may be null.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

public interface IValueIterable : IValue
{
    new ITypeIterable Type { get; }
    IEnumerable<object?> Values { get; }
}
