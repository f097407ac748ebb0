using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.Collections.Dictionary;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;

using UIEnumerationItem = PrivaVia.F2.UIRules.Utility.Types.EnumerationItem;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    // Please keep this class in sync with FieldsDefinition (for everything but form data stuff like e.g. the values of Fields)
    public class FieldsDataDTO : IFieldDefinitions
    {
        /// <summary>
        /// Base name for the case context.
        /// </summary>
        public static readonly string CaseContextBaseName = "*BASE*";
        public Enumeration[] Enumerations { get; set; }
        public Set[] Sets { get; set; }
        public Record[] Records { get; set; }
        public List[] Lists { get; set; }
        public FieldDeclaration[] FieldDeclarations { get; set; }
        public ExtensionRecordDTO Data { get; set; }
        public FilteredPartyInfoDTO Parties { get; set; }
        public StringsKeyValuePair[] Case { get; set; }
        public StringsKeyValuePair[] Guide { get; set; }
        public DocumentField[] Documents { get; set; }
        public NavigationSimpleCase[] Cases { get; set; }

        /// <summary>
        /// Contains important information about a case related field in the <see cref="Data"/> object. This includes mappings of the nodeid
        /// of the referenced case to the referenced case's extension record in the Data object, plus which case field definitions are used for displaying and sorting
        /// the case in the UI. This is so as to postpone the loading of the <see cref="Data"/> object until after we have fetched the relevant data for the referenced case.
        /// </summary>
        public CaseReferenceInfo[] CaseReferences { get; set; }
        /// <summary>
        /// Mapping to the InfoField definitions for case recordfields in the <see cref="Data"/> object.
        /// </summary>
        public InfoFieldsReferenceInfo[] InfoFieldsReferences { get; set; }

        public FieldsDataDTO()
        {
        }

        public FieldsDataDTO(Enumeration[] enumerations, Set[] sets,
            Record[] records, List[] lists,
            FieldDeclaration[] fieldDeclarations, 
            ExtensionRecordDTO data, FilteredPartyInfoDTO parties, StringsKeyValuePair[] f2case,
            StringsKeyValuePair[] guide, DocumentField[] documents, NavigationSimpleCase[] cases,
            CaseReferenceInfo[] caseReferences, InfoFieldsReferenceInfo[] infoFieldsReferences)
        {
            Enumerations = enumerations;
            Sets = sets;
            Records = records;
            Lists = lists;
            FieldDeclarations = fieldDeclarations;
            Data = data;
            Parties = parties;
            Case = f2case;
            Guide = guide;
            Documents = documents;
            Cases = cases;
            CaseReferences = caseReferences;
            InfoFieldsReferences = infoFieldsReferences;
        }

        /// <summary>
        /// Add throws on a duplicate NodeId, CaseNodeId or InfoFieldsId and on null Documents,
        /// Cases, CaseReferences or InfoFieldsReferences. Since the loops run first, a throw leaves
        /// the mappings partly filled.
        /// </summary>
        public void PopulateMappingsFromDTO(IDictionary<string, string> displayData,
            IDictionary<long, DocumentField> documentMapping,
            IDictionary<long, NavigationSimpleCase> caseMapping,
            IDictionary<long, ExtensionRecordDTO> recordsForCaseFieldsMapping,
            IDictionary<long, InfoFieldsReferenceInfo> infoFieldsForCaseFieldsMapping)
        {
            foreach (var document in Documents)
            {
                documentMapping.Add(document.NodeId, document);
            }

            foreach (var doBase in Cases)
            {
                caseMapping.Add(doBase.NodeId, doBase);
            }

            // One case node may map to only one record, so each case may appear only once in
            // CaseReferences.
            foreach (var caseRef in CaseReferences)
            {
                recordsForCaseFieldsMapping.Add(caseRef.CaseNodeId, caseRef.Data);
            }

            foreach (var ifInfo in InfoFieldsReferences)
                infoFieldsForCaseFieldsMapping.Add(ifInfo.InfoFieldsId, ifInfo);

            GetDisplayData(displayData);
        }

        public IDictionary<string, string> GetDisplayData()
        {
            IDictionary<string, string> displayData = new Dictionary<string, string>();
            GetDisplayData(displayData);
            return displayData;
        }

        /// <summary>
        /// The indexer assigns rather than adds, so a key that repeats overwrites the earlier
        /// value; for example, a second Case entry "Name" replaces "Case.Name".
        /// </summary>
        private void GetDisplayData(IDictionary<string, string> displayData)
        {
            if (Parties != null)
            {
                AddPartyToDisplayData(Parties, displayData);
            }

            if (Case != null)
            {
                foreach (var kvPair in Case)
                {
                    var caseKey = "Case." + kvPair.Key;
                    displayData[caseKey] = kvPair.Value;
                }
            }

            if (Guide != null)
            {
                foreach (var kvPair in Guide)
                {
                    var guideKey = "Guide." + kvPair.Key;
                    displayData[guideKey] = kvPair.Value;
                }
            }
        }

        public Dictionary<string, object> GetSimpleDataFieldsAndDisplayFields()
        {
            return GetSimpleDataFieldsAndDisplayFields(Data.Record, null);
        }

        /// <summary>
        /// Fills the environment with raw record values, adds "&lt;field&gt;_title" for enum-typed
        /// fields, then lays display data over it; a display key that equals a field name wins.
        /// </summary>
        public Dictionary<string, object> GetSimpleDataFieldsAndDisplayFields(ExtensionRecord record, string listName)
        {
            var env = new Dictionary<string, object>();

            // Throws ValidationException when listName is given and is not declared as a list.
            var decls = GetFieldAndListDeclarations(listName);
            if (record != null)
            {
                foreach (var field in record.GetFields())
                {
                    env[field.Name] = field.Value;
                    if (decls.TryGetValue(field.Name, out var decl))
                    {
                        var enumer = Enumerations.FirstOrDefault(e => e.Name == decl.Type);
                        if (enumer != null)
                        {
                            // A value that is not a string yields no match, so no title is added.
                            var item = enumer.Items.FirstOrDefault(i => i.Value == field.Value as string);
                            if (item != null)
                                env[field.Name + "_title"] = item.Title;
                        }
                    }
                }
            }
            
            var displayData = GetDisplayData();
            foreach (var pair in displayData)
                env[pair.Key] = pair.Value;

            return env;
        }

        /// <summary>
        /// Only keys whose enum has no matching item still get a null title here; lookups fall back
        /// to env through the stacked dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, object> AddEnumerationTitles(
            IReadOnlyDictionary<string, object> env, 
            IReadOnlyDictionary<string, FieldDeclaration> fieldDeclarations)
        {
            var envSet = new Dictionary<string, object>();

            foreach (var field in env)
            {
                if (fieldDeclarations.TryGetValue(field.Key, out var decl))
                {
                    var enumer = Enumerations.FirstOrDefault(e => e.Name == decl.Type);
                    if (enumer != null)
                    {
                        var item = enumer.Items.FirstOrDefault(i => i.Value == field.Value as string);
                        envSet[field.Key + "_title"] = item?.Title;
                    }
                }
            }
            // envSet is on top, so a "_title" key that env already has is shadowed.
            IReadOnlyDictionary<string, object> theSet = new BinaryStackDictionary<string, object>(envSet, env);
            return theSet;
        }

        public IReadOnlyDictionary<string, FieldDeclaration> GetFieldDeclarations()
        {
            // ToDictionary throws on duplicate field names.
            return FieldDeclarations.ToDictionary(i => i.Name, i => i);
        }

        public IReadOnlyDictionary<string, FieldDeclaration> GetFieldAndListDeclarations(string listName)
        {
            var fieldDeclarations = GetFieldDeclarations();

            if (listName != null)
            {
                fieldDeclarations = AddListFieldDeclarations(listName, fieldDeclarations);
            }

            return fieldDeclarations;
        }

        /// <summary>
        /// Returns the field declarations of the global scope which optionally is augmented by an extension record type's fields as well.
        /// For an algorithm on how to add a list row context to global scope, first add the list type field declarations to the global scope and then
        /// call this function to overloay a row's record type.
        /// </summary>
        /// <param name="recordTypeName">If null, only the global scope fields are returned</param>
        /// <returns></returns>
        public IReadOnlyDictionary<string, FieldDeclaration> GetGlobalFieldAndRecordFieldDeclarations(string recordTypeName)
        {

            var fieldDeclarations = GetFieldDeclarations();

            if (recordTypeName != null)
            {
                fieldDeclarations = AddRecordFieldDeclarations(recordTypeName, fieldDeclarations);
            }

            return fieldDeclarations;
        }

        /// <summary>
        /// Given an existing mapping of field declarations, along with the name of an extension list, this function returns a new mapping where the list's
        /// record type field declarations have been added as well
        /// </summary>
        /// <param name="listName">The name of the extension list</param>
        /// <param name="fieldDeclarations">The mapping of field declarations to which the list's field declarations will be added</param>
        /// <returns></returns>
        public IReadOnlyDictionary<string, FieldDeclaration> AddListFieldDeclarations(string listName, 
            IReadOnlyDictionary<string, FieldDeclaration> fieldDeclarations)
        {
            if (fieldDeclarations.TryGetValue(listName, out var listField))
            {
                var listType = listField.Type;
                var recordType = Lists.FirstOrDefault(l => l.Name == listType)?.Type;
                if (recordType == null)
                    throw new ValidationException($@"Could not find type definition of '{listType}' for list named '{
                        listName}'");
                
                return AddRecordFieldDeclarations(recordType, fieldDeclarations);
            }

            throw new ValidationException($@"Could not find definition of list named '{listName}'");
        }

        /// <summary>
        /// Given an existing mapping of field declarations, along with the name of an extension record type, this function returns a new mapping where the record's
        /// record type field declarations have been added as well
        /// </summary>
        /// <param name="recordTypeName"></param>
        /// <param name="fieldDeclarations"></param>
        /// <returns></returns>
        public IReadOnlyDictionary<string, FieldDeclaration> AddRecordFieldDeclarations(
            string recordTypeName, IReadOnlyDictionary<string, FieldDeclaration> fieldDeclarations)
        {
            // A null name returns null rather than the unchanged declarations.
            if (recordTypeName == null)
                return null;
            var recordType = Records.FirstOrDefault(r => r.Name == recordTypeName);
            if(recordType == null)
                throw new ValidationException($@"Could not find definition of record type '{recordTypeName}'");
            // By converting the list of field declarations (which are unique) to a dictionary and putting it in front of the global
            // scope dictionary, we effectively overshadow already existing definitions at the global scope with
            // the record's definitions of the field

            var recordDeclDict = recordType.Members.ToDictionary(m => m.Name, m => m);

            return new BinaryStackDictionary<string, FieldDeclaration>(recordDeclDict, fieldDeclarations);
        }

        public Record GetRecordFromRecordTypeName(string recordTypeName)
        {
            return Records?.FirstOrDefault(r => r.Name == recordTypeName);
        }

        /// <summary>
        /// Throws when Data is null; returns the first row with that id across all lists.
        /// </summary>
        public ExtensionRow GetRowOrNullById(Guid id)
        {
            return Data.Lists.SelectMany(l => l.Rows).FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// A null dto or null parts leave the declarations empty apart from the CaseOnly base; each
        /// field is declared with true.
        /// </summary>
        public static IIdentifierDeclarations FieldIdentifierDeclarations(FieldsDataDTO dto)
        {
            IIdentifierDeclarations declarations = new IdentifierDeclarations(TaskManagementReferenceTypes.CaseOnly, null);
            if (dto != null)
            {
                if (dto.Enumerations != null)
                {
                    foreach (var enumeration in dto.Enumerations)
                        declarations.DeclareEnumerationType(new EnumerationType(enumeration.Name,
                            enumeration.Items.Select(i => new UIEnumerationItem(i.Title, i.Value))));
                }

                if (dto.FieldDeclarations != null)
                {
                    foreach (var decl in dto.FieldDeclarations)
                        declarations.DeclareProperty(decl.Name, decl.Type, true);
                }
            }

            return declarations;
        }

        /// <summary>
        /// Maps each record type to the names of the list fields that use it; for example, lists a
        /// and b of type L whose record type is R give R -&gt; [a, b]. Fields not typed as a list
        /// are skipped.
        /// </summary>
        public static Dictionary<string, IEnumerable<string>> GetRecordTypeName2ListFieldNamesMapping(IFieldDefinitions fieldsDataDTO)
        {
            var mapping = new Dictionary<string, IEnumerable<string>>();
            foreach (var fd in fieldsDataDTO.FieldDeclarations)
            {
                var list = fieldsDataDTO.Lists.FirstOrDefault(l => l.Name == fd.Type);
                if (list != null)
                {
                    var recordTypeName = list.Type;
                    var listFieldNames = mapping.ContainsKey(recordTypeName) ? mapping[recordTypeName] : Enumerable.Empty<string>();
                    listFieldNames = listFieldNames.Append(fd.Name);
                    mapping[recordTypeName] = listFieldNames;
                }
            }

            return mapping;
        }

        /// <summary>
        /// Party types give "Parties.&lt;type&gt;.&lt;field&gt;" keys and node party types give
        /// "Parties.Types.&lt;type&gt;.&lt;field&gt;" keys; extra fields get "extra." put in front
        /// of the field name.
        /// </summary>
        private static void AddPartyToDisplayData(FilteredPartyInfoDTO parties, IDictionary<string, string> displayData)
        {
            foreach (var partyType in parties.PartyTypeInfo)
            {
                foreach (var kvPair in partyType.CorePartyFields)
                {
                    displayData[GeneratePartyTypeDisplayDataName(partyType.Type, "", kvPair.Key)] = kvPair.Value;
                }

                foreach (var kvPair in partyType.ExtraPartyFields)
                {
                    displayData[GeneratePartyTypeDisplayDataName(partyType.Type, "extra.", kvPair.Key)] = kvPair.Value;
                }
            }

            foreach (var nodePartyType in parties.NodePartyTypeInfo)
            {
                foreach (var kvPair in nodePartyType.CorePartyFields)
                {
                    displayData[GenerateNodePartyTypeDisplayDataName(nodePartyType.Type, "", kvPair.Key)] = kvPair.Value;
                }

                foreach (var kvPair in nodePartyType.ExtraPartyFields)
                {
                    displayData[GenerateNodePartyTypeDisplayDataName(nodePartyType.Type, "extra.", kvPair.Key)] = kvPair.Value;
                }
            }
        }

        private static string GenerateNodePartyTypeDisplayDataName(string nodePartyType, string fieldPrefix, string field)
        {
            return $"Parties.Types.{nodePartyType}.{fieldPrefix}{field}";
        }

        private static string GeneratePartyTypeDisplayDataName(string partyType, string fieldPrefix, string field)
        {
            return $"Parties.{partyType}.{fieldPrefix}{field}";
        }

        public class EnumerationItem
        {
            public string Title { get; set; }
            public string Value { get; set; }
        }

        public class Enumeration
        {
            public string Name { get; set; }
            public EnumerationItem[] Items { get; set; }
        }

        public class Set
        {
            public string Name { get; set; }
            public string EnumType { get; set; }
        }

        public class VariableDeclaration
        {
            public string Name { get; set; }
            public string Title { get; set; }
            public string Type { get; set; }
            public string Value { get; set; }
            public bool Saved { get; set; }
        }

        public class FieldDeclaration
        {
            public string Name { get; set; }
            public string Title { get; set; }
            public string Type { get; set; }
            public int? MinLength { get; set; }
            public int? MaxLength { get; set; }
            public RegexValidatorDTO Regex { get; set; }
            public string Writable { get; set; }
            public ItemVisible ItemVisible { get; set; }
            public bool LayoutOnly { get; set; }

            /// <summary>
            /// Falls back to Name when Title is null or empty.
            /// </summary>
            public string DisplayTitle => string.IsNullOrEmpty(Title) ? Name : Title;
        }

        public class ItemVisible
        {
            public Item[] Items { get; set; }
            public string DefaultItem { get; set; }
            public string All { get; set; }

            public class Item
            {
                public string Values { get; set; }
                public string Expr { get; set; }
            }
        }

        public class Record
        {
            public string Name { get; set; }
            public FieldDeclaration[] Members { get; set; }
            public string Writable { get; set; }
            public string AddRecordAccess { get; set; }
            public string DeleteRecordAccess { get; set; }
        }

        public class List
        {
            public string Name { get; set; }
            public string Type { get; set; }
        }

        public class CaseReferenceInfo
        {
            /// <summary>
            /// The Node identifier of the referenced case in the database
            /// </summary>
            public long CaseNodeId { get; set; }
            /// <summary>
            /// A reference to the extension record type definition of the referenced <see cref="CaseNodeId">case</see>, whose fields are considered relevant for sorting and display in the UI.
            /// The actual values of the extension record should be included in <see cref="InfoFieldsReferenceInfo.Data"/>.
            /// </summary>
            public long? InfoFieldsId { get; set; }
            /// <summary>
            /// The extension record referenced by the <see cref="CaseNodeId">case</see>. The actual raw data for the record should be included in <see cref="InfoFieldsReferenceInfo"/>.
            /// </summary>
            public ExtensionRecordDTO Data { get; set; }
        }

        public class InfoFieldsReferenceInfo
        {
            /// <summary>
            /// The database identifier of the extension record definition as referenced by a case extension record
            /// </summary>
            public long InfoFieldsId { get; set; }
            /// <summary>
            /// The complete set of field definitions available for the case related extension record excluding list contents, which is parsed from a fieldsdefinition configuration file.
            /// This set can optionally be extended with global scope definitions, provided as <see cref="GetGlobalInfoFieldsOptions"/> to the <see cref="TaskManagementClientProtocol.GetFieldsData"/> function.
            /// </summary>
            public FieldsDataDTO.FieldDeclaration[] DocumentAndCaseFieldDeclarations { get; set; }
        }

    }
}
