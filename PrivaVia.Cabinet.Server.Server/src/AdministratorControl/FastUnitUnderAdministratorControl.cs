/*
 * Maps one row that binds a unit document id to an approval process template. Application code
 * builds it with the two-argument constructor for GenericHandler to insert, and the template name
 * is only filled in when a row is read back.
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

/// <summary>
/// Write-side view of UnitUnderAdministratorControl, keyed by the unit's document id.
/// </summary>
[Relation("UnitUnderAdministratorControl")]
public class FastUnitUnderAdministratorControl
{
    /// <summary>
    /// Left at zero by the constructor; the database assigns the key on insert.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; private set; }

    public int UnitDocId { get; private set; }

    public long ApprovalProcessTemplateId { get; private set; }

    /// <summary>
    /// Read-only lookup of the template name, excluded from writes.
    /// </summary>
    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [Name] FROM [ApprovalProcessTemplate] WHERE [Id] = [ApprovalProcessTemplateId]")]
    public string ApprovalProcessTemplateName { get; private set; }


    /// <summary>
    /// Needed by GenericHandler to build rows when reading.
    /// </summary>
    [Obsolete("For GenericHandler only!")]
    public FastUnitUnderAdministratorControl()
    {
    }

    /// <summary>
    /// Sets only the two stored columns; ApprovalProcessTemplateName stays null until the row is
    /// read back.
    /// </summary>
    public FastUnitUnderAdministratorControl(int unitDocId, long approvalProcessTemplateId)
    {
        UnitDocId = unitDocId;
        ApprovalProcessTemplateId = approvalProcessTemplateId;
    }
}
