namespace PrivaVia.F2.UIRules.Utility.Dependency;

/// <summary>
/// The state F2ScriptDependencyCalculator hands down through a script's statements; it holds
/// nothing yet, and its default is the start state.
/// </summary>
public struct F2ScriptDependencyCalculatorState
{
}
