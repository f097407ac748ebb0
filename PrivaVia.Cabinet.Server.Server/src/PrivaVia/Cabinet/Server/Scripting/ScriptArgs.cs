/*
 * Bundles what a script run needs besides its source: whether extended party data and identity
 * references are included, import definitions, an optional record scope, dossier and case node id,
 * and value-converter settings. The constructor stores each argument exactly as passed, with no
 * validation or copying. FromMandatory gives the minimal form.
 */
using System.Collections.Generic;

using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Scripting;

public class ScriptArgs
{
	public string Source { get; protected set; }
	public bool IncludeExtendedPartyData { get; protected set; }
	public bool IncludeIdentityReferences { get; protected set; }
	public IReadOnlyList<IScriptImportDefinition> Imports { get; protected set; }
	public RecordScopeSpecifier? RecordScopeSpecifier { get; protected set; }
	/// <summary>
	/// Unlike the other properties, Dossier has a public setter, so a caller can attach or replace
	/// the dossier after construction.
	/// </summary>
	public F2Dossier? Dossier { get; set; }
	public long? CaseNodeId { get; protected set; }
	public F2ValueConverterArgs ConverterArgs { get; protected set; }

	public ScriptArgs(string source, bool includeExtendedPartyData, bool includeIdentityReferences, IReadOnlyList<IScriptImportDefinition> imports,
		RecordScopeSpecifier? recordScopeSpecifier, F2Dossier? dossier, long? caseNodeId, F2ValueConverterArgs converterArgs)
	{
		Source = source;
		IncludeExtendedPartyData = includeExtendedPartyData;
		IncludeIdentityReferences = includeIdentityReferences;
		Imports = imports;
		RecordScopeSpecifier = recordScopeSpecifier;
		Dossier = dossier;
		CaseNodeId = caseNodeId;
		ConverterArgs = converterArgs;
	}
	/// <summary>
	/// Both include flags are false, imports is an empty list rather than null, scope, dossier and
	/// case node id are null, and converter args come from the default factory.
	/// </summary>
	public static ScriptArgs FromMandatory(string source) =>
		new(source, false, false, new List<IScriptImportDefinition>(), null, null, null, F2ValueConverterArgs.CreateDefaultConverterArgs());
}
