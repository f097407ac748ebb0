/*
 * Script namespace value whose NamespaceType builds a new F2ScriptDoubleNamespaceType on every
 * read and whose EmptyValue is null.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Namespaces
{
	public class F2ScriptDoubleNamespaceValue : F2ScriptValueNamespaceBase
	{
		public override F2ScriptTypeNamespaceBase NamespaceType => new F2ScriptDoubleNamespaceType();

		public override object EmptyValue => null;
	}
}
