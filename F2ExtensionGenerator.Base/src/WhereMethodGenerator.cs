/*
 * Translates a rule's Where filter. In C# a list receiver becomes WhereOffset1 with the first
 * parameter's code, then ToList. In script each call gets its own key.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class WhereMethodGenerator : IMethodGenerator
{
    /// <summary>
    /// Static and separate from the counter in LoadMethodGenerator, shared by every instance of
    /// this class.
    /// </summary>
    private static long Counter;

    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {

        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.List:
                // ToList makes the result a list again, as the rule's list type needs; non-list
                // receivers yield null.
                return $@"{code}.WhereOffset1({parameters[0]}).ToList()";
            default:
                return null;
        }

    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool isInRecord)
    {
        // The arguments fill the placeholders in order, e.g. Actions.Where(xs, p,
        // '__WHERE_List_0', recordArgs) for the first call made inside a record.
        const string template = "Actions.{0}({1}, {2}, '__WHERE_List_{3}'{4})";
        return string.Format(
            template,
            "Where",
            code,
            parameters[0],
            Counter++,
            isInRecord ? ", recordArgs" : string.Empty);
    }
}
