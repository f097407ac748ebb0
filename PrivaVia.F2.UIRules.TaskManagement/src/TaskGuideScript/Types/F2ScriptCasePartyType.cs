/*
 * Executable task type for case-party tasks. Its members, including ExecuteTask, come unchanged
 * from F2ScriptExecutableTaskType.
 */
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptCasePartyType : F2ScriptExecutableTaskType, IEquatable<F2ScriptCasePartyType>
{
    public override string Name => "CasePartyTask";

    /// <summary>
    /// It has no state, so all instances compare equal.
    /// </summary>
    public bool Equals(F2ScriptCasePartyType other) => true;

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => typeof(F2ScriptCasePartyType).GetHashCode();
}
