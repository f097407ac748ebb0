/*
 * Represents an enum value in scripts, holding a nullable id, a code kept by the base class and a
 * title. Scripts read it by member name through AccessMember, where "Empty" gives an invokable
 * that reports whether Id is null. Three static converters build it from an enum item, a keyword
 * item or a progress code; each returns null for null input and chooses which source field becomes
 * Code. Type calls ExtendableTypeFactory.Value.Enum() on every access, so when that factory is an
 * ExtendedTypeFactory the type is an F2ScriptEnumTypeExtended.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ProgressCodes;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum
{
	public class F2ScriptEnum : F2ScriptEnumBase, IValueMemberAccess, IEnumResult, IEnumReferenceResult
	{
		public PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.F2ScriptEnumType Type => ExtendableTypeFactory.Value.Enum();
		ITypeMemberAccess IValueMemberAccess.Type => this.Type;
		ExpressionType IValue.Type => this.Type;

		public long? Id { get; }
		public string Title { get; }

		/// <summary>
		/// Leaves Id, Code and Title null; F2ScriptEnumTypeExtended uses this constructor as its
		/// default value.
		/// </summary>
		public F2ScriptEnum() : base(null) { }

		public F2ScriptEnum(long? id, string code, string title) : base(code)
		{
			this.Id = id;
			this.Title = title;
		}

		public object AccessMember(string member)
		{
			switch (member)
			{
				case nameof(this.Id):
					return this.Id;
				case nameof(this.Code):
					return this.Code;
				case nameof(this.Title):
					return this.Title;
				case "Empty":
					// A new invokable is bound to this value on each access, and the script then
					// calls it.
					return new EmptyMethod(this);
				default:
					// Member names are matched exactly, and an unknown name throws with that name
					// as the message.
					throw new InvalidOperationException(member);
			}
		}

		public static F2ScriptEnum OfEnumTypeItem(EnumTypeItem eti)
		{
			return eti == null ? null : new F2ScriptEnum(eti.Id, eti.Abbreviation, eti.Title);
		}

		public static F2ScriptEnum OfKeyWordEnumTypeItem(EnumTypeItem keyword)
		{
			// Keywords use ExternalId as their Code when it is set, and fall back to Abbreviation
			// otherwise.
			return keyword == null ? null : new F2ScriptEnum(keyword.Id, keyword.ExternalId ?? keyword.Abbreviation, keyword.Title);
		}

		public static F2ScriptEnum OfProgressCode(ProgressCode pc)
		{
			if (pc == null)
				return null;

			// The setting is read on every call: when true, Code comes from ExternalId, and
			// otherwise from Code. Description always becomes Title.
			var userExternalIdAsDefault = TaskManagementAppSettings.UseProgressCodeExternalIdAsDefault.Value;
			return userExternalIdAsDefault
				? new F2ScriptEnum(pc.Id, pc.ExternalId, pc.Description)
				: new F2ScriptEnum(pc.Id, pc.Code, pc.Description);
		}

		public class EmptyMethod : IValueInvokable
		{
			public StandardInvokableType Type => ExtendableTypeFactory.Value.Empty();
			ITypeInvokable IValueInvokable.Type => this.Type;
			ExpressionType IValue.Type => this.Type;
			private F2ScriptEnum Enum { get; }

			public EmptyMethod(F2ScriptEnum e)
			{
				this.Enum = e;
			}

			public object Invoke(IReadOnlyList<object> args)
			{
				// Arguments are ignored, and the result is true when the value is missing or its
				// Id is null. For example, the default enum gives true and an enum with Id 5 gives
				// false.
				return this.Enum?.Id == null;
			}
		}
	}
}
