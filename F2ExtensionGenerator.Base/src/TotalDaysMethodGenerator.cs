using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class TotalDaysMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.TimeSpan:
                // Days is the whole-day component, as the rules' TotalDays gives; the script side
                // truncates its division of milliseconds to match.
                return code + ".Days";
            default:
                return null;
        }
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "ValueExpr.Truncate((" + code + ") / 86400000)";
}
