/*
 * Wraps one row of a node query in read-only properties, converting each column once in the
 * constructor. The three flag columns are optional, so the same type serves queries that select
 * them and queries that do not.
 */
using System;
using System.Data;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// A node of the template tree as read by DocumentTemplateHandler: the Node columns and
    /// whether it has children and template sub-folders.
    /// </summary>
    public class TemplateNode
    {
        public long Id { get; }
        public string Name { get; }
        public NodeTypes NodeType { get; }
        public long? ParentId { get; }
        public DateTime? Deleted { get; }
        public bool HasChildren { get; }
        public bool HasSubFolders { get; }
        public bool IsSubFolder { get; }

        public TemplateNode(DataRow row)
        {
            Id = Convert.ToInt64(row["id"]);
            Name = row["name"] as string;
            NodeType = (NodeTypes)Convert.ToInt32(row["nodetype"]);
            // DBNull gives null here instead of reaching Convert.ToInt64, which would fail on it.
            ParentId = row["parentid"] is DBNull ? (long?)null : Convert.ToInt64(row["parentid"]);
            Deleted = row["deleted"] as DateTime?;
            // A flag is true only when its column exists and holds a boolean true; a missing
            // column or DBNull gives false.
            HasChildren = row.Table.Columns.Contains("HasChildren") && row["HasChildren"] is bool children && children;
            HasSubFolders = row.Table.Columns.Contains("HasSubFolders") && row["HasSubFolders"] is bool subFolders && subFolders;
            IsSubFolder = row.Table.Columns.Contains("IsSubFolder") && row["IsSubFolder"] is bool subFolder && subFolder;
        }
    }
}
