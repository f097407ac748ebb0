/*
 * A named enum type whose items are indexed by their Value. Scripts read "Name", "Items" (the
 * whole lookup dictionary) or "Item", and any other member name throws InvalidOperationException.
 * "Item" returns an invokable that converts the call arguments to a string and looks up the
 * matching item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum
{
	public class F2ScriptEnumType : IValueMemberAccess
	{
		public F2ScriptEnumTypeType Type => F2ScriptTypes.EnumType;
		ExpressionType IValue.Type => this.Type;
		ITypeMemberAccess IValueMemberAccess.Type => this.Type;

		public string Name { get; }
		public IReadOnlyDictionary<string, F2ScriptEnumItem> ItemsValueLookup { get; }

		public F2ScriptEnumType(string name, IReadOnlyCollection<F2ScriptEnumItem> items)
		{
			this.Name = name;
			// ToDictionary throws ArgumentException when two items share a Value, and throws when
			// an item's Value is null, so item values must be distinct and non-null.
			this.ItemsValueLookup = items.ToDictionary(i => i.Value);
		}

		public object AccessMember(string member)
		{
			switch (member)
			{
				case nameof(this.Name):
					return this.Name;
				case "Items":
					return this.ItemsValueLookup;
				case "Item":
					return new ItemMethod(this);
				default:
					throw new InvalidOperationException(member);
			}
		}

		public class ItemMethod : IValueInvokable
		{
			/// <summary>
			/// Static, so every ItemMethod reports the same invokable type.
			/// </summary>
			public static StandardInvokableType Type => F2ScriptEnumTypeType.Item;
			ExpressionType IValue.Type => Type;
			ITypeInvokable IValueInvokable.Type => Type;
			public F2ScriptEnumType Self { get; }

			public ItemMethod(F2ScriptEnumType self)
			{
				this.Self = self;
			}

			public object Invoke(IReadOnlyList<object> args)
			{
				string value = ArgsValueConversion.ConvertValues<string>(args);
				// TryGetValue leaves val null when the key is absent, so a missing item yields
				// null instead of an exception. For example, with items "A" and "B" and the
				// argument "C", the result is null.
				this.Self.ItemsValueLookup.TryGetValue(value, out var val);
				return val;
			}
		}
	}
}
