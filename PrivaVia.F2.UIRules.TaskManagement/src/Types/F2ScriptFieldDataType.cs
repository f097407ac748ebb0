/*
 * Types a field data object whose members are not fixed but come from the injected identifier
 * lookup's property map, so one class serves any set of fields. A read needs only the name to be
 * in the map; a write also needs IsWritable.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptFieldDataType : ExpressionType, ITypeMemberAccess, ITypeMemberAssign
	{
		public string Name { get; } = "FieldData";

		public IIdentifierDeclarationLookup Identifiers { get; }

		public bool IsWritable { get; }

		public bool IsImported { get; }

		public F2ScriptFieldDataType(IIdentifierDeclarationLookup identifiers, bool isWritable, bool isImported)
			: base(TypeId.ScriptType)
		{
			Identifiers = identifiers;
			IsWritable = isWritable;
			IsImported = isImported;
		}

		public bool MemberAccessible(string member) { return Identifiers.PropertyMap.ContainsKey(member); }

		public bool MemberAssignable(string member)
		{
			if (!IsWritable)
				return false;
			// A known property of list type stays read-only even on a writable instance. For
			// example, a writable instance with a list property returns false here, while
			// MemberAccessible returns true for it.
			if (Identifiers.PropertyMap.TryGetValue(member, out Property p))
				return !(p.Type is ListType);
			return false;
		}

		public ExpressionType MemberType(string member) { return Identifiers.PropertyMap[member].Type; }

		/// <summary>
		/// Equality ignores the lookup and both flags, so two instances over different property
		/// maps compare equal.
		/// </summary>
		public override bool Equals(object obj) { return obj is F2ScriptFieldDataType; }

		public override int GetHashCode() { return typeof(F2ScriptFieldDataType).GetHashCode(); }
	}
}
