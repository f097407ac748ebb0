/*
 * Contract that runs script source in a given language for a dossier and an optional case node,
 * with switches for extended party data and identity references, plus a list of imports, a record
 * scope and guide arguments.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Scripting;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public interface IScriptRunner
    {
        /// <summary>
        /// caseNodeId is nullable; a result object is returned for every run.
        /// </summary>
        ScriptExecutionResult RunScript(
            ScriptLanguageType language,
            string source,
            bool includeExtendedPartyData,
            bool includeIdentityReferences,
            IReadOnlyList<IScriptImportDefinition> imports,
            RecordScopeSpecifier recordScopeSpecifier,
            F2Dossier dossier,
            long? caseNodeId,
            GuideArgs guideArgs);
    }
}
