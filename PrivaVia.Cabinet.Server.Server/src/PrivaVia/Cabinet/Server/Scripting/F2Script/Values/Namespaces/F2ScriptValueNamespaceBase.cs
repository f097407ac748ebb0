/*
 * Base class for namespace values, where each subclass supplies NamespaceType and EmptyValue. Both
 * Type views return NamespaceType. AccessMember answers only "EmptyValue" and returns null for any
 * other name, where the enum values above throw instead.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Namespaces
{
	public abstract class F2ScriptValueNamespaceBase : IValueMemberAccess
	{
		public abstract F2ScriptTypeNamespaceBase NamespaceType { get; }
		public abstract object EmptyValue { get; }
		public ITypeMemberAccess Type => this.NamespaceType;
		ExpressionType IValue.Type => this.NamespaceType;

		public object AccessMember(string member)
		{
			switch (member)
			{
				case nameof(this.EmptyValue):
					return this.EmptyValue;
				default:
					return null;
			}
		}
	}
}
