/*
 * Entity for one row of the ExtensionRecord relation, holding JSON data attached to a node under a
 * name. The creating constructor validates its inputs and stamps LastUpdated with local time, and
 * the loading constructor reuses that validation before setting the stored Id and timestamp.
 */
using System;
using PrivaVia.CaseManagement.Extensibility.Server;
using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    /// <summary>
    /// Shares the ExtensionRecord relation with ExtensionDataRecordWithXml but maps no XML column.
    /// </summary>
    [Relation("ExtensionRecord")]
    public class ExtensionDataRecord : IExtensionDataRecord
    {
        public ExtensionDataRecord()
        {
        }

        /// <summary>
        /// Each Conditions check throws before any property is set. nodeType may be 0 but nodeId
        /// must be at least 1, and name and json must not be null, empty or whitespace.
        /// </summary>
        public ExtensionDataRecord(int nodeType, long nodeId, string name, string json)
        {
            nodeType.Requires(nameof(nodeType)).IsGreaterOrEqual(0);
            nodeId.Requires(nameof(nodeId)).IsGreaterThan(0);
            name.Requires(nameof(name)).IsNotNullOrWhiteSpace();
            json.Requires(nameof(json)).IsNotNullOrWhiteSpace();

            NodeType = nodeType;
            NodeId = nodeId;
            Name = name;
            JsonData = json;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// The chained constructor runs first, so its checks and its DateTime.Now stamp happen
        /// before id is checked. The stamp is then replaced by lastUpdated.
        /// </summary>
        public ExtensionDataRecord(long id, int nodeType, long nodeId, string name, string json, DateTime lastUpdated)
            : this(nodeType, nodeId, name, json)
        {
            id.Requires(nameof(id)).IsGreaterThan(0);

            Id = id;
            LastUpdated = lastUpdated;
        }

        // --- Database base
        [Mapping(Field.PrimaryKey)]
        public long Id { get; set; }

        public int NodeType { get; set; }

        public long NodeId { get; set; }

        public string Name { get; set; }

        public string JsonData { get; set; }

        public DateTime LastUpdated { get; set; }
    }
}
