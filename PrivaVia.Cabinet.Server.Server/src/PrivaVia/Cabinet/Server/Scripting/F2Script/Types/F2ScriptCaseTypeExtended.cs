/*
 * Adds a DefaultValue to the case type, read from the static F2ScriptCase.DefaultValue each time
 * the property is accessed. The constructor only forwards its three arguments to the base type.
 */
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Types
{
	/// <summary>
	/// Same as <see cref="F2ScriptCaseType"/> but with added DefaultValue
	/// </summary>
	public class F2ScriptCaseTypeExtended : F2ScriptCaseType, ITypeHasDefaultValue
	{
		public object DefaultValue => F2ScriptCase.DefaultValue;

		public F2ScriptCaseTypeExtended(F2ScriptTypeEnvironment typeEnvironment, bool isWritable, bool isImported) : base(typeEnvironment, isWritable, isImported)
		{
		}
	}
}
