/*
 * Keeps two separate registries of column mappings, one for cases and one for dossiers, each
 * linking a process name and column name to a typed, numbered slot. Entries are added through
 * AddCaseMapping or AddDossierMapping, which reject a second use of the same type and number
 * within the same list. Lookups by process and column return the matching field reference, or
 * null. GetTransportObject hands the same lists to a serializable client object, which can build a
 * nested dictionary of enum items for the enum types its mappings refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Product.F2.Common
{
    public class ExtensionSearchDataMapping
    {
        /// <summary>
        /// The two lists are checked for slot clashes independently, so the same type and number
        /// may appear once in each.
        /// </summary>
        private List<ColumnMapping> CaseMappingList;
        private List<ColumnMapping> DossierMappingList;

        public IEnumerable<ColumnMapping> CaseMappings => CaseMappingList;

        public IEnumerable<ColumnMapping> DossierMappings => DossierMappingList;

        public ExtensionSearchDataMapping()
        {
            CaseMappingList = new List<ColumnMapping>();
            DossierMappingList = new List<ColumnMapping>();
        }

        [Serializable]
        public class ColumnMapping
        {
            public string ProcessName { get; set; }
            public string ColumnName { get; set; }
            public string DataTemplate { get; set; }
            public string EnumTypeId { get; set; }
            public bool ExternalIdForEnum { get; set; }

            public ExtensionSearchFieldReference FieldReference { get; set; }

            private string _title;

            /// <summary>
            /// Falls back to ColumnName when no title or an empty title was set; for example, a
            /// title of "" with column "Amount" reads as "Amount".
            /// </summary>
            public string Title
            {
                get { return !string.IsNullOrEmpty(_title) ? _title : ColumnName; }
                set { _title = value; }
            }

            /// <summary>
            /// Leaves every member unset, including FieldReference, which stays null until
            /// assigned.
            /// </summary>
            public ColumnMapping()
            {
            }

            /// <summary>
            /// processName and columnName must be non-null and non-empty, or the Conditions check
            /// throws. Title, enum type id and template are stored as given, null included.
            /// </summary>
            public ColumnMapping(string processName, string columnName, string title, ExtensionSearchFieldReference.FieldTypeEnum fieldType, int fieldNumber, string enumTypeId, bool externalIdForEnum, string dataTemplate)
            {
                Condition.Requires(processName, "processName").IsNotNullOrEmpty();
                Condition.Requires(columnName, "columnName").IsNotNullOrEmpty();

                ProcessName = processName;
                ColumnName = columnName;
                Title = title;

                FieldReference = new ExtensionSearchFieldReference(fieldType, fieldNumber);

                EnumTypeId = enumTypeId;
                ExternalIdForEnum = externalIdForEnum;
                DataTemplate = dataTemplate;
            }
        }

        /// <summary>
        /// Uniqueness is judged by type and number only, not by names. If process A column X holds
        /// Int 3, adding process B column Y with Int 3 throws; String 3 is still allowed. The same
        /// process and column may be added twice with different slots.
        /// </summary>
        private void AddMapping(string processName, string columnName, string title, int fieldNumber, ExtensionSearchFieldReference.FieldTypeEnum fieldType, string enumTypeId, bool externalIdForEnum, string dataTemplate, List<ColumnMapping> mappingList)
        {
            var existing = mappingList.FirstOrDefault(m => m.FieldReference.FieldNumber == fieldNumber && m.FieldReference.FieldType == fieldType);

            if (existing != null)
            {
                var msg =
                    $"The field number {fieldNumber} cannot be used for processName '{processName}' and columnName '{columnName}' because it is already used by processName '{existing.ProcessName}',columnName '{existing.ColumnName}'.";

                throw new ExtensionSearchDataMappingConfigurationException(msg);
            }

            mappingList.Add(new ColumnMapping(processName, columnName, title, fieldType, fieldNumber, enumTypeId, externalIdForEnum, dataTemplate));
        }

        public void AddCaseMapping(string processName, string columnName, string title, int fieldNumber, ExtensionSearchFieldReference.FieldTypeEnum fieldType, string enumTypeId, bool externalIdForEnum, string dataTemplate)
        {
            AddMapping(processName, columnName, title, fieldNumber, fieldType, enumTypeId, externalIdForEnum, dataTemplate, CaseMappingList);
        }

        public void AddDossierMapping(string processName, string columnName, string title, int fieldNumber, ExtensionSearchFieldReference.FieldTypeEnum fieldType, string enumTypeId, bool externalIdForEnum, string dataTemplate)
        {
            AddMapping(processName, columnName, title, fieldNumber, fieldType, enumTypeId, externalIdForEnum, dataTemplate, DossierMappingList);
        }

        /// <summary>
        /// Returns the field reference of the first mapping whose process and column names both
        /// match exactly, compared case-sensitively with ==, or null when none matches.
        /// </summary>
        private ExtensionSearchFieldReference GetFieldNumber(string processName, string columnName, IEnumerable<ColumnMapping> columnMappings)
        {
            var col = columnMappings.FirstOrDefault(c => c.ProcessName == processName && c.ColumnName == columnName);
            return col?.FieldReference;
        }

        public ExtensionSearchFieldReference GetFieldNumberForDossier(string processName, string columnName)
        {
            return GetFieldNumber(processName, columnName, DossierMappings);
        }

        public ExtensionSearchFieldReference GetFieldNumberForCase(string processName, string columnName)
        {
            return GetFieldNumber(processName, columnName, CaseMappings);
        }

        /// <summary>
        /// The client object receives the same list instances, not copies, so mappings added later
        /// show through it.
        /// </summary>
        public ClientExtensionSearchDataMapping GetTransportObject()
        {
            return new ClientExtensionSearchDataMapping
            {
                CaseMappings = CaseMappingList,
                DossierMappings = DossierMappingList
            };
        }
    }

    [Serializable]
    public class ClientExtensionSearchDataMapping
    {
        public List<ExtensionSearchDataMapping.ColumnMapping> CaseMappings { get; set; }
        public List<ExtensionSearchDataMapping.ColumnMapping> DossierMappings { get; set; }

        public ClientExtensionSearchDataMapping()
        {
        }

        /// <summary>
        /// Both lists must be non-null, or the foreach throws. Only mappings with ExternalIdForEnum
        /// set and a non-null EnumTypeId count, and each id is looked up once. Case mappings with
        /// ids "A" and "B" plus a dossier mapping with "A" give two outer entries, "A" and "B",
        /// each mapping item keys to items.
        /// </summary>
        public XmlSerializableDictionaryWrapper<XmlSerializableDictionaryWrapper<EnumTypeItem>> GetEnumTypesForCaching()
        {
            Dictionary<string, XmlSerializableDictionaryWrapper<EnumTypeItem>> dic =
                new Dictionary<string, XmlSerializableDictionaryWrapper<EnumTypeItem>>();

            // Pairs are collected in first-seen order and checked for duplicates here, so the
            // later dic.Add never meets a repeated key.
            var existance = new List<(string, XmlSerializableDictionaryWrapper<EnumTypeItem>)>();

            foreach (var item in CaseMappings)
            {
                if (item.ExternalIdForEnum && item.EnumTypeId != null &&
                    !existance.Select(c => c.Item1).Contains(item.EnumTypeId))
                    existance.Add((item.EnumTypeId, GeneralTypeItemsSerializableDict(item.EnumTypeId)));
            }

            foreach (var item in DossierMappings)
            {
                if (item.ExternalIdForEnum && item.EnumTypeId != null &&
                    !existance.Select(c => c.Item1).Contains(item.EnumTypeId))
                    existance.Add((item.EnumTypeId, GeneralTypeItemsSerializableDict(item.EnumTypeId)));
            }

            foreach (var item in existance)
            {
                dic.Add(item.Item1, item.Item2);
            }

            var dicForCache = new XmlSerializableDictionaryWrapper<XmlSerializableDictionaryWrapper<EnumTypeItem>>(dic);

            return dicForCache;
        }

        /// <summary>
        /// Inner keys are the items' keys turned to strings; if two keys give the same string,
        /// Dictionary.Add throws ArgumentException.
        /// </summary>
        private XmlSerializableDictionaryWrapper<EnumTypeItem> GeneralTypeItemsSerializableDict(string typeId)
        {
            Dictionary<string, EnumTypeItem> dic = new Dictionary<string, EnumTypeItem>();
            foreach (var item in DynamicEnums.Impl.GeneralTypeItems(typeId))
            {
                dic.Add(item.Key.ToString(), item.Value);
            }

            return new XmlSerializableDictionaryWrapper<EnumTypeItem>(dic);
        }
    }
}
