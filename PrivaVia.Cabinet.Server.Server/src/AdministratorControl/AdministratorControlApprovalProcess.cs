#region

using System;
using PrivaVia.Database.Generic;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

/// <summary>
/// The approval process template assigned to a control area; one row per area.
/// </summary>
[Relation("AdministratorControlApprovalProcess")]
public sealed class AdministratorControlApprovalProcess
{
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; private set; }

    public long ApprovalProcessTemplateId { get; private set; }

    public ControlAreaType ControlArea { get; private set; }

    /// <summary>
    /// Resolved from the template table on read only.
    /// </summary>
    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [Name] FROM [ApprovalProcessTemplate] WHERE [Id] = [ApprovalProcessTemplateId]")]
    public string ApprovalProcessTemplateName { get; private set; }

    [Obsolete("For GenericHandler only!")]
    public AdministratorControlApprovalProcess()
    {
    }

    public AdministratorControlApprovalProcess(long approvalProcessTemplateId, ControlAreaType controlArea)
    {
        ApprovalProcessTemplateId = approvalProcessTemplateId;
        ControlArea = controlArea;
    }
}
