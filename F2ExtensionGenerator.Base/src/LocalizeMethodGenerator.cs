/*
 * Wraps the receiver's code in a localization call, passing all parameters after it, as _(...) in
 * C# and localize(...) in script.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using System.Collections.Generic;
using System.Linq;

public class LocalizeMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        string arguments = "";
        // The comma is added only when there are parameters, so code t with p1 and p2 gives _(t,
        // p1, p2), and with none just _(t).
        if (parameters.Any()) arguments = ", " + string.Join(", ", parameters); 
        return "_(" + code + arguments + ")";
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        string arguments = "";
        if (parameters.Any()) arguments = ", " + string.Join(", ", parameters);
        return "localize(" + code + arguments + ")";
    }
}
