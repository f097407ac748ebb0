/*
 * Overrides three creation methods of SharedExtendableTypeFactory so that case, dossier and enum
 * types are built as the Extended subclasses, which add a DefaultValue through
 * ITypeHasDefaultValue. Other types come from the base class.
 */
using PrivaVia.Cabinet.Server.Scripting.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.TypeConstruction
{
	public class ExtendedTypeFactory : SharedExtendableTypeFactory
	{
		/// <summary>
		/// The arguments are passed unchanged to the extended case type's constructor.
		/// </summary>
		public override F2ScriptCaseType Case(F2ScriptTypeEnvironment typeEnvironment, bool isWritable, bool isImported) => new F2ScriptCaseTypeExtended(typeEnvironment, isWritable, isImported);
		public override F2ScriptDossierType Dossier(F2ScriptTypeEnvironment typeEnvironment) => new F2ScriptDossierTypeExtended(typeEnvironment);
		public override F2ScriptEnumType Enum() => new F2ScriptEnumTypeExtended();
	}
}
