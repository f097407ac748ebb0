/*
 * Executable task type for matter tasks, exposing the base task members plus ExecuteTask and
 * nothing more.
 */
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptMatterTaskType : F2ScriptExecutableTaskType, IEquatable<F2ScriptMatterTaskType>
{
    public override string Name => "MatterTask";

    /// <summary>
    /// It has no state, so any two instances are equal.
    /// </summary>
    public bool Equals(F2ScriptMatterTaskType other) => true;

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => typeof(F2ScriptMatterTaskType).GetHashCode();
}
