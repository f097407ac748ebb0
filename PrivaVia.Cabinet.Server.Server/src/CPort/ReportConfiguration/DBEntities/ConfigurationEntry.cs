/*
 * Database entity for one stored CPort report configuration. It is mapped to
 * CPortReportConfiguration through ConfigurationNodeId and holds the report JSON plus audit dates
 * and staff ids.
 */
using System;

using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.DBEntities
{
    [Serializable]
    [Relation("CPortReportConfiguration", BaseTypeRelationColumn = "ConfigurationNodeId")]
    public class ConfigurationEntry : NodeBase
    {
        public string ReportFoundationId { get; set; }
        public DateTime UpdatedDate { get; set; }
        public int UpdaterStaffId { get; set; }
        public DateTime CreatedDate { get; set; }
        public int AuthorStaffId { get; set; }
        public string ReportConfigurationJson { get; set; }
        public string ReferenceId { get; set; }

        /// <summary>
        /// Any non-empty ReferenceId makes the entry read-only. This property and NodeType are not
        /// read from the database.
        /// </summary>
        [Mapping(Field.Ignored)] public bool IsReadOnly => !string.IsNullOrEmpty(ReferenceId);
        [Mapping(Field.Ignored)] public override NodeTypes NodeType => NodeTypes.CPortReportConfiguration; //To not get NodeType from database - always the same
    }
}
