/*
 * Builds chains of calculation scopes. CreateEmpty and CreateStatic make a root scope with no
 * parent. The Push extensions layer a new mutable or read-only scope over an existing one, and
 * lookups fall through toward the root.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Environment;

public static class CalculationEnvironment
{
    public static ICalculationEnvironment CreateEmpty()
        => new StandardScope(null);

    public static ICalculationEnvironment CreateStatic(IReadOnlyDictionary<string, object> values)
        => new StaticScope(values, null);

    public static ICalculationEnvironment PushEmptyScope(this ICalculationEnvironment baseEnv)
        => new StandardScope(baseEnv);

    public static ICalculationEnvironment PushStaticScope(this ICalculationEnvironment baseEnv, IReadOnlyDictionary<string, object> values)
    {
        return new StaticScope(values, baseEnv);
    }
}
