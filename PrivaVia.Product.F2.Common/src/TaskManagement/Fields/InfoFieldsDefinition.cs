/*
 * Root of a fields definition document, holding variables, fields or properties, search templates
 * and types. The constructor calls PrepareLookup, which sets up lazily built name lookups and
 * case-field sets over these lists. The list, record, enumeration and set accessors all resolve
 * through TypeLookup. A field's Type names a type definition, and list types lead on to their
 * record types, which GetDefaultRecord turns into a dictionary of typed defaults.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using PrivaVia.Comparison;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Utility;

    [XmlRoot(ElementName = "FieldsDefinition", Namespace = "http://privavia.com/infofields/schema/2012/04/01")]
    public class InfoFieldsDefinition
    {
        /// <summary>
        /// Variable elements inside a Variables wrapper; VariableLookup indexes them by Name.
        /// </summary>
        [XmlArray("Variables")]
        [XmlArrayItem("Variable")]
        public List<FieldsVariableDefinition> Variables { get; set; }
        
        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<InfoFieldDefinition> TmpFields { get; set; }
        /// <summary>
        /// Reads and writes Properties when that list has entries and TmpFields otherwise, so a
        /// document using the Properties element is handled like one using Fields.
        /// </summary>
        [XmlIgnore]
        public List<InfoFieldDefinition> Fields {
            get { return Properties?.Count > 0 ? Properties : TmpFields; }
            // The target is chosen by the current Properties count, not by the new value; while
            // Properties is null or empty, assigning goes to TmpFields.
            set { if (Properties?.Count > 0) { Properties = value; } else { TmpFields = value; } }
        }
        [XmlArray("Properties")]
        [XmlArrayItem("Property")]
        public List<InfoFieldDefinition> Properties { get; set; }
        

        [XmlArray("SearchTemplates")]
        [XmlArrayItem("SearchTemplate")]
        public List<InfoFieldsSearchTemplateDefinition> SearchTemplates { get; set; }

        /// <summary>
        /// Each child element name selects the subclass the serializer creates; for example, Record
        /// yields a RecordTypeDefinition. All of them share one list that is keyed by Name in
        /// TypeLookup.
        /// </summary>
        [XmlArray("Types")]
        [XmlArrayItem("Enumeration", typeof(EnumerationTypeDefinition))]
        [XmlArrayItem("Set", typeof(SetTypeDefinition))]
        [XmlArrayItem("Record", typeof(RecordTypeDefinition))]
        [XmlArrayItem("List", typeof(ListTypeDefinition))]
        public List<InfoTypeDefinition> Types { get; set; }

        /// <summary>
        /// False only when both Properties and TmpFields have entries, in which case Fields shows
        /// Properties and TmpFields is ignored.
        /// </summary>
        public bool IsExclusivelyPropertyOrFields()
        {
            if (Properties?.Count > 0 && TmpFields?.Count > 0)
            {
                return false;
            }
            return true;
        }

        public InfoFieldsDefinition()
        {
            Variables = [];
            // Goes through the Fields setter; Properties is still null here, so this sets
            // TmpFields.
            Fields = [];
            Types = [];
            SearchTemplates = [];
            // The serializer fills the lists after the constructor runs, so each lookup waits
            // until first access, reads the lists current at that moment and then stays cached.
            // Later changes to the lists are seen only after PrepareLookup is called again.
            PrepareLookup();
        }

        [XmlIgnore]
        private Lazy<NullableDictionary<string, FieldsVariableDefinition>> _variableLookup;
        [XmlIgnore]
        public NullableDictionary<string, FieldsVariableDefinition> VariableLookup => _variableLookup.Value;

        [XmlIgnore]
        private Lazy<NullableDictionary<string, InfoFieldDefinition>> _fieldLookup;
        [XmlIgnore]
        public NullableDictionary<string, InfoFieldDefinition> FieldLookup => _fieldLookup.Value;

        [XmlIgnore]
        private Lazy<NullableDictionary<string, InfoTypeDefinition>> _typeLookup;
        [XmlIgnore]
        public NullableDictionary<string, InfoTypeDefinition> TypeLookup => _typeLookup.Value;

        [XmlIgnore]
        private Lazy<HashSet<string>> _globalCaseFields;
        [XmlIgnore]
        public HashSet<string> GlobalCaseFields => _globalCaseFields.Value;

        [XmlIgnore]
        private Lazy<NullableDictionary<string, HashSet<string>>> _recordCaseFields;
        /// <summary>
        /// Maps record type to hash set of record field names that are of type "Case"
        /// </summary>
        [XmlIgnore]
        public NullableDictionary<string, HashSet<string>> RecordCaseFields => _recordCaseFields.Value;

        public void PrepareLookup()
        {
            // Distinct keeps the first entry of each name before ToDictionary, so repeated names
            // do not throw; fields and types below are handled the same way.
            _variableLookup = new Lazy<NullableDictionary<string, FieldsVariableDefinition>>(() => new NullableDictionary<string, FieldsVariableDefinition>(Variables.Distinct(EqualityComparers.FromValueSelector<FieldsVariableDefinition>(f => f.Name)).ToDictionary(f => f.Name)));

            _fieldLookup = new Lazy<NullableDictionary<string, InfoFieldDefinition>>(() => new NullableDictionary<string, InfoFieldDefinition>(Fields.Distinct(EqualityComparers.FromValueSelector<InfoFieldDefinition>(f => f.Name)).ToDictionary(f => f.Name)));

            _typeLookup = new Lazy<NullableDictionary<string, InfoTypeDefinition>>(() => new NullableDictionary<string, InfoTypeDefinition>(Types.Distinct(EqualityComparers.FromValueSelector<InfoTypeDefinition>(f => f.Name)).ToDictionary(f => f.Name)));

            // Names of top-level fields whose Type is "case" in any letter casing.
            _globalCaseFields = new Lazy<HashSet<string>>(() => Fields.Where(p => p.Type.ToLower() == "case").Select(p => p.Name).ToHashSet());

            // Keyed by record type name with no deduplication, so two record types with the same
            // name make ToDictionary throw.
            _recordCaseFields = new Lazy<NullableDictionary<string, HashSet<string>>>(() => new NullableDictionary<string, HashSet<string>>(GetRecordTypes().ToDictionary(rt => rt.Name, rt => rt.Members.Where(m => m.Type.ToLower() == "case").Select(m => m.Name).ToHashSet())));
        }

        public string GetFieldTypeFromFieldName(string fieldName)
        {
            // Return "Text" as default for text fields; that will be found in the
            // Types element if it's relevant.
            if (!FieldLookup.ContainsKey(fieldName))
                return "Text";

            var f = FieldLookup[fieldName];
            return f.Type;
        }

        /// <summary>
        /// Resolves the field's type name, then tests whether the type registered under it is a
        /// list type.
        /// </summary>
        public bool IsListField(string fieldName)
        {
            var type = GetFieldTypeFromFieldName(fieldName);
            var t = TypeLookup[type];
            var b = t is ListTypeDefinition;
            return b;
        }

        /// <summary>
        /// The as-cast also gives null for a name registered as another kind of type, so that case
        /// counts as missing too.
        /// </summary>
        public ListTypeDefinition GetListTypeFromListTypeName(string listTypeName, bool throwOnMissingType = true)
        {
            var listType = TypeLookup[listTypeName] as ListTypeDefinition;
            if (listType == null && throwOnMissingType)
                throw new ValidationException("Unknown list type '" + listTypeName + "'.");
            return listType;
        }

        /// <summary>
        /// Chains list type name to list type to its RecordType, returning null early when the list
        /// type is missing and throwing is off.
        /// </summary>
        public RecordTypeDefinition GetRecordTypeFromListTypeName(string listTypeName, bool throwOnMissingType = true)
        {
            if (GetListTypeFromListTypeName(listTypeName, throwOnMissingType) is not ListTypeDefinition listType) return null;
            return GetRecordTypeFromListType(listType, throwOnMissingType);
        }

        public RecordTypeDefinition GetRecordTypeFromListType(ListTypeDefinition listType, bool throwOnMissingType = true)
        {
            var recordType = TypeLookup[listType.RecordType] as RecordTypeDefinition;
            if (recordType == null && throwOnMissingType)
                throw new ValidationException($"Unknown record type '{listType.RecordType}' for list type '{listType.Name}'.");
            return recordType;
        }

        /// <summary>
        /// Starts from a field name: the field's Type names the list type, whose RecordType names
        /// the record type.
        /// </summary>
        public RecordTypeDefinition GetRecordTypeFromListName(string fieldName, bool throwOnMissingType = true)
        {
            if (GetListTypeFromListFieldName(fieldName, throwOnMissingType) is not ListTypeDefinition listType) return null;
            // throwOnMissingType is passed on, so a missing record type gives null when the caller
            // asked not to throw.
            return GetRecordTypeFromListType(listType, throwOnMissingType);
        }

        public RecordTypeDefinition GetRecordTypeFromRecordName(string recordName, bool throwOnMissingType = true)
        {
            // A null name counts as missing instead of being looked up.
            var recordType = recordName != null ? TypeLookup[recordName] as RecordTypeDefinition : null;
            if (recordType == null && throwOnMissingType)
                throw new ValidationException("Unknown record '" + recordName + "'.");
            return recordType;
        }

        public ListTypeDefinition GetListTypeFromListFieldName(string fieldName, bool throwOnMissingType = true)
        {
            // Unknown fields resolve to "Text", so the error names the field, not the type.
            var type = GetFieldTypeFromFieldName(fieldName);
            var listType = TypeLookup[type] as ListTypeDefinition;
            if (listType == null && throwOnMissingType)
                throw new ValidationException("Unknown list '" + fieldName + "'.");
            return listType;
        }


        public IEnumerable<EnumerationTypeDefinition> GetEnumerationTypes()
        {
            return Types.OfType<EnumerationTypeDefinition>();
        }

        public List<EnumerationItemDefinition> GetEnumerationItems(string enumerationType)
        {
            // The name must refer to an enumeration type; the returned list is the type's own, so
            // changing it changes the definition.
            return (TypeLookup[enumerationType] as EnumerationTypeDefinition).EnumerationItems;
        }

        /// <summary>
        /// A null name gives null at once, and a name of another kind of type gives null through
        /// the as-cast; the enumeration, set and list getters below follow the same pattern.
        /// </summary>
        public RecordTypeDefinition GetRecordType(string typeName)
        {
            if (typeName == null) return null;
            var type = TypeLookup[typeName];
            return type as RecordTypeDefinition;
        }

        /// <summary>
        /// Reads Types directly rather than the lookup, so record types that share a name are all
        /// returned.
        /// </summary>
        public IEnumerable<RecordTypeDefinition> GetRecordTypes() => this.Types.OfType<RecordTypeDefinition>();

        /// <summary>
        /// One entry per member of the list's record type, each its typed default or empty value;
        /// an unknown list or a missing record type gives an empty record.
        /// </summary>
        public IDictionary<string, object> GetDefaultRecord(string listFieldName)
        {
            // Not throwing here is what lets an unknown list or a missing record type fall through
            // to the empty dictionary.
            var type = GetRecordTypeFromListName(listFieldName, throwOnMissingType: false);
            // Each member resolves its type against this definition; member names repeated within
            // one record make ToDictionary throw.
            return type?.Members.ToDictionary(mf => mf.Name,
                                              mf => mf.TypedDefaultValueOrEmpty(this))
                ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// A null definition also gives an empty record.
        /// </summary>
        public static IDictionary<string, object> GetDefaultRecord(string listFieldName, InfoFieldsDefinition infoFields)
        {
            return infoFields?.GetDefaultRecord(listFieldName) ?? new Dictionary<string, object>();
        }

        public EnumerationTypeDefinition GetEnumerationType(string typeName)
        {
            if (typeName == null) return null;
            var type = TypeLookup[typeName];
            return type as EnumerationTypeDefinition;
        }


        public bool IsEnumerationType(string typeName) => GetEnumerationType(typeName) != null;

        public SetTypeDefinition GetSetType(string typeName)
        {
            if (typeName == null) return null;
            var type = TypeLookup[typeName];
            return type as SetTypeDefinition;
        }

        public bool IsSetType(string typeName) => GetSetType(typeName) != null;

        public IEnumerable<SetTypeDefinition> GetSetTypes() => this.Types.OfType<SetTypeDefinition>();

        public ListTypeDefinition GetListType(string typeName)
        {
            if (typeName == null) return null;
            var type = TypeLookup[typeName];
            return type as ListTypeDefinition;
        }

        public IEnumerable<ListTypeDefinition> GetListTypes() => this.Types.OfType<ListTypeDefinition>();

        /// <summary>
        /// Raw lookup with no kind check; callers test the result with is or as, as
        /// InfoFieldDefinition does.
        /// </summary>
        public InfoTypeDefinition GetInfoType(string typeName)
        {
            return TypeLookup[typeName];
        }
    }
}
