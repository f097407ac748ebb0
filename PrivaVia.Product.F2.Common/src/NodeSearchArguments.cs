/*
 * Builds the filter part of a SQL node search. Each argument that is set adds one condition to a
 * WHERE fragment, joined by " and ". The values behind those conditions are bound as parameters on
 * the command or collected into a dictionary. WhereExpression rewrites Name into a LIKE pattern,
 * so any value bound after it is the wrapped one. Equality looks only at the parent filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    public class NodeSearchArguments : INotifyPropertyChanged
    {
        public long? NodeId { get; set; }

        public string Name { get; set; }

        public NodeTypes? NodeType { get; set; }

        public long? ParentId { get; set; }

        public bool? Deleted { get; set; }

        public bool? Inherit { get; set; }

        /// <summary>
        /// The copy and ten-argument constructors can set this to null, so WhereExpression checks
        /// for null before using it.
        /// </summary>
        public List<long> ParentIds { get; set; } = new List<long>();

        public bool? InBin { get; set; }

        public int? BinnedBy { get; set; }

        public DateTime? BinnedDate { get; set; }

        public NodeSearchArguments()
        {
            // The Name.Length checks below require a non-null Name, and every constructor
            // defaults it to an empty string.
            Name = "";
            // With InBin false, InBinWhereExpression adds "node.BinnedBy is  null", so a default
            // search leaves out binned nodes.
            InBin = false;
        }

        public NodeSearchArguments(NodeSearchArguments arg)
        {
            NodeId = arg.NodeId;
            Name = arg.Name ?? "";
            NodeType = arg.NodeType;
            ParentId = arg.ParentId;
            Deleted = arg.Deleted;
            Inherit = arg.Inherit;
            InBin = arg.InBin;
            BinnedBy = arg.BinnedBy;
            BinnedDate = arg.BinnedDate;
            // Copies the list so that later changes to one object's ParentIds do not affect the
            // other; a null source stays null.
            ParentIds = arg.ParentIds?.ToList();
        }

        /// <summary>
        /// Passes null for the bin fields, so unlike the parameterless constructor no bin condition
        /// is added.
        /// </summary>
        public NodeSearchArguments(long? nodeId,
            string name,
            NodeTypes? nodeType,
            long? parentId,
            bool? deleted,
            bool? inherit,
            List<long> parentIds) :
            this(nodeId, name, nodeType, parentId, deleted, inherit, null, null, null, parentIds)
        {
        }

        public NodeSearchArguments(long? nodeId,
            string name,
            NodeTypes? nodeType,
            long? parentId,
            bool? deleted,
            bool? inherit,
            bool? inBin,
            int? binnedBy,
            DateTime? binnedDate,
            List<long> parentIds)
        {
            NodeId = nodeId;
            Name = name ?? "";
            NodeType = nodeType;
            ParentId = parentId;
            Deleted = deleted;
            Inherit = inherit;
            InBin = inBin;
            BinnedBy = binnedBy;
            BinnedDate = binnedDate;
            ParentIds = parentIds;
        }
        public virtual string WhereExpression(SqlCommand cmd, UserInfoBasic uinf, int? currentUserId)
        {
            var s = "";
            if (NodeId != null)
                s += "node.id = @nodeId";
            // For example, Name "abc" adds "name Like @name" and leaves Name as "%abc%".
            if (Name.Length > 0)
            {
                s += (s.Length > 0 ? " and " : "") + "name Like @name";
                // The pattern is stored back in Name, where SetBindVariables and
                // GetSqlParameterDict pick it up; each further call wraps it again.
                Name = "%" + Name + "%";
            }
            if (NodeType != null)
                s += (s.Length > 0 ? " and " : "") + "node.nodeType = @nodeType";
            if (ParentId != null)
                s += (s.Length > 0 ? " and " : "") + "node.parentId = @parentId";
            if (ParentIds != null && ParentIds.Any())
            {
                // The ids go into the SQL text rather than a parameter, e.g. [3, 7] gives
                // "node.parentId in (3,7)".
                s += (s.Length > 0 ? " and " : "") + "node.parentId in (" + string.Join(",", ParentIds) + ")";
            }

            // Deleted true gives "node.deleted is not null" and false gives "node.deleted is
            // null"; no parameter is needed.
            if (Deleted != null)
                s += (s.Length > 0 ? " and " : "") + string.Format("node.deleted is {0} null", Deleted.Value ? "not" : "");
            if (Inherit != null)
                s += (s.Length > 0 ? " and " : "") + "node.inherit = @inherit";
            // Gets the text built so far so it can decide whether to prefix " and ".
            s +=  InBinWhereExpression(s);
            if (BinnedBy != null)
                s += (s.Length > 0 ? " and " : "") + "node.BinnedBy = @BinnedBy";

            return s;
        }

        /// <summary>
        /// Returns only the added fragment, with its own leading " and " when sql is non-empty, or
        /// "" for no condition.
        /// </summary>
        protected virtual string InBinWhereExpression(string sql)
        {
            if (InBin != null)
                return (sql.Length > 0 ? " and " : "") + string.Format("node.BinnedBy is {0} null", InBin.Value ? "not" : "");
            return "";
        }

        /// <summary>
        /// Binds one parameter for each placeholder WhereExpression can emit; Deleted, InBin and
        /// ParentIds are written into the text and need none.
        /// </summary>
        public virtual void SetBindVariables(SqlCommand cmd, UserInfoBasic uinf, int? currentUserId)
        {
            if (NodeId != null)
                cmd.Parameters.AddWithValue("@nodeId", NodeId);
            if (Name.Length > 0)
                cmd.Parameters.AddWithValue("@name", Name);
            if (NodeType != null)
                cmd.Parameters.AddWithValue("@nodeType", NodeType);
            if (ParentId != null)
                cmd.Parameters.AddWithValue("@parentId", ParentId);
            if (Inherit != null)
                cmd.Parameters.AddWithValue("@inherit", Inherit);
            if (BinnedBy != null)
                cmd.Parameters.AddWithValue("@BinnedBy", BinnedBy);
        }

        /// <summary>
        /// Covers only nodeId, name, nodeType and parentId; Name holds the "%" pattern only after
        /// WhereExpression has run.
        /// </summary>
        public virtual Dictionary<string, object> GetSqlParameterDict()
        {
            var returnDict = new Dictionary<string, object>();
            if (NodeId != null)
                returnDict.Add("@nodeId", NodeId);
            if (Name.Length > 0)
                returnDict.Add("@name", Name);
            if (NodeType != null)
                returnDict.Add("@nodeType", NodeType);
            if (ParentId != null)
                returnDict.Add("@parentId", ParentId);

            return returnDict;

        }

        public  event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Two argument sets match when ParentId and ParentIds agree; every other field is ignored.
        /// </summary>
        public bool Equals(NodeSearchArguments compareList)
        {
            if (compareList == null)
                return false;

            if (ParentId != compareList.ParentId)
                return false;

            if (!ParentIds.NullSafeSequenceEquals(compareList.ParentIds))
                return false;

            return true;
        }

    }
}
