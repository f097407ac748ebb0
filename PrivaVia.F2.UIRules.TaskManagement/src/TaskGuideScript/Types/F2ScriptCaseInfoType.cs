/*
 * Script type for case info: a plain task type that adds only its name to the base task members.
 */
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;

public class F2ScriptCaseInfoType : F2ScriptTaskType, IEquatable<F2ScriptCaseInfoType>
{
    public override string Name => "CaseInfoType";

    /// <summary>
    /// Every instance equals every other.
    /// </summary>
    public bool Equals(F2ScriptCaseInfoType other) => true;

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => typeof(F2ScriptCaseInfoType).GetHashCode();
}
