/*
 * Base class for environments that run script actions against a case. On first use it caches the
 * case's field data and a simple field dictionary. It builds a variable calculation environment
 * after checking read access. ExecuteRuby runs a script through the container's script runner
 * inside an APM span, collects any errors, then calls the derived ReLoad.
 */
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Cabinet.Server.Scripting;
using System.Collections.Generic;
using PrivaVia.APM;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public abstract class ScriptActionEnvironment
	{
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ScriptActionEnvironment));

        public GuideArgs GuideArgs { get; protected set; }

        public AlertAndLogArgs AlertAndLogArgs { get; protected set; }

        /// <summary>
        /// Filled on the first call and returned afterwards. Later calls do not look at their
        /// caseNodeId, so one instance serves one case.
        /// </summary>
        FieldsDataDTO _fieldsData = null;

        public abstract object ReLoad();

        public FieldsDataDTO GetFieldsData(long caseNodeId)
        {
            if (_fieldsData == null)
            {
                var taskGuideFieldsService = new TaskGuideFieldsService();
                var infoFieldsDefinition = taskGuideFieldsService.GetInfoFieldsFromCaseNodeId(caseNodeId);
                _fieldsData = taskGuideFieldsService.GetFieldsData(new GetFieldsDataArgs() { CaseNodeId = caseNodeId }, infoFieldsDefinition, true);
            }
            return _fieldsData;
        }

        /// <summary>
        /// Derived from GetFieldsData, so it shares that cache and its case.
        /// </summary>
        IReadOnlyDictionary<string, object> _fields = null;

        public IReadOnlyDictionary<string, object> GetFields(long caseNodeId)
        {
            if (_fields == null)
            {
                _fields = GetFieldsData(caseNodeId).GetSimpleDataFieldsAndDisplayFields();
            }
            return _fields;
        }

        /// <summary>
        /// Not cached: each call verifies read access and recomputes all variable values.
        /// </summary>
        public VarCalculationEnvironment CreateCalculationEnvironment(long caseNodeId)
        {
            var varingCalculationService = new TaskManagementService();

            var caseService = new CaseService();
            // Read access is verified before any values are computed, and the verified case is
            // what the calculation uses.
            var accessCase = caseService.VerifyAccessToCase(caseNodeId, Case.CaseService.AccessTypeEnum.Read);

            VarCalculationEnvironment varCalculationEnvironment =
                varingCalculationService.GetAllVarValuesWithEnvironment(accessCase, null, null, false, false, true, true, useLock: false);

            return varCalculationEnvironment;
        }

        protected void ExecuteRuby(string rubySource, ScriptLanguageType language,  bool rubyIncludePartyDetails, bool rubyIncludeIdentityReferences, IReadOnlyList<IScriptImportDefinition> rubyImports, RecordScopeSpecifier recordScopeSpecifier, ref F2Dossier dossier, long? caseNodeId, List<string> errors)
        {
            // The runner is resolved from the container on each call.
            IScriptRunner scriptRunner = ObjectContainer.PrivaViaInstance.Resolve<IScriptRunner>();
            // Ruby gets its own span name; every other language is labelled as an F2 script
            // action.
            var apmName = language == ScriptLanguageType.Ruby ? "Ruby script action" : "F2 Script action";
            using (APMGlobal.ExecuteInAPMSpan(apmName, "taskmanagement", ("CaseNodeId", caseNodeId?.ToString()), ("DossierNodeId", dossier?.NodeId.ToString())))
            {
                var result = scriptRunner.RunScript(language, rubySource, rubyIncludePartyDetails, rubyIncludeIdentityReferences, rubyImports, recordScopeSpecifier, dossier, caseNodeId,
                GuideArgs);

                // ReLoad runs whenever a result came back, even one with errors, so derived state
                // reflects what the script changed. A null result skips both the error handling
                // and ReLoad.
                if (result != null)
                {
                    if (result.Errors != null)
                    {
                        // Errors are appended to the caller's list and each is also logged as a
                        // warning.
                        errors.AddRange(result.Errors);
                        foreach (string s in result.Errors)
                            Logger.Warn(s);
                    }
                    ReLoad();
                }
            }
        }
    }
}
