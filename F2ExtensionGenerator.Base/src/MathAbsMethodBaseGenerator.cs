/*
 * Emits an absolute value. C# converts the first parameter to decimal before Math.Abs, and script
 * calls Actions.Abs.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class MathAbsMethodBaseGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "Math.Abs(System.Convert.ToDecimal(" + parameters[0] + "))";

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        string p = parameters[0];
        // Every doubled backslash in the parameter's text becomes a single one before it goes into
        // the script.
        string result = p.Replace(@"\\", @"\");
        return "Actions.Abs(" + result + ")";
    }
}
