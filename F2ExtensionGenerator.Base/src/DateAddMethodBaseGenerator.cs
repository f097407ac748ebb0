/*
 * Emits a date-add call whose helper name is the string given to the constructor: with addType
 * "AddMonths", code d and parameter n it yields DateTimeSpan.AddMonths(d, n) in C# and
 * Actions.AddMonths(d, n) in script.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using System.Collections.Generic;

public class DateAddMethodBaseGenerator : IMethodGenerator
{
    private string AddType;
    public DateAddMethodBaseGenerator(string addType)
    {
        this.AddType = addType;
    }
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {

        // Only Date receivers get C# code; any other type yields null, while the script side below
        // emits the call for every type.
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.Date:
                return "DateTimeSpan." + AddType + "(" + code + ", " + parameters[0] + ")";
            default:
                return null;
        }

    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
        => "Actions." + AddType + "(" + code + ", " + parameters[0] + ")";
}
