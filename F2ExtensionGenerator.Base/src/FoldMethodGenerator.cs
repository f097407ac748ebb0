/*
 * Translates a rule's fold into a left fold: on a list the C# side is LINQ Aggregate with
 * parameters[0] as seed and parameters[1] as accumulator, and any other receiver type yields null.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using System.Collections.Generic;

public class FoldMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {

        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.List:
                return $@"{code}.Aggregate({parameters[0]}, {parameters[1]})";
            default:
                return null;
        }


    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool isInRecord)
    {
        // Script side passes seed and accumulator in the same order, plus recordArgs inside a
        // record, e.g. Actions.ListFold(xs, 0, f, recordArgs).
        return $@"Actions.ListFold({code}, {parameters[0]}, {parameters[1]}{(isInRecord ? ", recordArgs" : string.Empty)})";
    }
}
