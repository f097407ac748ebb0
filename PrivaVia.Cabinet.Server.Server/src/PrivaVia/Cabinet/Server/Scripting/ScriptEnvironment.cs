/*
 * Collects everything a script run needs, fixed at construction. This includes the dossier and
 * case, enum management, imported cases, value-converter arguments and record scope. It also holds
 * the two include flags for party data and identity references, and a loader that yields a
 * ScriptCase or an error string.
 */
using System;
using System.Runtime.CompilerServices;
using PrivaVia.Either;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Values;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ScriptEnvironment
    {
        public ScriptDossier Dossier { get; }
        /// <summary>
        /// A script runs in dossier context exactly when a dossier was supplied; a null dossier
        /// means case context.
        /// </summary>
        public bool IsDossierContext => Dossier != null;
        public ScriptCase Case { get; }
        public ScriptEnumManagement Enum { get; }
        public ImportedCases ImportedCases { get; }
        public F2ValueConverterArgs F2ValueConverterArgs { get; }
        public RecordScopeSpecifier RecordScopeSpecifier { get; }
        public bool IncludeExtendedPartyData { get; }
        public bool IncludeIdentityReferences { get; }
        /// <summary>
        /// Takes a long and a bool and returns either a ScriptCase or an error message string.
        /// </summary>
        public Func<long, bool, IResult<ScriptCase, string>> CaseLoader { get; }

        public ScriptEnvironment(ScriptDossier dossier, ScriptCase sCase, ScriptEnumManagement sEnum, ImportedCases importedCases, F2ValueConverterArgs f2ValueConverterArgs, RecordScopeSpecifier recordScopeSpecifier, bool includeExtendedPartyData, bool includeIdentityReferences, Func<long, bool, IResult<ScriptCase, string>> caseLoader)
        {
            Dossier = dossier;
            Case = sCase;
            Enum = sEnum;
            // A null argument is replaced by an empty ImportedCases, so readers never see null
            // here.
            ImportedCases = importedCases ?? new ImportedCases();
            F2ValueConverterArgs = f2ValueConverterArgs;
            RecordScopeSpecifier = recordScopeSpecifier;
            IncludeExtendedPartyData = includeExtendedPartyData;
            IncludeIdentityReferences = includeIdentityReferences;
            CaseLoader = caseLoader;
        }
    }
}
