using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Scripting;

/// <summary>
/// Value produced by a statement, and whether it came from a return that must stop the enclosing
/// statements.
/// </summary>
public class F2ScriptStatementResult
{
    public object Value { get; }
    public bool IsReturn { get; }

    public F2ScriptStatementResult(object result, bool isReturn)
    {
        Value = result;
        IsReturn = isReturn;
    }

    /// <summary>
    /// A new instance on each read, never a shared one.
    /// </summary>
    public static F2ScriptStatementResult Empty => new(null, false);
}

public static class F2ScriptStatementResultExtensions
{
    /// <summary>
    /// Returns the first statement result that returns, or if no return has happened, the last statement result.
    /// If the enumeration is empty it returns `F2ScriptStatementResult.Empty`.
    /// </summary>
    public static F2ScriptStatementResult FirstReturnOrLastOrEmpty(this IEnumerable<F2ScriptStatementResult> results)
    {
        F2ScriptStatementResult lastResult = null;
        foreach (var result in results)
        {
            if (result.IsReturn)
                return result;
            lastResult = result;
        }

        // Null only when no result was seen, so an empty sequence gives Empty.
        return lastResult ?? F2ScriptStatementResult.Empty;
    }
}
