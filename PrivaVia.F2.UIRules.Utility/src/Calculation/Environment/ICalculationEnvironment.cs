/*
 * Scope contract for calculation variables that can also be read as a name-to-value dictionary;
 * IsMutable is false for static layers, which refuse DeclareVariable.
 */
namespace PrivaVia.F2.UIRules.Utility.Calculation.Environment;

public interface ICalculationEnvironment : IReadOnlyDictionary<string, object?>
{
    bool IsMutable { get; }
    void DeclareVariable(string varName);
    void AssignValue(string varName, object? value);
    object? LookupValue(string varName);
}
