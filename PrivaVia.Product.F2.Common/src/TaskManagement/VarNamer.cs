/*
 * Turns variable strings into variable names. "true", "false" and strings the caller recognizes as
 * named variables are kept as their trimmed text. Anything else is parsed and replaced by a hash
 * of the parsed expression. The parser is injected, and CreateCachingVarNamer supplies one that
 * memoizes parse results per input string using the task guide converter settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Functional;
using PrivaVia.Utility.StringExtensions;
using Condition = CuttingEdge.Conditions.Condition;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class VarNamer
{
    private Func<string, Expr> Parser;

    public VarNamer(Func<string, Expr> parser)
    {
        Parser = parser;
    }

    /// <summary>
    /// The memoized parser is owned by this instance, so its cache lasts as long as the returned
    /// namer.
    /// </summary>
    public static VarNamer CreateCachingVarNamer()
    {
        return new VarNamer(new MemoizedFunction<string, Expr>(s =>
            ExpressionParser.ParseAndConvert(s,
                TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings)).Apply);
    }

    public string NameAnonymousExpression(string expression)
    {
        return ExpressionHasher.HashExpr(Parser(expression));
    }

    /// <summary>
    /// A null input throws. Trimming happens before the checks, so " Amount " and "Amount" resolve
    /// alike. For example, with "Amount" among the known variables the result is "Amount", while "a
    /// + 1" is parsed and hashed.
    /// </summary>
    public string GetVarNameFromString(string varString,
        Func<string, bool> varStringIsNamedVar = null)
    {
        if (varString == null)
            throw new InvalidOperationException(
                "'varString' should not be null, it must be set to a default value by the caller.");
        var str = varString.Trim();
        if (str == "true" || str == "false")
            varString = str;
        else if (varStringIsNamedVar is not null && varStringIsNamedVar(str))
            varString = str;
        else
            varString = NameAnonymousExpression(str);
        return varString;
    }

    public string GetVarNameFromString(string varString,
        IReadOnlyDictionary<string, object> vars)
    {
        return GetVarNameFromString(varString, varName => vars.ContainsKey(varName));
    }

    public string GetVarNameFromString(string varString,
        IReadOnlyCollection<string> vars)
    {
        return GetVarNameFromString(varString, varName => vars.Contains(varName));
    }
}
