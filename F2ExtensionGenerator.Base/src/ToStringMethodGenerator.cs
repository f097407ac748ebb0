/*
 * Generates display-oriented string conversions for an expression. C# dates use the current
 * culture's short "d" pattern, and bools become "True" or "False". The script side formats numbers
 * and dates with the UI culture and date format carried in submitScriptData, and writes bools with
 * the same capitalized words.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class ToStringMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        // "d" is the short date pattern of the culture the model code runs under, so the time of
        // day is dropped.
        if (thisType.BaseType == ExpressionType.TypeId.Date)
            return $@"({code}).ToString(""d"")";

        else if (thisType.BaseType == ExpressionType.TypeId.Bool)
            return $@"(({code}) ? ""True"" : ""False"")";

        return $@"({code}).ToString()";
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        if (thisType.BaseType == ExpressionType.TypeId.Decimal || thisType.BaseType == ExpressionType.TypeId.Integer)
        {
            // Formats with the UI culture passed in submitScriptData so numbers match what the
            // user sees.
            return $@"({code}).toLocaleString(submitScriptData.UICultureString)";
        }
        else if (thisType.BaseType == ExpressionType.TypeId.Date)
        {
            return $@"moment({code}).format(submitScriptData.LocaleDateFormat)";
        }
        else if (thisType.BaseType == ExpressionType.TypeId.Bool)
        {
            // Spelled out so the script yields "True" like C#'s bool.ToString, not JavaScript's
            // lowercase "true".
            return $@"(({code}) ? 'True' : 'False')";
        }
        return $@"({code}).toString()";
    }
}
