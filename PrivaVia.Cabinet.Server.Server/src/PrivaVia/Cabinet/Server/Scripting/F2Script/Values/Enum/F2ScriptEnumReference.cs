/*
 * An enum value known only by its code. AccessMember returns Code for "Code" and an empty string
 * for "Id" and "Title", whereas F2ScriptEnum returns a nullable long for Id. Any other name,
 * including "Empty", throws InvalidOperationException.
 */
using System;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum
{
	public class F2ScriptEnumReference : F2ScriptEnumBase, IValueMemberAccess
	{
		public PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.F2ScriptEnumType Type => ExtendableTypeFactory.Value.Enum();
		ITypeMemberAccess IValueMemberAccess.Type => this.Type;
		ExpressionType IValue.Type => this.Type;

		public F2ScriptEnumReference(string code) : base(code) { }

		public object AccessMember(string member)
		{
			switch (member)
			{
				case "Id":
					return "";
				case nameof(this.Code):
					return this.Code;
				case "Title":
					return "";
				default:
					throw new InvalidOperationException(member);
			}
		}
	}
}
