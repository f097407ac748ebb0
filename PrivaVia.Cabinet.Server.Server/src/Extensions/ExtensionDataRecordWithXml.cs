/*
 * Maps the same ExtensionRecord relation as ExtensionDataRecord but also carries the XML column,
 * with content passed as an ExtensionRecordContent pair. The constructors validate and stamp
 * LastUpdated. UpdateData replaces both payloads and stamps LastUpdated again.
 */
using System;
using PrivaVia.CaseManagement.Extensibility.Server;
using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    [Relation("ExtensionRecord")]
    public class ExtensionDataRecordWithXml : IExtensionDataRecord
    {
        // --- Database base
        [Mapping(Field.PrimaryKey)]
        public long Id { get; set; }

        public int NodeType { get; set; }

        public long NodeId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// XmlData is stored in the column named Data.
        /// </summary>
        [Mapping(ColumnName = "Data")]
        public string XmlData { get; set; }

        public string JsonData { get; set; }

        public DateTime LastUpdated { get; set; }

        public ExtensionDataRecordWithXml()
        {
        }

        /// <summary>
        /// Only the JSON half has to be non-blank here. content.Xml is copied as given, including
        /// null.
        /// </summary>
        public ExtensionDataRecordWithXml(int nodeType, long nodeId, string name, ExtensionRecordContent content)
        {
            nodeType.Requires(nameof(nodeType)).IsGreaterOrEqual(0);
            nodeId.Requires(nameof(nodeId)).IsGreaterThan(0);
            name.Requires(nameof(name)).IsNotNullOrWhiteSpace();
            content.Json.Requires(nameof(content.Json)).IsNotNullOrWhiteSpace();

            NodeType = nodeType;
            NodeId = nodeId;
            Name = name;
            JsonData = content.Json;
            XmlData = content.Xml;
            LastUpdated = DateTime.Now;
        }

        public ExtensionDataRecordWithXml(long id, int nodeType, long nodeId, string name, ExtensionRecordContent content, DateTime lastUpdated)
            : this(nodeType, nodeId, name, content)
        {
            id.Requires(nameof(id)).IsGreaterThan(0);

            Id = id;
            LastUpdated = lastUpdated;
        }

        /// <summary>
        /// Unlike the constructor, both halves must be non-null, but either may be empty. Every
        /// call moves LastUpdated to the current local time.
        /// </summary>
        public void UpdateData(ExtensionRecordContent content)
        {
            content.Json.Requires(nameof(content.Json)).IsNotNull();
            content.Xml.Requires(nameof(content.Xml)).IsNotNull();
            
            JsonData = content.Json;
            XmlData = content.Xml;
            LastUpdated = DateTime.Now;
        }
    }
}
