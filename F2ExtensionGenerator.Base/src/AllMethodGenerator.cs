/*
 * Translates a rule's All call into C# and script source text: on a list receiver the C# side
 * becomes a LINQ All call whose predicate is the first parameter's code, and any other receiver
 * type yields null.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class AllMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {

        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.List:
                return $@"{code}.All({parameters[0]})";
            default:
                return null;
        }
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool isInRecord)
    {
        // The script helper gets recordArgs only inside a record, e.g. Actions.ListAll(items, p,
        // recordArgs).
        return $@"Actions.ListAll({code}, {parameters[0]}{(isInRecord ? ", recordArgs" : string.Empty)})";
    }
}
