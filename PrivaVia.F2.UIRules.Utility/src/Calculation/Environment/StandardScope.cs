/*
 * Mutable layer of a calculation environment that keeps its own declared variables in Values and
 * forwards reads and writes of any other name to PrevScope. The innermost declaring scope
 * therefore wins, and inner declarations shadow outer ones. Assignment never creates a variable,
 * so DeclareVariable must come first. The dictionary view combines this layer with its parents
 * through BinaryStackDictionary.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using PrivaVia.Collections.Dictionary;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Environment;

internal class StandardScope : ICalculationEnvironment, IReadOnlyDictionary<string, object>
{
    public bool IsMutable => true;
    public ICalculationEnvironment? PrevScope { get; }
    public Dictionary<string, object?> Values { get; }

    public StandardScope(ICalculationEnvironment? prevScope)
    {
        PrevScope = prevScope;
        Values = new();
    }

    public void AssignValue(string varName, object? value)
    {
        // Writes go to the nearest scope that declared the name; the root has no parent to forward
        // to, so the name must be declared somewhere in the chain.
        if (Values.ContainsKey(varName))
            Values[varName] = value;
        else
            PrevScope!.AssignValue(varName, value);
    }

    public void DeclareVariable(string varName)
    {
        // Dictionary.Add throws ArgumentException if the name is already declared in this same
        // scope; a new variable starts out null.
        Values.Add(varName, null);
    }

    public object? LookupValue(string varName)
    {
        // A stored null still counts as found, so a declared but unassigned variable hides any
        // outer value of the same name.
        if (Values.TryGetValue(varName, out var value))
            return value;

        return PrevScope!.LookupValue(varName);
    }

    public ICalculationEnvironment PopScope()
    {
        return PrevScope!;
    }

    /// <summary>
    /// A new combined view is built on every call; with no parent, this scope's own Values are the
    /// whole view.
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
    /// <summary>
    /// The indexer uses LookupValue, which walks the chain directly instead of building a combined
    /// view.
    /// </summary>
    object? IReadOnlyDictionary<string, object>.this[string key] => LookupValue(key);
    bool IReadOnlyDictionary<string, object>.ContainsKey(string key) => Collapse().ContainsKey(key);
    bool IReadOnlyDictionary<string, object>.TryGetValue(string key, out object? value) => Collapse().TryGetValue(key, out value);
    IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() => Collapse().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => Collapse().GetEnumerator();
}
