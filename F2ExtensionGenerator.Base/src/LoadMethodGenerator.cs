/*
 * Emits a resource load. In C# the receiver code becomes the type argument, e.g.
 * LoadResource<Foo>(p, ProcessName). In script each call gets its own key.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class LoadMethodGenerator : IMethodGenerator
{
    /// <summary>
    /// Static, so the count is shared by every instance for the life of the process.
    /// </summary>
    private static long Counter;

    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        return "CSharpExpressionsUtility.LoadResource<" + code + ">(" + parameters[0] + ", ProcessName)";
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        const string template = "Actions.{0}({1}, '__LOAD_List_{2}')";
        // Postfix increment: the first call emits '__LOAD_List_0', the next '__LOAD_List_1', so no
        // two loads share a key.
        return string.Format(
            template,
            "LoadResource",
            parameters[0],
            Counter++);
    }
}
