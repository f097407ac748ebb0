/*
 * Builds a runtime task guide from a parsed task guide definition, saves it, runs the item actions
 * tied to a case dossier, and flattens extension record data into dictionaries. CreateTaskGuide
 * collects variants, variables, validators, actions, forms and auto-completers from the guide
 * level and from each record type, and returns them in a TaskGuideWithAdditionalInfo. Save writes
 * such a guide in a fixed order: the guide row comes first so its id can serve as a foreign key,
 * and state validators are created before the processes and actions that share their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PrivaVia.Cabinet.Server.Server.TaskManagement.AppSettings;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.Variants;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using static PrivaVia.Product.F2.Common.TaskManagement.TaskGuideExpressionConversion;
using static PrivaVia.F2.UIRules.Utility.ExpressionComparison;
using PrivaVia.Product.F2.Common.Variants;
using Ramone.Utility;
using static PrivaVia.APM.APMGlobal;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public partial class TaskManagementService
    {
        /// <summary>
        /// Each collection is gathered twice: once from the guide itself and once from every record
        /// type, whose items are tagged with r.Extends. Guide-level items carry null or omit that
        /// owner. The definition's XML blocks and flags are copied through unchanged.
        /// </summary>
        public TaskGuideWithAdditionalInfo CreateTaskGuide(TaskGuideDefinition taskGuideDef)
        {
            // The info fields are parsed before the environment is built, because
            // TaskGuideEnvironment takes the parsed definition.
            InfoFieldsDefinition fieldsDefinition =
                new InfoFieldsSerializer()
                    .Parse(taskGuideDef.InfoFieldsXml.Content);

            // This query is deferred and is not turned into a list here, so each Form is
            // constructed when the sequence is enumerated. Every form receives CurrentUserInfo.
            var forms = taskGuideDef.UsedForms.Forms
                .Select(f => new Form(f.Key, f.Activation,
                    f.IncludeSearchTemplates,
                    f.Documents.ToList(),
                    CurrentUserInfo));

            var usedForms = taskGuideDef.UsedForms;

            // The single env is shared by auto-completer lookup, action creation, process
            // instantiation and display reference resolution. It also sees every guide known to
            // TaskGuideParser.
            ITaskGuideEnvironment env =
                new TaskGuideEnvironment(taskGuideDef, fieldsDefinition, usedForms, TaskGuideParser.AllGuides);

            var autoCompleteDefs = taskGuideDef.GetAutoCompleterDefinitions(env);

            // Auto-completer definitions with a null Url are dropped. This query is also left
            // deferred.
            var autoCompleteItems = autoCompleteDefs.
                Where(acd => acd.Url != null).
                Select(acd => new AutoCompleteItem(acd));

            IEqualityComparer<Variant> variantComparer = EqualityComparers.All(new[]
            {
                EqualityComparers.FromValueSelector<Variant>(v => v.Name),
                NormalizedExpressionComparer<Variant>(v => v.Condition, TaskGuideExpressionConverterSettings)
            });

            // directVariants is null when either Variants or VariantItems is null, and it is
            // passed on to ConcatDefaultEmpty as is.
            var directVariants = taskGuideDef.Variants?.VariantItems?.Select(v => new Variant(v.Name, v.Condition, v.Origin));

            // A record whose VariantItems is null adds nothing. Otherwise each variant uses the
            // constructor that also takes r.Extends.
            var recordVariants =
                taskGuideDef.Types.Records.SelectMany(
                    r => r.VariantItems == null
                            ? Enumerable.Empty<Variant>()
                            : r.VariantItems.Select(v => new Variant(v.Name, r.Extends, v.Condition, v.Origin)));

            // The order is guide-level variants first, then record variants in record order.
            var variants = Enumerable.Empty<Variant>().ConcatDefaultEmpty(directVariants).ConcatDefaultEmpty(recordVariants).ToList();

            // Anonymous variables are de-duplicated with this comparer. It combines a comparison
            // by Name with a comparison of the Value expressions normalized under
            // TaskGuideExpressionConverterSettings.
            IEqualityComparer<Variable> variableComparer = EqualityComparers.All(new[]
            {
                EqualityComparers.FromValueSelector<Variable>(v => v.Name),
                NormalizedExpressionComparer<Variable>(v => v.Value, TaskGuideExpressionConverterSettings)
            });

            // NamedVariables may be null here. AnonymousVariables, NamedValidators,
            // AnonymousValidators and each record's variable and validator lists are dereferenced
            // without a null check. The boolean before Saved marks the variable as anonymous
            // (true) or named (false).
            var directNamedVars = taskGuideDef.NamedVariables?.Select(v => new Variable(v.Name, v.Type, v.Value, v.Title, false, v.Saved));
            var directAnonymousVars = taskGuideDef.AnonymousVariables.Select(v => new Variable(v.Name, v.Type, v.Value, v.Title, true, v.Saved)).Distinct(variableComparer);
            var recordNamedVars = taskGuideDef.Types.Records.SelectMany(r => r.NamedVariables.Select(v => new Variable(v.Name, v.Type, v.Value, v.Title, r.Extends, false, v.Saved)));
            // Distinct runs inside the per-record lambda. Two matching anonymous variables in one
            // record collapse to one, but the same pair spread across two records stays as two
            // entries.
            var recordAnonymousVars = taskGuideDef.Types.Records.SelectMany(r => r.AnonymousVariables.Select(v => new Variable(v.Name, v.Type, v.Value, v.Title, r.Extends, true, v.Saved)).Distinct(variableComparer));

            var variables = Enumerable.Empty<Variable>()
                            .ConcatDefaultEmpty(directNamedVars)
                            .ConcatDefaultEmpty(directAnonymousVars)
                            .ConcatDefaultEmpty(recordNamedVars)
                            .ConcatDefaultEmpty(recordAnonymousVars)
                            .ToList();

            // The (string)null cast selects the named-validator constructor overload. Anonymous
            // validators read AnonymousId.Value, which throws InvalidOperationException when
            // AnonymousId has no value.
            var directNamedValidators = taskGuideDef.NamedValidators.Select(v => new StateValidator(v.Name, v.ErrorMessage, v.Expr, (string)null));
            var directAnonymousValidators = taskGuideDef.AnonymousValidators.Select(v => new StateValidator(v.ErrorMessage, v.Expr, null, v.AnonymousId.Value));
            var recordNamedValidators = taskGuideDef.Types.Records.SelectMany(r => r.NamedValidators.Select(v => new StateValidator(v.Name, v.ErrorMessage, v.Expr, r.Extends)));
            var recordAnonymousValidators = taskGuideDef.Types.Records.SelectMany(r => r.AnonymousValidators.Select(v => new StateValidator(v.ErrorMessage, v.Expr, r.Extends, v.AnonymousId.Value)));

            var stateValidators = Enumerable.Empty<StateValidator>()
                            .ConcatDefaultEmpty(directNamedValidators)
                            .ConcatDefaultEmpty(directAnonymousValidators)
                            .ConcatDefaultEmpty(recordNamedValidators)
                            .ConcatDefaultEmpty(recordAnonymousValidators)
                            .ToList();

            // Record-type actions are listed before guide-level actions. Each action is created
            // with env, its owning type (null at guide level) and true.
            IEnumerable<BaseAction> typeActions = taskGuideDef.Types.Records
                .SelectMany(r => r.Actions == null ? Enumerable.Empty<BaseAction>() : r.Actions.Select(a => a.CreateAction(env, r.Extends, true)));

            IEnumerable<BaseAction> directActions = taskGuideDef.Actions?.Select(a => a.CreateAction(env, null, true));

            var actions = Enumerable.Empty<BaseAction>().ConcatDefaultEmpty(typeActions)
                                                        .ConcatDefaultEmpty(directActions)
                                                        .ToList();

            var process = InstantiateProcessesRecursively(env, taskGuideDef.Process);

            var displayFieldReferences = taskGuideDef.GetDisplayFieldReferences(env);

            // engineVersion is the current engine version at creation time, not a value read from
            // the definition. The two script names become null when Initialization,
            // OnTaskGuideOpened or their TaskGuideScript is missing. LayoutVersion is passed
            // positionally, which C# allows because it sits in its parameter's position.
            return new TaskGuideWithAdditionalInfo
            (
                title: taskGuideDef.Title,
                taskGuideKey: taskGuideDef.Key,
                process: process,
                forms: forms,
                autoCompletes: autoCompleteItems,
                variants: variants,
                variables: variables,
                stateValidators: stateValidators,
                actions: actions,
                visibleReferences: taskGuideDef.GetDisplayVarReferences(env),
                engineVersion: TaskGuideVersion.CurrentVersion,
                headerLayoutXml: taskGuideDef.HeaderLayoutXml,
                bodyLayoutXml: taskGuideDef.BodyLayoutXml,
                sideBarXml: taskGuideDef.SideBarXml,
                infoFieldsXml: taskGuideDef.InfoFieldsXml,
                scriptsXml: taskGuideDef.ScriptsXml,
                searchTemplatesXml: taskGuideDef.SearchTemplatesXml,
                fieldReferences: displayFieldReferences,
                rubyScriptsExpectFieldValuesAsStrings: taskGuideDef.RubyScriptsExpectFieldValuesAsStrings,
                processStepEnumTypeId: taskGuideDef.ProcessStepEnumTypeId,
                versionNumber: taskGuideDef.VersionNumber,
                dataVersion: taskGuideDef.DataVersion,
                lastModified: taskGuideDef.LastModified,
                checksum: taskGuideDef.Checksum,
                initializationTaskGuideScriptName: taskGuideDef.Initialization?.TaskGuideScript?.Name,
                onTaskGuideOpenedTaskGuideScriptName: taskGuideDef.OnTaskGuideOpened?.TaskGuideScript?.Name,
                taskGuideDef.LayoutVersion,
                localize: taskGuideDef.Localize,
                hideTaskCompletion: taskGuideDef.HideTaskCompletion,
                hideProgressBar: taskGuideDef.HideProgressBar,
                tabHeaderText: taskGuideDef.TabHeaderText,
                theme: taskGuideDef.Theme,
                transactionalTaskExecution: taskGuideDef.TransactionalTaskExecution,
                addWritableToReadonly: taskGuideDef.AddWritableToReadOnly,
                textRenderingEngine: taskGuideDef.TextRenderingEngine,
                autoNavigate: taskGuideDef.AutoNavigate
            );
        }

        /// <summary>
        /// The instance is created or updated with the default layout version from the parsing app
        /// settings. The main document type is cast from the NgDP setting's value.
        /// </summary>
        private TaskGuideInstance CreateOrUpdateTaskGuideInstance(long caseNodeId, TaskGuide taskGuide) =>
            new TaskGuideInstanceHandler().CreateOrUpdate(caseNodeId, taskGuide.Id, taskGuide.TaskGuideKey,
                TaskGuideParsingAppSettings.DefaultTaskGuideLayoutVersion,
                (PrivaVia.Product.F2.Common.NgDP.NgDPMainDocumentType)NgDPAppSettings.MainDocument.Value);

        /// <summary>
        /// The XML registrations run before TaskGuideHandler.Save, and taskGuideId is only known
        /// after that call. Variables and variants therefore get their foreign keys set before they
        /// are created.
        /// </summary>
        private void Save(TaskGuideWithAdditionalInfo guide)
        {
            RegisterLayoutsXml(guide);
            RegisterInfoFieldsXml(guide);
            RegisterScriptsXml(guide);
            RegisterSearchTemplatesXml(guide);

            var taskGuideId = TaskGuideHandler.Save(guide);

            foreach (var variable in guide.Variables)
                variable.RegisterForeignKeys(taskGuideId);

            foreach (var variant in guide.Variants)
                variant.RegisterForeignKeys(taskGuideId);

            CreateVariants(guide.Variants);
            CreateVariables(guide.Variables);

            // The anonymous variables and VarNamer are passed to each validator before the
            // validators are created, so a validator can register its reference to an anonymous
            // variable.
            var anonymousVariables = guide.Variables.Where(v => v.IsAnonymous);
            var anonymousVariablesArgs = new AnonymousVariablesArgs(anonymousVariables, VarNamer);

            foreach (var stateValidator in guide.StateValidators)
            {
                stateValidator.RegisterVariableReference(anonymousVariablesArgs);
            }

            CreateStateValidators(guide.StateValidators);
            // stateValidatorsArgs is built after CreateStateValidators. The same instance is then
            // shared by SaveProcessesRecursively and CreateActions.
            var stateValidatorsArgs = new StateValidatorsArgs(guide.StateValidators);

            SaveProcessesRecursively(guide.Process, stateValidatorsArgs);

            foreach (var form in guide.Forms)
            {
                form.RegisterForeignKeys();
                // The id returned for the new form is the foreign key for its documents. A form
                // with null or empty FormDocuments creates no documents.
                var createdFormId = FormHandler.Create(form);

                if (form.FormDocuments != null && form.FormDocuments.Count > 0)
                {
                    foreach (var doc in form.FormDocuments)
                    {
                        doc.RegisterForeignKeys(createdFormId);
                        FormDocumentHandler.Create(doc);
                    }
                }
            }

            TaskGuideHandler.Get(taskGuideId, true);

            // Auto-completes and actions are created last, after forms and processes.
            CreateAutoCompletes(taskGuideId, guide.AutoCompletes);
            CreateActions(guide.Actions, stateValidatorsArgs);
        }


        /// <summary>
        /// The APM span is declared with using, so it is disposed when the method returns. Its tags
        /// record the case node, record, task, action, web push action and ExecuteOn values, with
        /// null for any missing ones.
        /// </summary>
        public ItemActionsResult ExecuteRelatedActionsOnTaskDossier(TaskGuideInstance taskGuideInstance, long? taskId,
            long? action_SourceId, Guid? recordGuid, bool allowEditingCase,
            ExecuteOnActions? executeOnAction, GuideArgs guideArgs, AlertAndLogArgs alertAndLogArgs,
            string webPushActionId = null)
        {
            using var span = ExecuteInAPMSpan("Related item actions / case actions",
            "taskmanagement",
            ("CaseNodeId", taskGuideInstance.CaseNodeId.ToString()),
            ("RecordGuid", recordGuid?.ToString()),
            ("TaskId", taskId?.ToString()),
            ("ActionId", action_SourceId?.ToString()),
            ("WebPushActionId", webPushActionId?.ToString()),
            ("ExecuteOn", executeOnAction?.ToString()));

            // taskId takes precedence, and actions are then fetched as a task guide item's
            // actions. Otherwise action_SourceId is used as a task action source. If both are
            // null, the cast of action_SourceId throws InvalidOperationException.
            List<ItemAction> actions = taskId != null
                ? ItemActionHandler.GetRecursive((long)taskId, ActionSourceType.TaskGuideItem, executeOnAction, webPushActionId)
                : ItemActionHandler.GetRecursive((long)action_SourceId, ActionSourceType.TaskAction, executeOnAction, webPushActionId);

            var createdCases = new List<CreatedCaseDTO>();
            var pendingTaskGuideScripts = new List<PendingTaskGuideScript>();
            var errors = new List<RelatedItemActionErrorsForNodeDTO>();
            var dirtyTasks = new List<string>();
            // ExecuteItemActions fills createdCases, pendingTaskGuideScripts and dirtyTasks in
            // place and returns the errors. When actions is null, all four lists stay empty.
            if (actions != null) errors = ExecuteItemActions(actions, recordGuid, taskGuideInstance, createdCases, pendingTaskGuideScripts, allowEditingCase, rubyArgs: null, guideArgs: guideArgs, alertAndLogArgs: alertAndLogArgs, affectedTasks: dirtyTasks);

            return new ItemActionsResult
            {
                Errors = errors,
                CreatedCases = createdCases,
                TaskGuideScriptActions = pendingTaskGuideScripts,
                HasExecutedAny = (actions != null) ? actions.Any() : false,
                TransactionalTaskExecution = guideArgs.TransactionalTaskExecution,
                DirtyTasks = dirtyTasks
            };

        }

        /// <summary>
        /// Record fields become top-level entries keyed by field name. Each list becomes one entry,
        /// keyed by list name, that holds a list of row dictionaries. Dictionary.Add throws
        /// ArgumentException on a repeated key, for example a list named like a record field. A
        /// null DTO, record or list collection yields fewer entries instead of an error.
        /// </summary>
        private Dictionary<string, object> GetFieldsData(ExtensionRecordDTO extensionRecordDTO)
        {
            var fieldsData = new Dictionary<string, object>();

            if (extensionRecordDTO?.Record?.GetFields() is not null)
            {
                foreach (var f in extensionRecordDTO.Record.GetFields())
                    fieldsData.Add(f.Name, f.Value);
            }

            if (extensionRecordDTO?.Lists is not null)
            {
                foreach (var l in extensionRecordDTO.Lists)
                {
                    var rowsData = new List<Dictionary<string, object>>();
                    foreach (var r in l.Rows)
                    {
                        var rowData = new Dictionary<string, object>();
                        foreach (var rf in r.GetFields())
                            rowData.Add(rf.Name, rf.Value);

                        // A row without its own Counter field gets its Position as a long. For
                        // example, a row at Position 3 gets "Counter" = 3L, while a row that
                        // already has a Counter field keeps its own value.
                        if (!rowData.ContainsKey("Counter")) rowData.Add("Counter", (long)r.Position);
                        // SetRecordId is applied to every row after its fields and Counter have
                        // been filled.
                        VarCalculation.SetRecordId(rowData, r.Id);
                        rowsData.Add(rowData);
                    }
                    fieldsData.Add(l.Name, rowsData);
                }
            }

            return fieldsData;
        }
    }
}
