using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Scripting;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Runs the script through ScriptEntry, which picks the language's engine, builds the script's
    /// environment from the dossier or case and writes the script's changes back.
    /// </summary>
    public class ScriptRunner : IScriptRunner
    {
        public ScriptExecutionResult RunScript(
            ScriptLanguageType language,
            string source,
            bool includeExtendedPartyData,
            bool includeIdentityReferences,
            IReadOnlyList<IScriptImportDefinition> imports,
            RecordScopeSpecifier recordScopeSpecifier,
            F2Dossier dossier,
            long? caseNodeId,
            GuideArgs guideArgs)
        {
            var args = new ScriptArgs(source, includeExtendedPartyData, includeIdentityReferences, imports, recordScopeSpecifier, dossier, caseNodeId,
                F2ValueConverterArgs.CreateConverterArgs(guideArgs));
            return new ScriptEntry(language, args).RunScript();
        }
    }
}
