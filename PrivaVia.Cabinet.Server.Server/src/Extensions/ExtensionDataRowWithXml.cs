/*
 * Entity for a row of the ExtensionRow relation: one named XML/JSON payload that belongs to a
 * record through Record_Id. Content rebuilds an ExtensionRecordContent from the two stored
 * strings, and both UpdateData overloads end by stamping LastUpdated again.
 */
using System;
using PrivaVia.CaseManagement.Extensibility.Server;
using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    [Relation("ExtensionRow")]
    public class ExtensionDataRowWithXml : IExtensionDataRow
    {
        public ExtensionDataRowWithXml()
        {
        }

        /// <summary>
        /// The Guid key comes from the caller because the primary key is not auto-incremented.
        /// recordId must be at least 1, name must not be blank, and both payload halves must be
        /// non-null (empty is allowed). Position is not set here and stays 0.
        /// </summary>
        public ExtensionDataRowWithXml(Guid id, long recordId, string name, ExtensionRecordContent data)
        {
            recordId.Requires(nameof(recordId)).IsGreaterThan(0);
            name.Requires(nameof(name)).IsNotNullOrWhiteSpace();
            data.Xml.Requires(nameof(data.Xml)).IsNotNull();
            data.Json.Requires(nameof(data.Json)).IsNotNull();

            Id = id;
            Record_Id = recordId;
            Name = name;
            XmlData = data.Xml;
            JsonData = data.Json;
            LastUpdated = DateTime.Now;
        }

        // --- Database base
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public Guid Id { get; set; }

        public long Record_Id { get; set; }

        public string Name { get; set; }

        [Mapping(ColumnName = "Data")]
        public string XmlData { get; set; }

        public string JsonData { get; set; }

        public DateTime LastUpdated { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// Content is built on each read and excluded from mapping. Its Format is Json when
        /// JsonData is non-empty and Xml otherwise.
        /// </summary>
        [Mapping(Field.Ignored)]
        public ExtensionRecordContent Content
        {
            get { return new ExtensionRecordContent(XmlData, JsonData); }
        }

        /// <summary>
        /// Sets the JSON first, then hands the XML to the other overload, which checks it and
        /// stamps LastUpdated.
        /// </summary>
        public void UpdateData(ExtensionRecordContent data)
        {
            data.Json.Requires(nameof(data.Json)).IsNotNull();

            JsonData = data.Json;
            UpdateData(data.Xml);
        }

        public void UpdateData(string xmlData)
        {
            xmlData.Requires(nameof(xmlData)).IsNotNull();

            XmlData = xmlData;
            LastUpdated = DateTime.Now;
        }
    }
}
