/*
 * Generates culture-independent string conversions for an expression. In C#, dates use the
 * round-trip "o" pattern, and decimals and integers use the invariant culture. Script code formats
 * dates through moment and converts everything else with toString.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class ToInvariantStringMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        if (thisType.BaseType == ExpressionType.TypeId.Date)
            return $@"({code}).ToString(""o"", CultureInfo.InvariantCulture)";

        else if (thisType.BaseType == ExpressionType.TypeId.Decimal || thisType.BaseType == ExpressionType.TypeId.Integer)
        {
            // The invariant culture keeps the point as decimal separator, so 1.5 stays "1.5" on
            // every server culture.
            return $@"({code}).ToString(CultureInfo.InvariantCulture)";
        }

        return $@"({code}).ToString()";
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        if (thisType.BaseType == ExpressionType.TypeId.Date)
        {
            // Shifting to offset 0 first makes the script output a UTC time in the same
            // seven-digit-fraction shape as "o".
            return $@"moment({code}).utcOffset(0).format('YYYY-MM-DDTHH:mm:ss.0000000')";
        }

        // In script, a number's toString always uses a point, so numbers need no culture here.
        return $@"({code}).toString()";
    }
}
