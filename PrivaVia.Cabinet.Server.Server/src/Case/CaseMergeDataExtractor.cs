/*
 * Builds one Hashtable of merge data for a case. It starts from the case's own properties and
 * keywords, then adds task guide field and variable values, extension entries and related parties.
 * ExtractCaseMergeDataNew runs these steps in order. ExtractCaseFieldData loads the task guide and
 * a VarCalculationEnvironment, then walks fields through iterators. AddFieldToMergeData handles
 * each value by its declared type, turning enumerations, case references and lists into extra keys
 * or nested row tables. A GraphPath is shared down each walk to stop recursion into nested lists,
 * and a per-pass dictionary caches merge data of referenced cases by node ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.CaseManagement.Extensibility.Server;
using ExtensionStore = PrivaVia.CaseManagement.Extensibility.Server.Modules.ExtensionStore;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.Instance;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Comparison;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Utility;
using log4net;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;
using PrivaVia.Product.F2.Common.MergeFields;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    public class CaseMergeDataExtractor : BaseMergeDataExtractor
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof (CaseMergeDataExtractor));
        /// <summary>
        /// Used only when no InfoFieldsDefinition is passed in and no calculation environment is
        /// reused.
        /// </summary>
        readonly TaskGuideFieldsService TaskGuideFieldsService;        
        /// <summary>
        /// Static, so it is shared by all instances; it counts every ExtractCaseMergeDataNew call,
        /// including the nested ones made for referenced cases.
        /// </summary>
        public static int MergeCounter;

        public CaseMergeDataExtractor()
        {
            this.TaskGuideFieldsService = new TaskGuideFieldsService();
        }

        /// <summary>
        /// Convenience entry point that fixes ignoreCase to false, uses no record scope and leaves
        /// referenced cases out of the result.
        /// </summary>
        public Hashtable ExtractCaseData(F2Case f2Case, bool htmlEscapeMergefields = false, bool ignoreAccessChecks = false,
                                                                    bool excludeVarValues = false, bool includeSearchTemplateData = false, 
                                                                    InfoFieldsDefinition preloadedInfoFields = null)
        {
            return ExtractCaseMergeDataNew(f2Case, htmlEscapeMergefields,
                false,
                ignoreAccessChecks, 
                null,
                false, 
                excludeVarValues, 
                includeSearchTemplateData,
                preloadedInfoFields);
        }
        
        /// <summary>
        /// Fills a single table in order: base case data, task guide fields and variables,
        /// extension data, then parties. Later steps write into the same table, so a key produced
        /// by an earlier step can be overwritten by a later one.
        /// </summary>
        public Hashtable ExtractCaseMergeDataNew(F2Case f2Case, bool htmlEscapeMergefields = false,
                                                                       bool ignoreCase = false, bool ignoreAccessChecks = false,
                                                                       RecordScopeSpecifier recordScopeSpecifier = null,
                                                                       bool includeImportedCases = false,
                                                                       bool excludeVarValues = false, 
                                                                       bool includeSearchTemplateData = false,
                                                                       InfoFieldsDefinition preloadedInfoFields = null,
                                                                       VarCalculationEnvironment existingCalculationEnvironment = null)
        {
            MergeCounter++;
            
            // Prefix is the case constant and the suffix is empty; passing true converts every
            // property value to a string.
            Hashtable caseMergeData =
                ExtractBaseCaseMergeData (f2Case, MergeFieldConstants.Case, "", htmlEscapeMergefields, true, ignoreCase);

            // Adds nothing when the case has no task guide, because the callee returns early in
            // that case.
            ExtractCaseFieldData(caseMergeData, 
                f2Case, 
                MergeFieldConstants.CaseFieldData,
                htmlEscapeMergefields, 
                includeImportedCases,
                excludeVarValues,
                includeSearchTemplateData,
                recordScopeSpecifier,
                preloadedInfoFields,
                existingCalculationEnvironment);

            Hashtable extensionHashTable =
                ExtractExtensionMergeData (f2Case.NodeId, MergeFieldConstants.Case, ignoreAccessChecks);
            // Extension keys are merged into the main table.
            HashtableUtil.AddTableToHashTable (caseMergeData, extensionHashTable);

            var parties = EsdhPartyHandler.GetRelatedParties(f2Case.NodeId, CurrentUserInfo, false);
            var involvedParties = parties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.InvolvedParty).ToList();
            var supplCaseWorkers = parties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.AdditionalCaseWorker).ToList();
            var supplUnits = parties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.AdditionalUnit).ToList();
            var responsible = parties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.CaseWorker).ToList();
            var adminUnits = parties.Where(p => p.Type.HasValue && p.Type.Value == PartyType.ResponsibleUnit).ToList();
            // Falls back to the responsible units when there is no case worker party. For example,
            // with zero CaseWorker parties and one ResponsibleUnit, the Responsible keys are
            // filled from that unit.
            var finalResponsible = responsible != null && responsible.Count > 0 ? responsible : adminUnits;

            // Involved parties go through the dossier party helper, while the other three groups
            // use AddPartiesToMergeData.
            PartyMergeDataExtractor.AddDossierPartyToMergeData(caseMergeData, involvedParties, MergeFieldConstants.CaseParties.InvolvedParty, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(caseMergeData, supplCaseWorkers, MergeFieldConstants.CaseParties.SupplCaseWorkers, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(caseMergeData, supplUnits, MergeFieldConstants.CaseParties.SupplUnits, true, true, htmlEscapeMergefields);
            AddPartiesToMergeData(caseMergeData, finalResponsible, MergeFieldConstants.CaseParties.Responsible, true, true, htmlEscapeMergefields);

            return caseMergeData;
        }

        /// <summary>
        /// Converts the F2Case properties into keys built from prefix and suffix, with enumeration
        /// ordinals mapped to literals by EnumerationOrdinalToLiteral. The keyword data is then
        /// merged in, using the same ignoreCase setting for the merge.
        /// </summary>
        public Hashtable ExtractBaseCaseMergeData (F2Case f2case, string mergePrefix, string mergeSuffix, bool htmlEscapeMergefields = false, bool convertAllValuesToString = true, bool ignoreCase = true) {
            Hashtable caseMergeData = HashtableUtil.ConvertObjectToHashtable<F2Case> (f2case, true, false, true,
                mergePrefix, mergeSuffix, convertAllValuesToString, EnumerationOrdinalToLiteral,
                htmlEscapeMergefields, ignoreCase);
            caseMergeData = HashtableUtil.Merge (caseMergeData, ExtractKeyWordsMergeData(f2case.NodeId, mergePrefix, htmlEscapeMergefields), ignoreCase: ignoreCase);
            return caseMergeData;
        }


        /// <summary>
        /// Resolves the case's task guide instance and guide, gets or calculates the variable
        /// environment, and then writes field values, variable values and root phrase variant keys
        /// into mergeData.
        /// </summary>
        private void ExtractCaseFieldData(Hashtable mergeData, F2Case f2case, string keyPrefix, bool htmlEscapeMergefields, bool includeImportedCases, bool excludeVarValues, bool includeSearchTemplateData, RecordScopeSpecifier recordScopeSpecifier = null, InfoFieldsDefinition preloadedInfoFields = null, VarCalculationEnvironment existingCalculationEnvironment = null)
        {          
            var service = new TaskManagementService();

            TaskGuideInstance taskGuideInstance;
            TaskGuide taskGuide;
            try
            {
                // A MissingResourceException from either lookup ends the method with mergeData
                // unchanged, so a case without a task guide simply has no field data.
                taskGuideInstance = new TaskGuideInstanceHandler().GetFromCaseNodeId(f2case.NodeId, true);
                taskGuide = new TaskGuideHandler().Get(taskGuideInstance.TaskGuideId, false);                
            }
            catch (MissingResourceException)
            {
                return;
            }

            // Reuse the same environment for further extractions (default behaviour when setting up email environment)
            // or calculate a new environment with saved results (used by email blocks) 
            // The environment will contain the requested values for the specified scope
            VarCalculationEnvironment varCalculationEnvironment = existingCalculationEnvironment;
            // A supplied environment is used as is, so preloadedInfoFields and excludeVarValues
            // have no effect on the calculation in that case.
            if (varCalculationEnvironment == null)
            {
                if (preloadedInfoFields == null)
                    preloadedInfoFields = this.TaskGuideFieldsService.GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);

                varCalculationEnvironment = service.GetAllVarValuesWithEnvironment(f2case, taskGuideInstance.Id, taskGuide, null, null, excludeVarValues,
                    false, false, includeSearchTemplateData, false, preloadedInfoFields, false);
            }
            
            Dictionary<long, Hashtable> importedMergeData = new Dictionary<long, Hashtable>();
            // Keyed by list name, with "" as the root entry. Each value holds one key list per
            // row, and GetFieldDataForList picks them by row index.
            IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> allVariantStrings = service.CalculateVariantStrings (varCalculationEnvironment.VarValues, varCalculationEnvironment.IdentifierDeclarations, varCalculationEnvironment.VarDTOs);
                        
            // First pass: the environment's fields go under the CaseFieldData prefix, using a
            // fresh path with the default comparer.
            IMergeFieldDataIterator fieldIterator = new MergeFieldDataIterator (varCalculationEnvironment);
            ExtractCaseFieldData (mergeData, fieldIterator, varCalculationEnvironment, keyPrefix, htmlEscapeMergefields, 
                includeImportedCases, includeSearchTemplateData, new GraphPath<Tuple<string, ExpressionType>> (), allVariantStrings, recordScopeSpecifier);


            // When values are excluded, only the field pass above contributes.
            if (!excludeVarValues)
            {
                ExtractCaseVariableData(mergeData, varCalculationEnvironment, importedMergeData, allVariantStrings, htmlEscapeMergefields, 
                    includeSearchTemplateData: includeSearchTemplateData, recordScopeSpecifier: recordScopeSpecifier);                
            }

            // Only the first key list of the root entry is used, and it is stored only when it is
            // not null.
            if (allVariantStrings.TryGetValue("", out var rootVariantKeys))
            {
                var selectedContextKeys = rootVariantKeys.FirstOrDefault();
                if (selectedContextKeys != null)
                    mergeData.Add("#PhraseVariantKeys", selectedContextKeys);
            }
        }

        /// <summary>
        /// Walks one iterator and writes each field through AddFieldToMergeData. The declared type
        /// is looked up by name and is null when the name is neither a property nor a variable. A
        /// new importedMergeData dictionary is created here, so referenced cases are cached only
        /// within one pass.
        /// </summary>
        private void ExtractCaseFieldData(Hashtable mergeData, IMergeFieldDataIterator fieldIterator, VarCalculationEnvironment environment, string keyPrefix, bool htmlEscapeMergefields, bool includeImportedCases, bool includeSearchTemplateData, GraphPath<Tuple<string, ExpressionType>> path, IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> allVariantStrings, RecordScopeSpecifier recordScopeSpecifier = null)
        {
            IMergeList includedList = null;
            Dictionary<long, Hashtable> importedMergeData = new Dictionary<long, Hashtable>();
            foreach (var mergeField in fieldIterator.GetFields ()) {
                IdentifierDefinition identifier = GetPropertyOrVariable (environment, mergeField.Name);
                AddFieldToMergeData(mergeField.Name, mergeField.Value, identifier?.Type, keyPrefix, htmlEscapeMergefields, includeImportedCases, includeSearchTemplateData, mergeData, importedMergeData, allVariantStrings, path);

                // When a record scope names this list and its index is in range, that row's fields
                // are also flattened beside the top-level keys. Example: ListName "lines" and
                // Index 2 with 3 rows copies row 2; with only 2 rows nothing extra is added.
                if (recordScopeSpecifier != null && mergeField.Name == recordScopeSpecifier.ListName && (includedList = mergeField.Value as IMergeList) != null && includedList.Rows.Count > recordScopeSpecifier.Index) {
                AddRecordFieldsFromScopeToMergeData(includedList.Rows[recordScopeSpecifier.Index], identifier, keyPrefix, htmlEscapeMergefields, mergeData, importedMergeData, allVariantStrings, includeImportedCases, includeSearchTemplateData, path);
                }
            }
        }

        /// <summary>
        /// Writes one field under keyPrefix plus its lowercased name. The stored value depends on
        /// the type: the title for enumerations, the raw ID for case references, a list of row
        /// tables (or null) for lists, and otherwise the value unchanged.
        /// </summary>
        private void AddFieldToMergeData(string fieldName, object fieldValue, ExpressionType fieldType, string keyPrefix, bool htmlEscapeMergefields, bool includeImportedCases, bool includeSearchTemplateData, Hashtable mergeData, Dictionary<long, Hashtable> importedMergeData, IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> allVariantStrings, GraphPath<Tuple<string, ExpressionType>> path)
        {
            long key;

            // The raw value is kept under name + "_value", and that key is not lowercased. The
            // main key then receives the matching item's title, or the raw value when no item
            // matches or the value is not a string.
            if (fieldType is EnumerationType enumType)
            {
                mergeData[keyPrefix + fieldName + "_value"] = fieldValue;

                if (fieldValue is string enumValue)
                {
                    string title = enumType.Items.FirstOrDefault(ei => ei.Value == enumValue)?.Title;
                    fieldValue = title ?? fieldValue;
                }
            }
            else if (includeImportedCases && fieldType is PrivaVia.F2.UIRules.TaskManagement.CaseReferenceType && fieldValue is long)
            {
                key = (long)fieldValue;

                Hashtable relatedCaseMergeData = CacheAndGetMergeDataForRelatedCase(importedMergeData, fieldName, 
                                                                                    key, htmlEscapeMergefields);
                string caseFieldKey = keyPrefix + fieldName.ToLower() + "_";
                HashtableUtil.AddTableToHashTable(mergeData, relatedCaseMergeData, caseFieldKey);
            }
            else if (fieldValue is IMergeList list)
            {
                // Due to tech debt, the parent is treated as a list of one element. Skip this to avoid infinite recursion
                if (String.Compare(fieldName, "parent", StringComparison.OrdinalIgnoreCase) == 0)
                    return;

                // if the list is defined elsewhere (case, guide, etc.), select the old merge list to update it with the current values from the guide
                var existingList = mergeData[keyPrefix + fieldName.ToLower()] as List<Hashtable>;

                // When AddPathNode reports true, the list is stored as null and not descended
                // into. Otherwise its rows are converted recursively with this same path.
                if (!path.AddPathNode(Tuple.Create(fieldName, fieldType)))
                    fieldValue = GetFieldDataForList(existingList, fieldName, list, fieldType, importedMergeData, allVariantStrings, htmlEscapeMergefields, includeImportedCases, includeSearchTemplateData, path);
                else
                    fieldValue = null;

                // Runs in both branches, so every AddPathNode call is paired with a pop and
                // sibling fields see only their own ancestors.
                path.PopPathNode();
            }

            // The lowercased key here differs from the enumeration "_value" key, which keeps the
            // original casing.
            mergeData[keyPrefix + fieldName.ToLower()] = fieldValue;
        }

        /// <summary>
        /// Converts list rows into per-row Hashtables. When an earlier source already created a
        /// table list under the same key, that list is reused and extended. A null or empty list
        /// returns a new empty list, and existingList is left out of the result.
        /// </summary>
        private List<Hashtable> GetFieldDataForList(List<Hashtable> existingList, string listName, IMergeList list, ExpressionType type, Dictionary<long, Hashtable> importedMergeData, IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> allVariantStrings, bool htmlEscapeMergefields, bool includeImportedCases, bool includeSearchTemplateData, GraphPath<Tuple<string, ExpressionType>> path)
        {
            if (list == null || list.Rows.Count == 0)
                return new List<Hashtable>();

            var listType = type as ListType;
            // Null when the declared type is not a list of records. Record fields then get a null
            // type and skip the enumeration and case reference handling.
            var recordType = listType?.ItemType as RecordType;

            // Set up variant keys structure (on record and/or derived lists)
            var currentListVariantKeys = allVariantStrings != null && allVariantStrings.ContainsKey(listName) ? allVariantStrings[listName] : null;

            // The list definition may be defined in the case, guide or something else. 
            // So we need to make sure we use the same merge data object: "existingList"
            // And add records if need (merge data grids/case lines)
            var mergeDataList = existingList ?? new List<Hashtable>(list.Rows.Count);
            var index = 0;
            foreach (var record in list.Rows)
            {
                // Pads the reused list up to the current row. Example: an existing list of 1 table
                // and 3 incoming rows gets 2 new case-insensitive tables appended, and existing
                // tables beyond the incoming row count stay in place.
                while (index >= mergeDataList.Count)
                    mergeDataList.Add(new Hashtable(record.Fields.Count(), StringComparer.OrdinalIgnoreCase));

                var recordMergeData = mergeDataList[index];
                foreach (var field in record.Fields)
                {
                    IdentifierDefinition identifier = GetPropertyOrVariable(recordType, field.Name);
                    // Row fields use an empty prefix because they live inside the row's own table;
                    // nested lists recurse through the shared path.
                    AddFieldToMergeData(field.Name, field.Value, identifier?.Type, "", htmlEscapeMergefields, includeImportedCases, includeSearchTemplateData, recordMergeData, importedMergeData, allVariantStrings, path);
                }

                // Rows without a matching variant entry get an empty key list, so every converted
                // row carries the "#PhraseVariantKeys" key.
                if (currentListVariantKeys != null && index < currentListVariantKeys.Count)
                {
                    recordMergeData["#PhraseVariantKeys"] = currentListVariantKeys[index];
                }
                else
                {
                    recordMergeData["#PhraseVariantKeys"] = new List<string>();
                }

                index++;
            }

            return mergeDataList;
        }

        /// <summary>
        /// Flattens one scoped row into the top-level table using the outer keyPrefix, so its
        /// fields sit next to the case fields. The definition is cast directly to a list of
        /// records.
        /// </summary>
        private void AddRecordFieldsFromScopeToMergeData(IMergeRecord recordValue, IdentifierDefinition listDefinition, string keyPrefix, bool htmlEscapeMergefields, Hashtable mergeData, Dictionary<long, Hashtable> importedMergeData, IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> allVariantStrings, bool includeImportedCases, bool includeSearchTemplateData, GraphPath<Tuple<string, ExpressionType>> path)
        {
            var listType = (ListType)listDefinition.Type;
            var recordType = (RecordType)listType.ItemType;
            foreach (var field in recordValue.Fields)
            {
                IdentifierDefinition identifier = GetPropertyOrVariable (recordType, field.Name);
                AddFieldToMergeData(field.Name, field.Value, identifier?.Type, keyPrefix, htmlEscapeMergefields, includeImportedCases, includeSearchTemplateData, mergeData, importedMergeData, allVariantStrings, path);
            }
        }

        /// <summary>
        /// Loads each referenced case at most once per importedMergeData dictionary. The first
        /// request reads the case and runs a fresh extractor with default options, so its own case
        /// references are not expanded further. A case that cannot be found caches an empty table.
        /// </summary>
        private Hashtable CacheAndGetMergeDataForRelatedCase(Dictionary<long, Hashtable> importedMergeData, string fieldName, long caseNodeId, bool htmlEscapeMergefields)
        {
            if (!importedMergeData.ContainsKey(caseNodeId))
            {
                try
                {
                    var importedCase = new CaseService().Read(caseNodeId);
                    if (importedCase != null)
                    {
                        var mergeExtractor = new CaseMergeDataExtractor();
                        var mergeData = mergeExtractor.ExtractCaseMergeDataNew(importedCase, htmlEscapeMergefields);
                        importedMergeData[caseNodeId] = mergeData;
                    }
                    else
                        importedMergeData[caseNodeId] = new Hashtable ();
                }
                catch (Exception ex)
                {
                    // The error is logged with the node ID and field name and then rethrown, so
                    // nothing is cached and the whole extraction fails.
                    Logger.Error($"Failed to load merge data for imported case with node ID {caseNodeId} for field '{fieldName}': {ex.Message}");
                    throw;
                }                
            }

            return importedMergeData[caseNodeId];
        }

        /// <summary>
        /// Runs two passes over the calculated variables. The first uses
        /// MergeVariableIterator(true) under the CaseVarData prefix, and the second uses
        /// MergeVariableIterator(false) under the CaseFieldData prefix, adding individual fields
        /// beside those from the first field pass.
        /// </summary>
        private void ExtractCaseVariableData(Hashtable mergeData, VarCalculationEnvironment environment, Dictionary<long, Hashtable> importedMergeData, IReadOnlyDictionary<string, IReadOnlyList<IReadOnlyList<string>>> allVariantStrings, bool htmlEscapeMergefields = false, bool includeImportedCases = false, bool includeSearchTemplateData = false, RecordScopeSpecifier recordScopeSpecifier = null)
        {
            // Path nodes compare names case-insensitively and types by BaseType and string form.
            // The hash uses only the name and BaseType, which equal nodes always share, so it
            // stays consistent with that equality.
            IEqualityComparer<Tuple<string, ExpressionType>> _comparer = new DelegateEqualityComparer<Tuple<string, ExpressionType>> ((x, y) => StringComparer.OrdinalIgnoreCase.Equals (x.Item1, y.Item1) && Equals (x.Item2.BaseType, y.Item2.BaseType) && Equals (x.Item2.ToString (), y.Item2.ToString ()), t => 10007.HashWith (StringComparer.OrdinalIgnoreCase.GetHashCode (t.Item1)).HashWith (t.Item2.BaseType.GetHashCode ()));
            IMergeFieldDataIterator varIterator = new MergeVariableIterator (true, environment);
            ExtractCaseFieldData (mergeData, varIterator, environment, MergeFieldConstants.CaseVarData, htmlEscapeMergefields, includeImportedCases, includeSearchTemplateData, new GraphPath<Tuple<string, ExpressionType>> (_comparer), allVariantStrings, recordScopeSpecifier);

            // Add Individual Fields to MergeData
            varIterator = new MergeVariableIterator (false, environment);
            ExtractCaseFieldData (mergeData, varIterator, environment, MergeFieldConstants.CaseFieldData, htmlEscapeMergefields, includeImportedCases, includeSearchTemplateData, new GraphPath<Tuple<string, ExpressionType>> (_comparer), allVariantStrings, recordScopeSpecifier);
        }

        /// <summary>
        /// A property takes precedence over a variable with the same name. Null means the name is
        /// undeclared, and the field is then handled with no type.
        /// </summary>
        private IdentifierDefinition GetPropertyOrVariable(VarCalculationEnvironment environment, string name)
        {
            if (environment.IdentifierDeclarations.IsProperty(name))
                return environment.IdentifierDeclarations.GetProperty(name);    // try to associate the field with a record property, used in lists
            else if (environment.IdentifierDeclarations.IsVariable(name))
                return environment.IdentifierDeclarations.GetVariable(name);    // try to associate the field with a record variable, used in lists
            else
                return null;
        }

        /// <summary>
        /// Same lookup on a record type, with a null recordType giving null instead of an
        /// exception.
        /// </summary>
        private IdentifierDefinition GetPropertyOrVariable(RecordType recordType, string name)
        {
            if (recordType?.IsProperty(name) ?? false)
                return recordType.GetProperty(name);    // try to associate the field with a record property, used in lists
            else if (recordType?.IsVariable(name) ?? false)
                return recordType.GetVariable(name);    // try to associate the field with a record variable, used in lists
            else 
                return null;
        }
        
        /// <summary>
        /// Gathers merge data from extension entries attached to the case node. Entries without a
        /// registered factory are skipped. Each remaining entry is copied into the extension
        /// store's data type and asked for keys under prefix + lowercased process name + "_".
        /// </summary>
        private Hashtable ExtractExtensionMergeData(long nodeId, string prefix, bool ignoreAccessChecks)
        {   
            var mergeDataFactoryRegistry = ObjectContainer.PrivaViaInstance.Resolve<IExtensionMergeDataFactoryRegistry>();
          
            var handler = new ExtensionDataHandler();            
            // Access checks are applied unless the caller asked to ignore them.
            var allEntries = handler.GetEntries((int)NodeTypes.EsdhCase, nodeId, !ignoreAccessChecks);
            var extensionMergeData = new Hashtable();

            foreach (ExtensionData currentEntry in allEntries)
            {
                var mergeDataFactory = mergeDataFactoryRegistry.GetOptionalFactoryFor(currentEntry.ProcessName);
                if (mergeDataFactory != null)
                {
                    var extensionData = new ExtensionStore.ExtensionData();
                    ExtensionDataHandler.CopyExtensionData(extensionData, currentEntry);
                    try
                    {
                        var extensionHashTable = mergeDataFactory.GetMergeData(extensionData, prefix + currentEntry.ProcessName.ToLower() + "_");
                        if (extensionHashTable != null)
                            HashtableUtil.AddTableToHashTable(extensionMergeData, extensionHashTable);
                    }
                    catch (Exception ex)
                    {
                        // A failing factory is logged and skipped, so the remaining entries are
                        // still processed.
                        Logger.Error(ex);
                    }                                        
                }
            }
            return extensionMergeData;
        }

    }
}
