/*
 * Adds a DefaultValue to the dossier type, read from the static F2ScriptDossier.DefaultValue on
 * every access. The constructor only passes the type environment to the base type.
 */
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Types
{
	/// <summary>
	/// Same as <see cref="F2ScriptDossierType"/> but with added DefaultValue
	/// </summary>
	public class F2ScriptDossierTypeExtended : F2ScriptDossierType, ITypeHasDefaultValue
	{
		public object DefaultValue => F2ScriptDossier.DefaultValue;

		public F2ScriptDossierTypeExtended(F2ScriptTypeEnvironment typeEnvironment) : base(typeEnvironment)
		{
		}
	}
}
