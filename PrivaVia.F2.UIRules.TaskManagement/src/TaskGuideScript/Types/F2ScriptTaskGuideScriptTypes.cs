/*
 * Holds the one shared method type, taking no parameters and returning Void, that task and action
 * members use for their calls.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public static class F2ScriptTaskGuideScriptTypes
{
    private static readonly IReadOnlyList<ExpressionType> NoArgs = new ExpressionType[0];

    public static StandardInvokableType EmptyVoidMethod = new StandardInvokableType(NoArgs, ScriptTypes.Void);
}
