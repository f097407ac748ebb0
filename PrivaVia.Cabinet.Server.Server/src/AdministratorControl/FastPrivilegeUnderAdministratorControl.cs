/*
 * Maps one row of the PrivilegeUnderAdministratorControl table, which pairs a privilege with the
 * id of an approval process template. The Relation and Mapping attributes let GenericHandler
 * store, read and delete it, and the database's auto-increment assigns Id.
 */
#region

using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.EventLog;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using Castle.Core.Internal;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

[Relation("PrivilegeUnderAdministratorControl")]
public sealed class FastPrivilegeUnderAdministratorControl
{
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; private set; }

    public PrivilegeTypeType Privilege { get; private set; }

    public long ApprovalProcessTemplateId { get; private set; }


    /// <summary>
    /// GenericHandler uses this parameterless constructor to build objects from rows. Application
    /// code uses the two-argument constructor, which leaves Id unset until the database assigns
    /// one.
    /// </summary>
    [Obsolete("For GenericHandler only!")]
    public FastPrivilegeUnderAdministratorControl()
    {
    }

    public FastPrivilegeUnderAdministratorControl(PrivilegeTypeType privilege, long approvalProcessTemplateId)
    {
        Privilege = privilege;
        ApprovalProcessTemplateId = approvalProcessTemplateId;
    }
}
