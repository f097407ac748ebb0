/*
 * DefaultValue builds a new F2ScriptEnum on every access through its parameterless constructor.
 * That value has null Id, Code and Title, so its Empty method returns true.
 */
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Types
{
	/// <summary>
	/// Same as <see cref="PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.F2ScriptEnumType"/> but with added DefaultValue
	/// </summary>
	public class F2ScriptEnumTypeExtended : PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.F2ScriptEnumType, ITypeHasDefaultValue
	{
		public object DefaultValue => new F2ScriptEnum();
	}
}
