/*
 * Turns a day count into a time span: a DateTimeSpan value in C#, and in script a plain number of
 * milliseconds.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class TimeSpanFromDaysMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "DateTimeSpan.NewTimeSpan(" + parameters[0] + ", 0, 0, 0)";

    /// <summary>
    /// 86400000 is milliseconds per day, so 2 gives 172800000. The parentheses keep an expression
    /// such as a + 1 whole.
    /// </summary>
    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "86400000 * (" + parameters[0] + ")";
}
