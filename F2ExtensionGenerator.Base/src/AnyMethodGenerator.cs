/*
 * Translates a rule's Any call: a list receiver becomes LINQ Any with the first parameter's code
 * as predicate, and any other receiver type yields null on the C# side.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using System.Collections.Generic;

public class AnyMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {

        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.List:
                return $@"{code}.Any({parameters[0]})";
            default:
                return null;
        }


    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool isInRecord)
    {
        // Inside a record recordArgs is appended, e.g. Actions.ListAny(items, p, recordArgs), and
        // the receiver type is not checked here.
        return $@"Actions.ListAny({code}, {parameters[0]}{(isInRecord ? ", recordArgs" : string.Empty)})";
    }
}
