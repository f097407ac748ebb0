/*
 * Runs a script in the F2 language or Ruby against a case, and optionally its dossier, then writes
 * the script's changes back. The constructor picks the execution engine and wraps a loader for
 * imported cases with DelegateExtensions.Memoize. RunScript builds a ScriptEnvironment, whose
 * case, node id and field definitions are lazy values, and executes the source inside an APM span.
 * On success it calls ApplyResult, which logs the run and updates the dossier, then the main case,
 * then each writable imported case. BuildImportedCases turns import statements into nested cases
 * through TryImportCase and the cached loader, which checks editor locks and write access for
 * writable imports.
 */
using PrivaVia.APM;
using PrivaVia.Cabinet.Server.Log.RubyScriptLog;
using PrivaVia.Cabinet.Server.Scripting.Exceptions;
using PrivaVia.Cabinet.Server.Scripting.F2Script;
using PrivaVia.Cabinet.Server.Scripting.IronRuby;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Castle;
using PrivaVia.Comparison;
using PrivaVia.Either;
using Result = PrivaVia.Either.Result;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Assertion;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;
using PrivaVia.Linq;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Utility;
using PrivaVia.Values;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ScriptEntry
    {
        public const string Dossier_Key = "dossier";
        public const string Case_Key = "f2case";
        public const string Party_Key = "party";
        public const string PartyGroup_Key = "partygroup";
        public const string Enum_Key = "enum";
        public const string InstallationReferences_Key = "installationreferences";
        public const string Assert_Key = "assert";

        private static readonly ILog Logger = LogManager.GetLogger(typeof (ScriptEntry));
        private static readonly IRubyScriptLog ScriptLogger = RubyScriptLogManager.GetLogger();

        /// <summary>
        /// Short alias for localizable messages: a call such as _("Error in field '{0}': {1}",
        /// title, msg) goes through the default file localizer with its format arguments.
        /// </summary>
        static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Each access creates a new service instance, so no CaseService or F2DossierHandler is
        /// kept between calls.
        /// </summary>
        private static CaseService CaseService => new CaseService();
        private static F2DossierHandler F2DossierHandler => new F2DossierHandler();

        /// <summary>
        /// Built in the constructor and also handed to the ScriptEnvironment, so TryImportCase and
        /// the script share the same wrapped loader for a given (node id, writable) pair.
        /// </summary>
        public Func<long, bool, IResult<ScriptCase, string>> CachedImportedCaseLoader { get; }
        public ScriptLanguageType Language { get; }
        public IScriptExecutionService ScriptEngine { get; }
        public ScriptArgs Args { get; }

        /// <summary>
        /// Used only by TryReadAndConvertImportedCase to look for existing editor entries on a case
        /// before it is imported as writable.
        /// </summary>
        private DocumentEditorsService DocumentEditorsService = new DocumentEditorsService();

        public ScriptEntry(ScriptLanguageType language, ScriptArgs args)
        {
            Logger.Debug($"Choosing language: {language}.");
            Language = language;
            Args = args;

            // Any language other than F2 or Ruby throws here, so a constructed ScriptEntry always
            // has an engine; the Ruby engine is resolved from the container by the name
            // "IronRuby", while the F2 engine is created directly.
            switch (language)
            {
                case ScriptLanguageType.F2:
                    ScriptEngine = new F2ScriptExecutionService();
                    break;
                case ScriptLanguageType.Ruby:
                    ScriptEngine = ObjectContainer.Instance.Resolve<IScriptExecutionService>("IronRuby");
                    break;
                default:
                    throw new InvalidOperationException(nameof(language));
            }

            // The lambda captures args, so the loader needs only the node id and the writable
            // flag, and its record scope comes from these same args.
            Func<long, bool, IResult<ScriptCase, string>> f = (nodeId, isWritable) =>
                TryReadAndConvertImportedCase(args, nodeId, isWritable);
            CachedImportedCaseLoader = DelegateExtensions.Memoize(f);
        }

        // ------- RunScript -------
        public ScriptExecutionResult RunScript()
        {
            // Only NonFatalScriptException is turned into an error result; any other exception,
            // including ValidationException from UpdateCase during ApplyResult, propagates to the
            // caller.
            try
            {
                ScriptEnvironment scriptEnv = BuildEnvironment();
                ScriptExecutionResult result;
                using (APMGlobal.ExecuteInAPMSpan("Script engine", "taskmanagement",
                    ("CaseNodeId", scriptEnv.Case.NodeId.ToString()),
                    ("DossierNodeId", scriptEnv.Dossier?.F2Dossier?.NodeId.ToString())))
                {
                    // The span is tagged with the case and dossier node ids; the dossier tag is
                    // null when no dossier was supplied.
                    result = ScriptEngine.Execute(Args.Source, scriptEnv);
                }
                // A failed run is returned without calling ApplyResult, so nothing is written to
                // the dossier or to any case.
                if (!result.Success)
                    return result;
                ApplyResult(Args, result, scriptEnv);
                return result;
            }
            catch (NonFatalScriptException nonFatal)
            {
                return ScriptExecutionResult.Error(nonFatal.Message);
            }
        }

        /// <summary>
        /// Case, node id and field definitions are wrapped in Value.Lazy so each is computed only
        /// when first read; the single fieldDefinitions value is shared by the main case, the enum
        /// management and the import building.
        /// </summary>
        public ScriptEnvironment BuildEnvironment()
        {
            var nodeIdValue = Value.Lazy(() => ChooseCaseNodeId(Args));
            var caseValue = Value.Lazy(() => RetrieveCase(Args));
            var fieldDefinitions = Value.Lazy(() => RetrieveInfoFields(Args));

            var mainCase = BuildMainCase(Args, nodeIdValue, caseValue, fieldDefinitions);

            return new ScriptEnvironment(
                BuildDossier(Args),
                mainCase,
                BuildEnum(fieldDefinitions),
                BuildImportedCases(Args, fieldDefinitions, mainCase),
                Args.ConverterArgs,
                Args.RecordScopeSpecifier,
                Args.IncludeExtendedPartyData,
                Args.IncludeIdentityReferences,
                CachedImportedCaseLoader);
        }

        /// <summary>
        /// An explicit case node id wins over the dossier's: CaseNodeId 42 with a dossier whose
        /// case is 7 gives 42.
        /// </summary>
        public long? ChooseCaseNodeId(ScriptArgs args)
        {
            return args.CaseNodeId ?? args.Dossier.CaseNodeId;
        }

        public F2Case RetrieveCase(ScriptArgs args)
        {
            if (args.Dossier != null)
                Logger.DebugFormat("Executing script on dossier {0}", args.Dossier.NodeId);
            else
                Logger.DebugFormat("Executing script on case {0}", args.CaseNodeId);

            // Two NonFatalScriptException cases: neither a case id nor a dossier was given, or
            // only a dossier was given and it has no case.
            if (!args.CaseNodeId.HasValue && args.Dossier == null)
                throw new NonFatalScriptException("No dossier or case supplied for Ruby script execution.");

            if (!args.CaseNodeId.HasValue && !args.Dossier.CaseNodeId.HasValue)
                throw new NonFatalScriptException("No case supplied for Ruby script execution and no case on supplied dossier.");

            var nodeId = ChooseCaseNodeId(args);
            if (!nodeId.HasValue)
                return null;

            // The case is read with true as the second argument, the same position that carries
            // isWritable when imported cases are read.
            var f2case = CaseService.Read(nodeId.Value, true, false);

            // A null read is reported as missing access, and the exception becomes an error result
            // in RunScript.
            if (f2case == null)
                throw new NonFatalScriptException($"No access to case with node-id {nodeId}.");

            return f2case;
        }

        public InfoFieldsDefinition RetrieveInfoFields(ScriptArgs args)
        {
            // Uses the same choice of node id as ChooseCaseNodeId, so definitions and case come
            // from one case.
            return new TaskGuideFieldsService().GetInfoFieldsFromCaseNodeId(ChooseCaseNodeId(args));
        }

        public ScriptCase BuildMainCase(
            ScriptArgs args,
            IValue<long?> nodeId,
            IValue<F2Case> f2case,
            IValue<InfoFieldsDefinition> fieldDefinitions)
        {
            // The main case passes true and false in the two flag positions, whereas imported
            // cases pass their isWritable flag and true.
            return NeutralScriptValueConverters.CreateCase(nodeId, f2case, true, false, args.RecordScopeSpecifier, fieldDefinitions);
        }

        public ScriptDossier BuildDossier(ScriptArgs args)
        {
            // Scripts without a dossier get a null dossier in the environment.
            if (args.Dossier != null)
                return new ScriptDossier(args.Dossier);

            return null;
        }

        public ScriptEnumManagement BuildEnum(IValue<InfoFieldsDefinition> fieldDefinitions)
        {
            return new ScriptEnumManagement(fieldDefinitions);
        }

        public ScriptAssertion BuildAssert()
        {
            return new ScriptAssertion();
        }

        /// <summary>
        /// Handles three import shapes: with no DataSource the field is read from the main case;
        /// with ImportForType each list property whose items are the record type named by
        /// DataSource is scanned; otherwise DataSource names a list field. An empty FieldName or
        /// ScriptName throws at once, and a null Imports list is treated as empty.
        /// </summary>
        private ImportedCases BuildImportedCases(
            ScriptArgs args,
            IValue<InfoFieldsDefinition> fieldDefinitions,
            ScriptCase mainCase)
        {
            var res = new ImportedCases();
            foreach (var import in args.Imports.DefaultEmpty())
            {
                if (string.IsNullOrEmpty(import.FieldName))
                    throw new NonFatalScriptException("FieldName is empty in script import statement.");

                if (string.IsNullOrEmpty(import.ScriptName))
                    throw new NonFatalScriptException(
                        "ScriptName is empty in script import statement for field '" + import.FieldName + "'.");

                if (import.DataSource == null)
                {
                    // A missing field leaves fieldValue null, which TryImportCase accepts as
                    // success with a null case, so a null nested case is still added for this
                    // import.
                    mainCase.CalculationEnvironment.Value.GlobalCalculationEnvironment.TryGetValue(import.FieldName, out object fieldValue);

                    if (TryImportCase(fieldValue, import, out ScriptCase nestedCase, out string errmsg))
                    {
                        res.AddGlobalImportedCase(import, nestedCase);
                    }
                    else
                    {
                        // Error messages show the field's defined title when the field is known,
                        // otherwise the raw field name.
                        var fieldTitle = fieldDefinitions.Value.FieldLookup.ContainsKey(import.FieldName)
                            ? fieldDefinitions.Value.FieldLookup[import.FieldName].Title
                            : import.FieldName;
                        throw new NonFatalScriptException(_("Error in field '{0}': {1}", fieldTitle, errmsg));
                    }
                }
                else if (import.ImportForType)
                {
                    var f2Case = mainCase.CalculationEnvironment.Value;

                    var declarations = f2Case.IdentifierDeclarations;
                    // Two list types count as equal when their item types are record types with
                    // the same name, so the set keeps one entry per record type and Contains below
                    // matches every list property of that record type.
                    var comparer = EqualityComparers.FromValueSelectorAndEqualityComparer(
                        (ListType l) => l.ItemType,
                        EqualityComparers.FromCastValueSelector<ExpressionType, RecordType>(
                            (RecordType r) => r.Name));
                    var listTypes = declarations.Types
                        .OfType<ListType>()
                        .Where(lt => lt.ItemType is RecordType rt && rt.Name == import.DataSource)
                        .ToHashSet(comparer);

                    var recordTypeProperties = declarations.Properties
                        .Where(p =>
                            p.Type is ListType lt && listTypes.Contains(lt));

                    foreach (var property in recordTypeProperties)
                    {
                        // Only properties whose calculated value is a list of dictionaries are
                        // scanned; other values are skipped without error.
                        if (f2Case.GlobalCalculationEnvironment.TryGetValue(property.Name, out object rtPropertyValue) &&
                            rtPropertyValue is IReadOnlyList<IReadOnlyDictionary<string, object>> data)
                        {
                            foreach (var record in data.DefaultEmpty())
                            {
                                // Records that lack the import field are skipped.
                                if (record.TryGetValue(import.FieldName, out object fieldValue))
                                {
                                    if (TryImportCase(fieldValue, import, out ScriptCase nestedCase, out string errmsg))
                                    {
                                        // Each nested case is keyed by the record's "#RecordId"
                                        // value, cast to Guid, together with the record type
                                        // declared for the DataSource.
                                        res.AddRecordTypeImportedCase((Guid)record["#RecordId"], declarations.GetRecordType(import.DataSource), import,
                                            nestedCase);
                                    }
                                    else
                                    {
                                        // The title is looked up among the record type's members,
                                        // falling back to the raw field name if none matches.
                                        var recordType = fieldDefinitions.Value.GetRecordType(import.DataSource);
                                        var fieldDefinition = recordType.Members
                                            .FirstOrDefault(m => m.Name == import.FieldName);
                                        var fieldTitle = fieldDefinition?.Title ?? import.FieldName;
                                        throw new NonFatalScriptException(_("Error in record field '{0}' in DataSource '{1}': {2}", fieldTitle, import.DataSource, errmsg));
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Here DataSource is a list field name on the main case; if it is absent or
                    // not a list of records, this import adds nothing.
                    if (mainCase.CalculationEnvironment.Value.GlobalCalculationEnvironment.TryGetValue(import.DataSource, out object rlValue) &&
                        rlValue is IReadOnlyList<IReadOnlyDictionary<string, object>> data)
                    {
                        foreach (var record in data ?? new List<IReadOnlyDictionary<string, object>>())
                        {
                            if (record.TryGetValue(import.FieldName, out object fieldValue))
                            {
                                if (TryImportCase(fieldValue, import, out ScriptCase nestedCase, out string errmsg))
                                {
                                    // Nested cases are keyed only by the record's "#RecordId"
                                    // Guid, without a record type.
                                    res.AddRecordImportedCase((Guid)record["#RecordId"], import, nestedCase);
                                }
                                else
                                {
                                    var field = fieldDefinitions.Value.FieldLookup[import.DataSource];
                                    var recordType = fieldDefinitions.Value.GetRecordTypeFromListName(import.DataSource, true);
                                    var fieldDefinition = recordType.Members
                                        .FirstOrDefault(m => m.Name == import.FieldName);
                                    var fieldTitle = fieldDefinition?.Title ?? import.FieldName;
                                    throw new NonFatalScriptException(_("Error in record field '{0}' in DataSource '{1}': {2}", fieldTitle, field.Title, errmsg));
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// A null field value counts as success with a null case and no message. A long is used as
        /// the node id, and a dictionary supplies its "Builtin_CaseId" entry cast to long. Any
        /// other type fails. Example: 123L with a writable import calls the cached loader with
        /// (123, true).
        /// </summary>
        private bool TryImportCase(
            object fieldValue,
            IScriptImportDefinition import,
            out ScriptCase importedCase, 
            out string errorMessage)
        {
            var success = true;
            errorMessage = null;
            importedCase = null;

            if (fieldValue != null)
            {
                long? caseNodeId = null;
                if (fieldValue is long caseNodeIdValue) caseNodeId = caseNodeIdValue;
                else if (fieldValue is IReadOnlyDictionary<string, object> caseNodeIdDict) caseNodeId = (long)caseNodeIdDict["Builtin_CaseId"];

                if (caseNodeId.HasValue)
                {
                    var loadResult = CachedImportedCaseLoader(caseNodeId.Value, import.IsWritable);
                    if (loadResult.IsSuccess)
                    {
                        importedCase = loadResult.SuccessResult;
                        success = true;
                    }
                    else
                    {
                        errorMessage = loadResult.FailureResult;
                        success = false;
                    }
                }
                else
                {
                    success = false;
                    errorMessage = $"Value of field is not of type 'long' (was: '{fieldValue?.GetType()}')";
                }
            }

            return success;
        }

        /// <summary>
        /// For a writable import, an existing editor entry under the case-info key or the "doc-"
        /// key returns a failure naming the user and start time, reading the case only to show its
        /// number. Then write access is verified; lock and access-denied exceptions become failure
        /// messages, while other exceptions propagate.
        /// </summary>
        private IResult<ScriptCase, string> TryReadAndConvertImportedCase(ScriptArgs args, long nodeId, bool isWritable)
        {
            // The read is deferred, so no case is loaded unless a lock message or the conversion
            // below needs it.
            IValue<F2Case> f2CaseValue = Value.Lazy(() => CaseService.Read(nodeId, isWritable, false));
            if (isWritable)
            {
                var editorInfoKey = ExtensionConstants.CreateCaseInfoEditorKey(nodeId);
                var documentEditorKey = "doc-" + nodeId;
                var existingEditorInfo = DocumentEditorsService.GetDocumentEditorsKey(editorInfoKey).FirstOrDefault();
                var existingDocumentEditor = DocumentEditorsService.GetDocumentEditorsKey(documentEditorKey).FirstOrDefault();
                if (existingEditorInfo != null)
                {
                    return Result.Failure<ScriptCase, string>(_("The case '{0}' cannot be updated because it has been locked by {1} at {2}.", f2CaseValue.Value.F2CaseNumber, existingEditorInfo.UserName, existingEditorInfo.StartTime));
                }
                if (existingDocumentEditor != null)
                {
                    return Result.Failure<ScriptCase, string>(_("The case '{0}' cannot be updated because it has been locked by {1} at {2}.", f2CaseValue.Value.F2CaseNumber, existingDocumentEditor.UserName, existingDocumentEditor.StartTime));
                }

                try
                {
                    CaseService.VerifyAccessToCase(nodeId, CaseService.AccessTypeEnum.Write, true, true);
                }
                catch (ObjectLockedException lockedException)
                {
                    return Result.Failure<ScriptCase, string>(lockedException.Message);
                }
                catch (AccessDeniedException accessDeniedException)
                {
                    return Result.Failure<ScriptCase, string>(accessDeniedException.Message);
                }
            }

            // A case that reads as null still gives a success result, with a null ScriptCase.
            var importedCase = f2CaseValue.Value == null
                ? null
                : NeutralScriptValueConverters.CreateCase(
                    Value.Strict<long?>(nodeId),
                    f2CaseValue,
                    isWritable,
                    true,
                    args.RecordScopeSpecifier,
                    null);

            return Result.Success<ScriptCase, string>(importedCase);
        }

        /// <summary>
        /// The set is shared by the main case and all imported updates, so a case that is both the
        /// main case and a writable import is written only once. The order is dossier, main case,
        /// then imported cases.
        /// </summary>
        public void ApplyResult(ScriptArgs args, ScriptExecutionResult result, ScriptEnvironment scriptEnv)
        {
            var updatedCaseNodeIds = new HashSet<long>();
            if (result.Success)
            {
                // Script logging happens only when the setting is on, and any custom output is
                // logged before the execution line.
                if (RubyAppSettings.EnableRubyScriptLog.Value)
                {
                    if(!result.CustomLogOutput.IsNullOrEmpty())
                        ScriptLogger.Info(GetCaseInfoForLog(scriptEnv.Case.F2Case, args.CaseNodeId), "Custom logging:\n" + result.CustomLogOutput);

                    ScriptLogger.Info(GetCaseInfoForLog(scriptEnv.Case.F2Case, args.CaseNodeId), $"Execution success. Output: {result.Output ?? "<empty>"}");
                }

                var dossierResult = result.Dossier;

                if (args.Dossier != null)
                {
                    dossierResult = result.Dossier;
                }

                var caseResult = result.Case;

                if (args.Dossier != null)
                {
                    // Open-case requests are handled only when a dossier was supplied, before the
                    // dossier itself is updated.
                    var newCase = NeutralScriptValueConverters.HandleOpenCaseRequest(scriptEnv.Case.F2Case, caseResult, result);
                    using (APMGlobal.ExecuteInAPMSpan("Update dossier after script", "taskmanagement",
                        ("CaseNodeId", scriptEnv.Case.NodeId.ToString()),
                        ("DossierNodeId", args.Dossier.NodeId.ToString())))
                    {
                        NeutralScriptValueConverters.UpdateDossier(args.Dossier, dossierResult, result);
                        var senderDossier = F2DossierHandler.Read(args.Dossier.NodeId, false);
                    }
                }

                using (APMGlobal.ExecuteInAPMSpan("Update case after script", "taskmanagement",
                    ("CaseNodeId", scriptEnv.Case.NodeId.ToString())))
                {
                    UpdateCase(caseResult, result, updatedCaseNodeIds, args);
                }

                using (APMGlobal.ExecuteInAPMSpan("Update imported cases after script", "taskmanagement",
                    ("CaseNodeId", scriptEnv.Case.NodeId.ToString())))
                {
                    foreach (var caseResultToUpdate in result.ImportedWritableCases.DefaultEmpty())
                        UpdateCase(caseResultToUpdate, result, updatedCaseNodeIds, args);
                }
            }
            else
            {
                // The errors are joined one per line under a localized heading: errors "a" and "b"
                // give the heading, then "a", then "b" on new lines.
                string message = result.Errors.Aggregate(_("Execution failed with an error:"), (m, next) => m + "\n" + next);
                if (RubyAppSettings.EnableRubyScriptLog.Value)
                {
                    if (!result.CustomLogOutput.IsNullOrEmpty())
                        ScriptLogger.Info(GetCaseInfoForLog(scriptEnv.Case.F2Case, args.CaseNodeId), "Custom logging:\n" + result.CustomLogOutput);

                    ScriptLogger.Error(GetCaseInfoForLog(scriptEnv.Case.F2Case, args.CaseNodeId), message);
                }
            }
        }

        /// <summary>
        /// Skips a case whose id was already handled; otherwise it reads the case as writable and
        /// applies the script's result. When result.Success is false, it logs and throws
        /// ValidationException with the joined errors.
        /// </summary>
        private static void UpdateCase(ICaseResult caseResult, ScriptExecutionResult result, HashSet<long> updatedCaseNodeIds, ScriptArgs args)
        {
            if (updatedCaseNodeIds.Contains(caseResult.Id))
                return;

            // The id is recorded before the read and update, so a later duplicate is skipped even
            // if this update throws.
            updatedCaseNodeIds.Add(caseResult.Id);

            var f2Case = CaseService.Read(caseResult.Id, true, false);
            NeutralScriptValueConverters.UpdateCase(f2Case, caseResult, args.ConverterArgs, result);

            if (!result.Success)
            {
                var message = result.Errors.Aggregate(_("Execution failed with an error:"), (m, next) => m + "\n" + next);
                if (RubyAppSettings.EnableRubyScriptLog.Value)
                {
                    if (!result.CustomLogOutput.IsNullOrEmpty())
                        ScriptLogger.Info(GetCaseInfoForLog(f2Case, caseResult.Id), "Custom logging:\n" + result.CustomLogOutput);

                    ScriptLogger.Error(GetCaseInfoForLog(f2Case, caseResult.Id), message);
                }

                throw new ValidationException(message);
            }
        }

        public static string GetCaseInfoForLog(F2Case c, long? caseNodeId)
        {
            // A null case gives only the id, for example "Unknown case with NodeId 5"; a null id
            // leaves that part empty.
            return c != null ? (c.Title + " with case number " + c.F2CaseNumber + " and task guide " +  c.TaskGuideTitle) : "Unknown case with NodeId " + caseNodeId;
        }
    }
}
