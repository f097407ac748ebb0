namespace PrivaVia.Product.F2.Common.NodeAccessInfo
{
    /// <summary>
    /// Contains information about NodeAccesses
    /// </summary>
    public class NodeAccessInfoDTO
    {
        public long NodeId { get; set; }

        /// <summary>
        /// Either StaffId or GroupId identifies whom the access row is for; both are nullable.
        /// </summary>
        public int? StaffId { get; set; }

        public int? GroupId { get; set; }


        public string GroupType { get; set; }

        /// <summary>
        /// Set when the group is the access group of an authority rather than an ordinary group.
        /// </summary>
        public bool IsAuthorityAccessGroup { get; set; }

        /// <summary>
        /// Null when no access dimension applies to the row.
        /// </summary>
        public NodeAccess.AccessDimensions? AccessDimension { get; set; }

        /// <summary>
        /// ReadAccess and WriteAccess describe the access granted by this row; the Employee* flags
        /// below describe what the current employee may do on the node.
        /// </summary>
        public bool ReadAccess { get; set; }

        public bool WriteAccess { get; set; }

        /// <summary>
        /// The employee may grant access on one step lower that the specified node. The accessgroup is the accessgroup of the current node.
        /// </summary>
        public bool AdminSubNodes { get; set; }

        /// <summary>
        /// EmployeeName and AccessGroupName are display names for StaffId and GroupId respectively.
        /// </summary>
        public string EmployeeName { get; set; }

        public string AccessGroupName { get; set; }

        /// <summary>
        /// If null, the access is inherit on this node.
        /// Otherwise it contains the path of the node is inherited from.
        /// </summary>
        public string InheritFrom { get; set; }

        /// <summary>
        /// True if the 'employee' has read access on this node. InheritFrom may be not null.
        /// </summary>
        public bool EmployeeCanRead { get; set; }

        /// <summary>
        /// True if the 'employee' has write access on this node.
        /// </summary>
        public bool EmployeeCanWrite { get; set; }

        /// <summary>
        /// True if the 'employee' has access to add new access-groups on this node.
        /// </summary>
        public bool EmployeeCanAdminSubNodes { get; set; }

        /// <summary>
        /// To describe the context. For added rows from the server this property will not be set/returned.
        /// </summary>
        public PartyType? PartyType { get; set; }

        /// <summary>
        /// To describe the context. For added rows from the server this property will not be set/returned.
        /// </summary>
        public bool? PartyActive { get; set; }

        /// <summary>
        /// To describe the context. For added rows from the server this property will not be set/returned.
        /// </summary>
        public bool? UserIsActive { get; set; }
    }
}
