using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.EventLog.EventLogDTO;
using static PrivaVia.Product.F2.Common.RolePrivilege;

namespace PrivaVia.Cabinet.Server.Server.TrustCode
{
	/// <summary>
	/// Used for logging changes to the <see cref="RolePrivilege"/> in the EventLog.
	/// </summary>
	[Database.Generic.Relation("RolePrivilegeEventLog", BaseTypeRelationColumn = "EventLogId")]
	internal class RolePrivilegeEventLog : TrustCodeEventLog
	{
		/// <summary>
		/// Copied from the role privilege when logging, so the entry still describes it after the
		/// privilege is deleted.
		/// </summary>
		public PrivilegeTypeType PrivilegeType { get; set; }
		public int? OrganizationId { get; set; }
		public int? AccessGroupId { get; set; }
		#region Constructors
		/// <summary>
		/// Makes the class deserializable by the Generic handler.
		/// </summary>
		public RolePrivilegeEventLog()
		{
		}
	    /// <summary>
	    /// Initializes the class with the relevant fields from the RolePrivilege class.
	    /// </summary>
	    /// <param name="rolePrivilege"><see cref="RolePrivilege"/></param>
	    /// <param name="logType">Indicates whether <paramref name="rolePrivilege"/> was inserted or deleted.</param>
	    public RolePrivilegeEventLog(RolePrivilege rolePrivilege, EventLogTypes logType) : base(rolePrivilege.TrustId, logType)
		{
			// GroupId on the privilege is stored as AccessGroupId in the log row.
			PrivilegeType = rolePrivilege.PrivilegeType;
			OrganizationId = rolePrivilege.OrganizationId;
			AccessGroupId = rolePrivilege.GroupId;
		}
		#endregion Constructors
	}
}
