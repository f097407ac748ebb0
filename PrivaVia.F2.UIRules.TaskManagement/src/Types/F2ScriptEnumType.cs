/*
 * Types an enum value for scripts: Id is an integer, Code and Title are strings, and Empty has the
 * shared empty type.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public class F2ScriptEnumType : ExpressionType, ITypeMemberAccess
	{
		public string Name { get; } = "Enum";

		public F2ScriptEnumType() : base(TypeId.ScriptType) { }

		/// <summary>
		/// Unlike the table-based types, an unknown name returns null here rather than throwing,
		/// and MemberAccessible relies on that null.
		/// </summary>
		public ExpressionType MemberType(string member)
		{
			switch (member)
			{
				case "Id": return IntegerType;
				case "Code": return StringType;
				case "Title": return StringType;
				case "Empty": return F2ScriptTypes.Empty;
				default: return null;
			}
		}

		public bool MemberAccessible(string member) { return MemberType(member) != null; }

		public override bool Equals(object obj) { return obj is F2ScriptEnumType; }

		public override int GetHashCode() { return typeof(F2ScriptEnumType).GetHashCode(); }
	}
}
