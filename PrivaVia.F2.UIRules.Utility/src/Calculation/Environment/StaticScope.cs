/*
 * Read-only layer of a calculation environment over a caller-supplied dictionary, which is kept by
 * reference and never written. Lookups try this dictionary first and then PrevScope. Assignments
 * always go to PrevScope, so assigning a name held here changes the outer variable, while lookups
 * through this layer still return the fixed value. DeclareVariable throws
 * InvalidOperationException.
 */
using System.Collections;
using PrivaVia.Collections.Dictionary;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Environment;

internal class StaticScope : ICalculationEnvironment, IReadOnlyDictionary<string, object>
{
    public bool IsMutable => false;
    public ICalculationEnvironment? PrevScope { get; }
    public IReadOnlyDictionary<string, object?> Values { get; }

    public StaticScope(IReadOnlyDictionary<string, object?> values, ICalculationEnvironment? prevScope)
    {
        Values = values;
        PrevScope = prevScope;
    }

    public void AssignValue(string varName, object? value)
    {
        PrevScope!.AssignValue(varName, value);
    }

    public void DeclareVariable(string varName)
    {
        // A static layer cannot hold new names; push a StandardScope above it to declare
        // variables.
        throw new InvalidOperationException();
    }

    public object? LookupValue(string varName)
    {
        // A fixed value here shadows any same-named variable in outer scopes.
        if (Values.TryGetValue(varName, out var value))
            return value;

        return PrevScope!.LookupValue(varName);
    }

    /// <summary>
    /// With no parent, the wrapped dictionary itself is the whole view; otherwise a new combined
    /// view is built on each call.
    /// </summary>
    private IReadOnlyDictionary<string, object?> Collapse()
    {
        if (PrevScope != null)
            return new BinaryStackDictionary<string, object?>(Values, PrevScope);

        return Values;
    }

    IEnumerable<string> IReadOnlyDictionary<string, object>.Keys => Collapse().Keys;
    IEnumerable<object?> IReadOnlyDictionary<string, object>.Values => Collapse().Values;
    int IReadOnlyCollection<KeyValuePair<string, object>>.Count => Collapse().Count;
    object? IReadOnlyDictionary<string, object>.this[string key] => LookupValue(key);
    bool IReadOnlyDictionary<string, object>.ContainsKey(string key) => Collapse().ContainsKey(key);
    bool IReadOnlyDictionary<string, object>.TryGetValue(string key, out object? value) => Collapse().TryGetValue(key, out value);
    IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() => Collapse().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => Collapse().GetEnumerator();
}
