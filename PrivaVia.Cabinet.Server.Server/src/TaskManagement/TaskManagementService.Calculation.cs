/*
 * Builds the environment for evaluating task guide variables on a case and runs that evaluation.
 * GetAllVarValuesWithEnvironment gets fields data, identifier declarations, a global value
 * environment and a variable ordering. It then creates variable scope instances, calculates all
 * values into them, and can add extended identifier data. GetCalculationEnvironment assembles the
 * declarations and global environment from field data, group states and optional overriding
 * values. HandleDynamicIdentifiers then declares extra properties for names that variant
 * expressions use but nothing else declares. One errors list is passed through these steps, and
 * LogCalculationErrors logs it at the end.
 */
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Linq.Framework;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Product.F2.Common.Variants;
using CuttingEdge.Conditions;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TaskGuideFieldsService = PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields.TaskGuideFieldsService;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public partial class TaskManagementService
    {
        /// <summary>
        /// Maps each group key of the guide to its active state, taking the stored instance value
        /// when one exists and the group's default otherwise. For example, group "A" with default
        /// true but stored as false gives false, and a group with no stored instance gives its
        /// default.
        /// </summary>
        public Dictionary<string, object> GetGroupsData(long taskGuideInstanceId, long taskGuideId)
        {
            Dictionary<string, object> groups = new Dictionary<string, object>();
            IEnumerable<GroupDeclaration> guideGroups = GroupDeclarationHandler.GetGroupsForTaskGuide(taskGuideId);
            // The stored group instances are only loaded when the guide declares at least one
            // group.
            IReadOnlyDictionary<string, GroupInstance> currentGroups = guideGroups.Any() ? GroupInstanceHandler.GetFromTaskGuideInstance(taskGuideInstanceId) : new Dictionary<string, GroupInstance>();

            foreach (GroupDeclaration group in guideGroups)
            {
                groups[group.Key] = currentGroups.ContainsKey(group.Key) ? currentGroups[group.Key].Active : group.DefaultActive;
            }

            return groups;
        }

        /// <summary>
        /// Logs the errors as warnings, capped at the first 25, then one summary line for the rest.
        /// For example, 30 errors give 25 warning lines plus "Skipped logging of 5 additional
        /// messages". A null or empty list logs nothing.
        /// </summary>
        public void LogCalculationErrors(List<string> errors)
        {
            if (errors == null || errors.Count == 0)
            {
                return;
            }

            int numToLog = Math.Min(25, errors.Count);
            foreach (string error in errors.GetRange(0, numToLog))
            {
                Logger.WarnFormat("Error during calculation: {0}", error);
            }

            if (errors.Count > numToLog)
            {
                Logger.WarnFormat("Skipped logging of {0} additional messages", errors.Count - numToLog);
            }
        }

        /// <summary>
        /// Debug-logs the result of CalculateVariantStrings. The empty key is the global scope, and
        /// its strings are logged only when it holds exactly one scope. Any other key is logged per
        /// item index, as in "Adding variant: Rows[2].V1".
        /// </summary>
        private void LogVariantStrings(Dictionary<string, IReadOnlyList<IReadOnlyList<string>>> variants)
        {
            if (variants == null)
            {
                return;
            }

            Logger.Debug("Calculated variant strings:");
            foreach (string varName in variants.Keys)
            {
                IReadOnlyList<IReadOnlyList<string>> variantStrings = variants[varName];
                // The empty-string key marks the global scope, which is expected to hold a single
                // scope instance.
                if (varName == string.Empty)
                {
                    if (variantStrings != null && variantStrings.Count == 1)
                    {
                        IReadOnlyList<string> globalVariantStrings = variantStrings[0];
                        foreach (string variantString in globalVariantStrings)
                        {
                            Logger.Debug("Adding variant: " + variantString);
                        }
                    }

                    continue;
                }

                if (variantStrings != null)
                {
                    for (int i = 0; i < variantStrings.Count; ++i)
                    {
                        IEnumerable<string> listVarVariantStrings = variantStrings[i];
                        foreach (string variantString in listVarVariantStrings)
                        {
                            Logger.Debug($"Adding variant: {varName}[{i}].{variantString}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects identifiers used by variant expressions that nothing known declares. Each one
        /// is declared as a string property, and its value is copied from extracted case data into
        /// the global environment, or null when the case data lacks it. Variants are grouped by
        /// record type, so each expression is checked against the declarations of the scope it runs
        /// in.
        /// </summary>
        private void HandleDynamicIdentifiers(F2Case f2case, IEnumerable<VarDTO> varDTOs, IIdentifierDeclarations identifierDeclarations, IReadOnlyCollection<string> enumerationTypesLookup, InfoFieldsDefinition infoFields, Dictionary<string, object> globalCalculationEnvironment, Func<string, List<Identifier>> dependencyCalculator)
        {
            HashSet<string> allFields = new HashSet<string>();
            IEnumerable<IGrouping<string, VarDTO>> relevantVarTypes = varDTOs.Where(varDTO => varDTO.IsVariant)
                .GroupBy(varDTO => varDTO.RecordType);

            foreach (IGrouping<string, VarDTO> group in relevantVarTypes)
            {
                string recordTypeName = group.Key;
                IIdentifierDeclarations decls;
                if (recordTypeName == null)
                {
                    // A null record type means a global variant, checked against the global
                    // declarations as they are.
                    decls = identifierDeclarations;
                }
                else
                {
                    // A variant on a record type is checked against declarations promoted from the
                    // list type whose item type is that record. The record type is compared by
                    // reference.
                    RecordType recordType = ((IIdentifierDeclarationLookup)identifierDeclarations).GetRecordType(recordTypeName);
                    ListType listType = ((IIdentifierDeclarationLookup)identifierDeclarations).Types.FirstOrDefault(t => t is ListType ltC && ltC.ItemType == recordType) as ListType;
                    decls = VarScopeInstance.PromoteRecordToIdentifierDeclarations(identifierDeclarations, listType);
                }
                foreach (VarDTO varDTO in group)
                {
                    List<Identifier> dependencies = dependencyCalculator(varDTO.Value);
                    // Excluded are member accesses, enumeration type names, "Parent", and names
                    // that the scope already declares as property or variable. Only the remaining
                    // ids are treated as fields.
                    HashSet<string> fieldIdentifiers = dependencies
                        .Where(depIdentifier => !(depIdentifier is MemberIdentifier) && !enumerationTypesLookup.Contains(depIdentifier.Id) && depIdentifier.Id != "Parent" && !decls.IsProperty(depIdentifier.Id) && !decls.IsVariable(depIdentifier.Id))
                        .Select(depIdentifier => depIdentifier.Id)
                        .ToHashSet();

                    // The union removes duplicates when several variants use the same field.
                    allFields.UnionWith(fieldIdentifiers);
                }
            }
            // Case data is only extracted when at least one dynamic identifier was found.
            if (allFields.Any())
            {
                Hashtable caseData = new CaseMergeDataExtractor()
                    .ExtractCaseData(f2case, false, false, true, false, preloadedInfoFields: infoFields);
                foreach (string fieldId in allFields)
                {
                    // The property is declared on the global declarations even when it was found
                    // in a record-scoped variant. A field used inside a list variant therefore
                    // becomes a global identifier.
                    identifierDeclarations.DeclareProperty(new Property(fieldId, ExpressionType.StringType, false));
                    globalCalculationEnvironment[fieldId] = caseData.ContainsKey(fieldId) ? caseData[fieldId] : null;
                }
            }
        }

        /// <summary>
        /// Get the variable values, preferably in cached form if it exists.
        /// </summary>
        /// <param name="f2case">The case the task guide instance relates to.</param>
        /// <param name="newRecord">A first ExtensionRecord to be added. If null, no record is added.</param>
        /// <param name="initialScope">Custom scope items. If null, nothing is added.</param>
        /// <param name="excludeVarValues">True if the variable values should be excluded from the response, false if not.</param>
        /// <param name="includeSearchTemplateData">True if search template data including decode-results should be with the response. Note that this means that any edit in the search template field will not be include in the response.</param>
        public VarCalculationEnvironment GetAllVarValuesWithEnvironment(
            F2Case f2case,
            ExtensionRecord newRecord,
            Dictionary<string, object> initialScope,
            bool excludeVarValues,
            bool includeLayout,
            bool includeAnonymousVariables,
            bool includeSearchTemplateData,
            bool useLock,
            IReadOnlyList<VarDTO> varDTOs = null,
            ExtensionRecordDTO extensionRecordDTO = null)

        {
            // Resolves the task guide instance from the case node, then its guide and info fields.
            // It delegates with includeExtendedIdentifierData set to false.
            TaskGuideInstance taskGuideInstance = new TaskGuideInstanceHandler().GetFromCaseNodeId(f2case.NodeId,true);
            TaskGuide taskGuide         = new TaskGuideHandler().Get(taskGuideInstance.TaskGuideId);
            InfoFieldsDefinition infoFields = TaskGuideFieldsService.GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);
            return GetAllVarValuesWithEnvironment(f2case, taskGuideInstance.Id, taskGuide, newRecord, initialScope, excludeVarValues, includeLayout, includeAnonymousVariables, includeSearchTemplateData, false, infoFields, useLock, varDTOs, extensionRecordDTO);
        }
        public VarCalculationEnvironment GetAllVarValuesWithEnvironment(
            F2Case f2case,
            long taskGuideInstanceId,
            TaskGuide guide,
            ExtensionRecord newRecord,
            Dictionary<string, object> initialScope,
            bool excludeVarValues,
            bool includeLayout,
            bool includeAnonymousVariables,
            bool includeSearchTemplateData,
            bool includeExtendedIdentifierData,
            InfoFieldsDefinition infoFields,
            bool useLock,
            IReadOnlyList<VarDTO> varDTOs = null,
            ExtensionRecordDTO extensionRecordDTO = null)
        {
            // A null infoFields fails here before any data is loaded.
            Condition.Requires(infoFields, nameof(infoFields)).IsNotNull();
            List<string> errors = new List<string>();
            // Fills the calculation environment through the fields service, which receives this
            // service instance. Errors found along the way are appended to the shared list logged
            // below.
            TaskGuideFieldsService.GetFieldsDataWithSearchTemplateResults(
                f2case,
                taskGuideInstanceId,
                this,
                guide,
                out bool allowVarIdentifiersInVars,
                out FieldsDataDTO fieldsDataDTO,
                out IIdentifierDeclarations identifierDeclarations,
                out Dictionary<string, object> globalCalculationEnvironment,
                out VarOrdering varOrdering,
                errors,
                newRecord,
                initialScope,
                excludeVarValues,
                includeSearchTemplateData,
                includeLayout,
                infoFields,
                useLock,
                extensionRecordDTO);
            // Variable DTOs passed in by the caller are used as given, even when excludeVarValues
            // is true. Otherwise they are loaded only when values are wanted, and an empty list is
            // used when they are excluded.
            if (varDTOs == null)
            {
                varDTOs = !excludeVarValues ? GetVarDTOs(guide.Id) : new List<VarDTO>();
            }

            // Scope instances are keyed by scope name, and the empty key holds the global scope
            // used below.
            Dictionary<string, List<IVarScopeInstance>> evaluationEnvironment = VarScopeInstance.CreateVarScopeInstances(varDTOs, identifierDeclarations, VarExprParser, globalCalculationEnvironment);
            TaskManagementReferenceTypes referenceTypes = GetReferenceTypesWithForms(guide.UsedFormKeys, f2case);
            // Calculation writes the values into the scope instances of evaluationEnvironment,
            // which are returned afterwards. Errors are added to the same list.
            VarCalculation.CalculateAllVarValues(evaluationEnvironment, varOrdering, globalCalculationEnvironment, referenceTypes, allowVarIdentifiersInVars, includeAnonymousVariables, errors);
            IReadOnlyDictionary<string, object> extendedIdentifiers = null;
            if (includeExtendedIdentifierData)
            {
                // Extended identifiers start from the simple data fields and display fields.
                extendedIdentifiers = fieldsDataDTO.GetSimpleDataFieldsAndDisplayFields();
                if (evaluationEnvironment.TryGetValue(string.Empty, out List<IVarScopeInstance> globalVarScopes))
                {
                    // When a global scope exists, the first global scope instance is turned into
                    // name/value pairs, with enumeration titles added. These are combined with the
                    // field data in one stacked dictionary.
                    extendedIdentifiers = new BinaryStackDictionary<string, object>(extendedIdentifiers, globalVarScopes[0].SelectMany(kvp => TransformFieldOrVar(kvp.Key, kvp.Value.Value, identifierDeclarations)).ToDictionary());
                }
            }
            LogCalculationErrors(errors);

            return new VarCalculationEnvironment(evaluationEnvironment, allowVarIdentifiersInVars, fieldsDataDTO, infoFields, identifierDeclarations, varDTOs, globalCalculationEnvironment, extendedIdentifiers);
        }

        /// <summary>
        /// Always yields the pair itself. For an identifier of enumeration type whose value matches
        /// an item, it also yields a "_title" entry. For example, var "Status" with value 2 and an
        /// item (2, "Open") yields ("Status", 2) and ("Status_title", "Open").
        /// </summary>
        private IEnumerable<(string, object)> TransformFieldOrVar(string name, object value, IIdentifierDeclarations identifiers)
        {
            yield return (name, value);
            if (identifiers.IsIdentifier(name))
            {
                IdentifierDefinition id = identifiers.GetIdentifier(name);
                if (id.Type is EnumerationType enumType)
                {
                    // Object.Equals compares the boxed values by value, so an int value matches an
                    // int item value. With no match, only the plain pair is returned.
                    EnumerationItem enumItem = enumType.Items.FirstOrDefault(i => Equals(i.Value, value));
                    if (enumItem != null)
                    {
                        yield return (name + "_title", enumItem.Title);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is loaded or calculated until Value is read, including the lazy extension record
        /// DTO. The default Lazy mode runs the factory once even with concurrent readers.
        /// </summary>
        public Lazy<VarCalculationEnvironment> GetLazyVarCalculationEnvironment(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, bool useLock = false, bool includeLayout = false, Lazy<ExtensionRecordDTO> lazyExtensionRecordDTO = null, F2Case f2case = null)
        {
            return new Lazy<VarCalculationEnvironment>(() => CreateVarCalculationEnvironment(taskGuideInstance, infoFields, useLock, includeLayout, lazyExtensionRecordDTO?.Value, f2case));
        }

        private VarCalculationEnvironment CreateVarCalculationEnvironment(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, bool useLock, bool includeLayout, ExtensionRecordDTO extensionRecordDTO = null, F2Case f2case = null)
        {
            // Read access to the case is verified only when no case object was supplied.
            f2case ??= new CaseService().VerifyAccessToCase(taskGuideInstance.CaseNodeId, CaseService.AccessTypeEnum.Read);
            TaskGuide taskGuide = new TaskGuideHandler().Get(taskGuideInstance.TaskGuideId);
            // Uses a new service instance with no new record and no initial scope. Variable
            // values, anonymous variables, search template data and extended identifier data are
            // all included.
            return new TaskManagementService().GetAllVarValuesWithEnvironment(
                f2case, 
                taskGuideInstance.Id,
                taskGuide,
                null, 
                null, 
                false, 
                includeLayout, 
                true, 
                true, 
                true, 
                infoFields, 
                useLock, 
                extensionRecordDTO: extensionRecordDTO);
        }

        /// <summary>
        /// Turns calculated scopes into variant names. The first step gives each scope key a list
        /// with one entry per scope instance, holding the names of its true variants. List
        /// variables of the global scope are then replaced by one entry per list item, holding the
        /// record variants that are true for that item.
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> CalculateVariantStrings(Dictionary<string, List<IVarScopeInstance>> varInstances, IIdentifierDeclarations identifiers, IReadOnlyList<VarDTO> varDTOs)
        {
            Dictionary<string, IReadOnlyList<IReadOnlyList<string>>> result =
                varInstances.ToDictionary(kvp => kvp.Key,
                    kvp => (IReadOnlyList<IReadOnlyList<string>>)kvp.Value.Select(varScope => varScope.GetTrueVariantStrings().ToList().AsReadOnly()).ToList().AsReadOnly());

            if (identifiers != null && varDTOs != null)
            {
                // Groups the record-scoped variants by record type name, so each list variable can
                // find the variants that apply to its items.
                Dictionary<string, List<VarDTO>> listVarMapping = varDTOs.Where(v=> v.RecordType != null && v.IsVariant).GroupBy(v=> v.RecordType).ToDictionary(g => g.Key, g => g.Select(v => v).ToList());
                // A global scope entry must be present when identifiers and DTOs are given,
                // because the indexer throws KeyNotFoundException otherwise.
                foreach (IVarScopeInstance varScopeInstance in varInstances[string.Empty])
                {
                    foreach (VarInstance varInstance in varScopeInstance.Values)
                    {
                        // Only variables whose value is a List<object> are handled, and each item
                        // is expected to be a dictionary of record member names to values.
                        if (varInstance.Value is List<Object> values)
                        {
                            // The list type's item type is cast to RecordType, so list variables
                            // are assumed to hold records.
                            RecordType recordType = (RecordType)identifiers.GetListType(varInstance.Var.Type).ItemType;
                            if (listVarMapping.TryGetValue(recordType.Name, out List<VarDTO> listVarDTOs))
                            {
                                List<List<string>> variants = new List<List<string>>();
                                foreach (Dictionary<string, object> value in values)
                                {
                                    List<string> variant = new List<string>();
                                    foreach (VarDTO listVarDto in listVarDTOs)
                                    {
                                        // A variant counts only when its value is the bool true;
                                        // missing or non-bool values are skipped. For example,
                                        // items {V1: true, V2: false} and {V1: false} give
                                        // [["V1"], []].
                                        if (value.TryGetValue(listVarDto.Name, out object valueObject) && valueObject is bool variantValue && variantValue)
                                        {
                                            variant.Add(listVarDto.Name);
                                        }
                                    }
                                    variants.Add(variant);
                                }

                                // Overwrites any entry with the same variable name from the first
                                // step.
                                result[varInstance.Var.Name] = variants;
                            }
                        }
                    }
                }
            }

            LogVariantStrings(result);

            return result;
        }

        /// <summary>
        /// Gets all the data needed to calculate variable values and optionally does the calculation.
        /// </summary>
        /// <param name="f2case">The case the task guide instance relates to.</param>
        /// <param name="taskGuideInstanceId">The ID of the current task guide.</param>
        /// <param name="guide">The task guide that the current task guide instance is an instance of.</param>
        /// <param name="allowVarIdentifiersInVars">Determines whether variable identifiers are converted to their keys when used in the expression environment</param>
        /// <param name="fieldsDataDTO">Output field data</param>
        /// <param name="identifierDeclarations">Output contextual environment</param>
        /// <param name="globalCalculationEnvironment">Output global identifier environment</param>
        /// <param name="varOrdering">Output var ordering</param>
        /// <param name="errors">Output errors</param>
        /// <param name="excludeVarValues">True if the variable values should be included in the environment, false if not.</param>
        /// <param name="infoFields">Infofields to include when using fields</param>
        /// <param name="useLock">Whether or not the call should wait for the task lock.</param>
        /// <param name="newRecord">An extension record to override field values with, used to evaluate expected values. Must be null if not to be used</param>
        /// <param name="initialScope">A scope to apply initially on top of the environment. Must be null if not to be used</param>
        public void GetCalculationEnvironment(
           F2Case f2case,
           long taskGuideInstanceId,
           TaskGuide guide,
           out bool allowVarIdentifiersInVars,
           out FieldsDataDTO fieldsDataDTO,
           out IIdentifierDeclarations identifierDeclarations,
           out Dictionary<string, object> globalCalculationEnvironment,
           out VarOrdering varOrdering,
           List<string> errors,
           bool excludeVarValues,
           InfoFieldsDefinition infoFields,
           bool useLock,
           ExtensionRecord newRecord = null,
           Dictionary<string, object> initialScope = null,
           ExtensionRecordDTO extensionRecordDTO = null)
        {
            // The guide's engine version decides whether variant identifiers may be used inside
            // variants.
            allowVarIdentifiersInVars = TaskGuideVersion.SupportsFeature(guide.EngineVersion,
                TaskGuideVersion.FeatureType.AllowVariantIdentifiersInVariants);
            fieldsDataDTO = TaskGuideFieldsService.GetFieldsData(
                new GetFieldsDataArgs { CaseNodeId = f2case.NodeId },
                infoFields,
                useLock,
                guide,
                f2case,
                extensionRecordDTO);
            // Delegates to the overload taking nullable ids, passing the guide id and the guide's
            // used form keys.
            GetCalculationEnvironment(
                f2case,
                taskGuideInstanceId,
                guide.Id,
                allowVarIdentifiersInVars,
                fieldsDataDTO,
                out identifierDeclarations,
                out globalCalculationEnvironment,
                out varOrdering,
                errors,
                excludeVarValues,
                guide.UsedFormKeys,
                infoFields,
                newRecord,
                initialScope
                );
        }

        /// <summary>
        /// Reference types depend on the form keys, the case and an application setting for
        /// progress code external ids.
        /// </summary>
        public TaskManagementReferenceTypes GetReferenceTypesWithForms(IEnumerable<string> keys, F2Case f2Case)
        {
            return new TaskManagementReferenceTypes(
                keys,
                f2Case, TaskManagementAppSettings.UseProgressCodeExternalIdAsDefault);
        }

        /// <summary>
        /// Without a guide id no variable DTOs or groups are used. Without an instance id no groups
        /// are used, though variables still are.
        /// </summary>
        public void GetCalculationEnvironment(
            F2Case f2case,
            long? taskGuideInstanceId,
            long? guideId,
            bool allowVarIdentifiersInVars,
            IFieldDefinitions fieldsDataDTO,
            out IIdentifierDeclarations identifierDeclarations,
            out Dictionary<string, object> globalCalculationEnvironment,
            out VarOrdering varOrdering,
            List<string> errors,
            bool excludeVarValues,
            IEnumerable<string> formKeys,
            InfoFieldsDefinition infoFields,
            ExtensionRecord newRecord = null,
            Dictionary<string, object> initialScope = null)
        {
            // Excluding values leaves no variable DTOs, so no variable identifiers are declared or
            // ordered.
            IEnumerable<VarDTO> relevantVarDTOs = !excludeVarValues && guideId != null ? GetVarDTOs(guideId.Value) : Enumerable.Empty<VarDTO>();
            Dictionary<string, object> groupData = guideId != null && taskGuideInstanceId != null ? GetGroupsData(taskGuideInstanceId.Value, guideId.Value) : new Dictionary<string, object>();
            IReadOnlyCollection<string> groupIds = groupData.Keys;
            TaskManagementReferenceTypes referenceTypes = GetReferenceTypesWithForms(formKeys, f2case);
            // Declarations are created first because HandleDynamicIdentifiers adds properties to
            // this same object later.
            identifierDeclarations = VarCalculation.CreateIdentifierDeclarations(fieldsDataDTO, relevantVarDTOs, groupIds, false, referenceTypes, allowVarIdentifiersInVars);
            // Case data starts from the field data. New record fields then overwrite it, and the
            // initial scope overwrites both. For example, Amount 10 in the case, 12 in the new
            // record and 15 in the initial scope ends as 15.
            Dictionary<string, object> caseData = GetFieldsData(fieldsDataDTO.Data);
            if (newRecord != null)
            {
                foreach (ExtensionField newField in newRecord.GetFields())
                {
                    caseData[newField.Name] = newField.Value;
                }
            }
            if (initialScope != null)
            {
                foreach (KeyValuePair<string, object> initialScopeField in initialScope)
                {
                    caseData[initialScopeField.Key] = initialScopeField.Value;
                }
            }
            // Runs after both overlays, so it works on the overridden values.
            ExpandCaseFields(fieldsDataDTO, caseData);
            // The environment returned is cast to Dictionary, which the out parameter and later
            // writes rely on.
            globalCalculationEnvironment = (Dictionary<string, object>)VarCalculation.GetGlobalCalculationEnvironment(f2case, identifierDeclarations, caseData, groupData, referenceTypes, errors);
            HashSet<string> enumerationTypesLookup = fieldsDataDTO.Enumerations.Select(e => e.Name).ToHashSet();
            Dictionary<string, IEnumerable<string>> recordTypeName2ListFieldNamesMapping = PrivaVia.Product.F2.Common.TaskManagement.FieldsDataDTO.GetRecordTypeName2ListFieldNamesMapping(fieldsDataDTO);
            // Dynamic identifiers are handled before the ordering is built, so the ordering
            // receives declarations that already include the added properties.
            HandleDynamicIdentifiers(f2case, relevantVarDTOs, identifierDeclarations, enumerationTypesLookup, infoFields, globalCalculationEnvironment, PlainDependencyCalculator);
            varOrdering = new VarOrdering(relevantVarDTOs, PlainDependencyCalculator, identifierDeclarations, recordTypeName2ListFieldNamesMapping);
        }
    }
}
