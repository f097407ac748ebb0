/*
 * Emits the current date; the receiver and parameters are ignored, and the C# side uses
 * DateTime.Today, which carries no time of day.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class DateTimeNowMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "DateTime.Today";

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "Actions.GetDateTimeNow()";

}
