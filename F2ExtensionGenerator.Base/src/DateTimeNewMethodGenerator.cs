/*
 * Builds a new date from the first three parameters, which must be present, passing them in the
 * same order to DateTimeSpan.NewDateTime in C# and Actions.GetDateTimeNew in script.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class DateTimeNewMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "DateTimeSpan.NewDateTime(" + parameters[0] + ", " + parameters[1] + ", " + parameters[2] + ")";

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "Actions.GetDateTimeNew(" + parameters[0] + "," + parameters[1] + "," + parameters[2] + ")";

}
