/*
 * An enum item with a value and a title, exposed to scripts by name. The constructor builds a
 * dictionary of getter members, and AccessMember looks the name up there and calls the getter.
 * Names other than "Value" and "Title" make the dictionary indexer throw KeyNotFoundException, and
 * the lookup is case-sensitive with the default comparer.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum
{
	public class F2ScriptEnumItem : IValueMemberAccess
	{
		public F2ScriptEnumItemType Type => F2ScriptTypes.EnumItem;
		ExpressionType IValue.Type => this.Type;
		ITypeMemberAccess IValueMemberAccess.Type => this.Type;

		public string Value { get; }
		public string Title { get; }
		/// <summary>
		/// Makes internal access easier, like <see cref="AccessMember"/> but internal.
		/// </summary>
		private IReadOnlyDictionary<string, Member> Members { get; }

		public F2ScriptEnumItem(string value, string title)
		{
			this.Value = value;
			this.Title = title;
			// Each getter is a lambda that reads the property on this instance when called, rather
			// than a copy taken at construction.
			this.Members = new Dictionary<string, Member>
			{
				[nameof(this.Value)] = Member.Get(() => this.Value),
				[nameof(this.Title)] = Member.Get(() => this.Title)
			};
		}

		public object AccessMember(string member) => this.Members[member].Getter();
	}
}
