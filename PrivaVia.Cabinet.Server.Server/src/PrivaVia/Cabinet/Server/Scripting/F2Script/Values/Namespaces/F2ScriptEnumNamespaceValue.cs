/*
 * Script namespace value bound to one EnumerationType given at construction; each NamespaceType
 * read builds a new F2ScriptEnumNamespaceType from it, and EmptyValue is null.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Namespaces
{
	public class F2ScriptEnumNamespaceValue : F2ScriptValueNamespaceBase
	{
		public EnumerationType EnumType { get; }

		public override F2ScriptTypeNamespaceBase NamespaceType => new F2ScriptEnumNamespaceType(EnumType);

		public override object EmptyValue => null;

		public F2ScriptEnumNamespaceValue(EnumerationType enumType)
		{
			this.EnumType = enumType;
		}
	}
}
