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
                // Days is the whole-day component, while the script side divides milliseconds and
                // can keep a fraction.
                return code + ".Days";
            default:
                return null;
        }
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "(" + code + ") / 86400000";
}
