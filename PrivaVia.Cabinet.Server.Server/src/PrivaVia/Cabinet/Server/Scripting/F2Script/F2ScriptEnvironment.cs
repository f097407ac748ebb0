/*
 * Holds the inputs that an F2Script run works on: the current case and dossier, enum management,
 * imported cases and a case loader. It turns neutral ScriptCase objects into F2ScriptCase objects
 * through a memoized function that compares cases by F2Case.NodeId. Its type environment is
 * rebuilt on each read from the guide's identifier declarations and the imported cases. The
 * element list type in that environment is computed lazily, from the current case and its record
 * scope.
 */
using System;
using System.Linq;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.Comparison;
using PrivaVia.Either;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;
using PrivaVia.Values;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script
{
    public class F2ScriptEnvironment
    {
        public Func<long, bool, IResult<ScriptCase, string>> CaseLoader { get; }
        private MemoizedFunction<ScriptCase, PrivaVia.Cabinet.Server.Scripting.F2Script.Values.F2ScriptCase> MemoizedScriptCaseToF2ScriptCase { get; }
        public ImportedCases ImportedCases { get; }
        public ScriptCase Case { get; }
        public ScriptDossier Dossier { get; }
        public ScriptEnumManagement Enum { get; }

        public IIdentifierDeclarations GuideIdentifiers { get; }
        public ExpressionTypeConverter TypeConverter
        {
            get => GuideIdentifiers.TypeConverterDefinition;
        }
        /// <summary>
        /// A new type environment is built on every get. GetListType runs only if the lazy value is
        /// actually asked for.
        /// </summary>
        public F2ScriptTypeEnvironment TypeEnvironment => F2ScriptTypeEnvironment.ForF2Script(GuideIdentifiers, TypeConverter,
            Value
                .Lazy(() => GetListType()),
            ImportedCases.GlobalCases.Select(t => t.Item1),
            ImportedCases.RecordTypeCases);

        private F2ScriptListType GetListType()
        {
            // Goes through the same memoized conversion as CreateOrLookupF2ScriptCase, so both
            // share one F2ScriptCase per case node.
            F2ScriptCase f2ScriptCase = MemoizedScriptCaseToF2ScriptCase.Apply(Case);
            return f2ScriptCase.Type.GetListType(Case.RecordScopeSpecifier.ListName);
        }
        public F2ScriptEnvironment(ScriptCase f2case, ScriptDossier dossier, ScriptEnumManagement en, ImportedCases importedCases, Func<long, bool, IResult<ScriptCase, string>> caseLoader)
        {
            Case = f2case;
            Dossier = dossier;
            Enum = en;
            ImportedCases = importedCases ?? new ImportedCases();
            // If there is no case or no calculation environment value, empty identifier
            // declarations are used, so GuideIdentifiers and TypeConverter still have an object to
            // read.
            GuideIdentifiers = Case?.CalculationEnvironment.Value?.IdentifierDeclarations ?? new IdentifierDeclarations(null, null);
            // Cases are matched by F2Case.NodeId, so two ScriptCase objects for the same node
            // count as equal here. A null case gets a null key.
            MemoizedScriptCaseToF2ScriptCase = new MemoizedFunction<ScriptCase, F2ScriptCase>(NeutralCaseToF2Script, EqualityComparers.FromValueSelector<ScriptCase>(c => c?.F2Case.NodeId));
            CaseLoader = caseLoader;
        }

        /// <summary>
        /// Copies only the case, dossier, enum, imported cases and loader. The converter args,
        /// record scope and include flags of the ScriptEnvironment are not carried over.
        /// </summary>
        public F2ScriptEnvironment(ScriptEnvironment scriptEnv)
            : this(scriptEnv.Case, scriptEnv.Dossier, scriptEnv.Enum, scriptEnv.ImportedCases, scriptEnv.CaseLoader)
        {
        }
        private F2ScriptCase NeutralCaseToF2Script(ScriptCase c)
        {
            // A null case converts to null rather than to an empty F2ScriptCase.
            if (c == null) return null;
            return new PrivaVia.Cabinet.Server.Scripting.F2Script.Values.F2ScriptCase(c, this);
        }

        public PrivaVia.Cabinet.Server.Scripting.F2Script.Values.F2ScriptCase CreateOrLookupF2ScriptCase(ScriptCase c) => MemoizedScriptCaseToF2ScriptCase.Apply(c);
    }
}
