/*
 * Maps a row of RoleUnderAdministratorControl, which links a TrustCode row id to an approval
 * process template id. Two derived properties are filled by SQL subqueries when the row is read
 * and are skipped on update: the trust code value found through TrustCodeId, and the template's
 * name.
 */
#region

using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Utility;
using Castle.Core.Internal;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

[Relation("RoleUnderAdministratorControl")]
public sealed class FastRoleUnderAdministratorControl
{
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; private set; }

    public int TrustCodeId { get; private set; }


    /// <summary>
    /// Unlike TrustCodeId, this is the [trustCode] column of the referenced TrustCode row, not that
    /// row's primary key.
    /// </summary>
    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [trustCode] FROM [TrustCode] WHERE [TrustCode].[id] = [TrustCodeId]")]
    public int TrustCode { get; private set; }

    public long ApprovalProcessTemplateId { get; private set; }

    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [Name] FROM [ApprovalProcessTemplate] WHERE [Id] = [ApprovalProcessTemplateId]")]
    public string ApprovalProcessTemplateName { get; private set; }

    [Obsolete("For GenericHandler only!")]
    public FastRoleUnderAdministratorControl()
    {
    }

    /// <summary>
    /// Only the two stored foreign ids are set here; the derived fields keep their default values
    /// until the object is read back from the database.
    /// </summary>
    public FastRoleUnderAdministratorControl(int trustCodeId, long approvalProcessTemplateId)
    {
        TrustCodeId = trustCodeId;
        ApprovalProcessTemplateId = approvalProcessTemplateId;
    }
}
