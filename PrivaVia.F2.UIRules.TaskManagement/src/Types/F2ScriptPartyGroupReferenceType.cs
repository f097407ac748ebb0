/*
 * Types an opaque party group reference. It implements only IType, so scripts can hold and pass it
 * but access no members, and all instances compare equal.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptPartyGroupReferenceType : ExpressionType, IType
	{
		public string Name { get; } = "PartyGroupReference";

		public F2ScriptPartyGroupReferenceType() : base(TypeId.ScriptType) { }

		public override bool Equals(object obj) { return obj is F2ScriptPartyGroupReferenceType; }

		public override int GetHashCode() { return typeof(F2ScriptPartyGroupReferenceType).GetHashCode(); }
	}
}
