/*
 * Read view of the PrivilegeUnderAdministratorControl table. It adds the approval template name
 * through a derived SQL column and implements IUnderAdministratorControl, which exposes the
 * privilege's localized description as the item name and its integer value as the item id. ToDTO
 * packs the row id, the privilege, and the template id and name into a
 * PrivilegeWithAdministratorApprovalTemplateDTO.
 */
#region

using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.EventLog;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

[Relation("PrivilegeUnderAdministratorControl")]
internal sealed class RichPrivilegeUnderAdministratorControl : IUnderAdministratorControl
{
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; private set; }

    public PrivilegeTypeType Privilege { get; private set; }

    public string GetItemName()
    {
        return EnumLocalizer.GetEnumDescription(Privilege, true);
    }

    public int GetItemId()
    {
        // Matches the integer that the handler writes to the event log for this privilege.
        return (int)Privilege;
    }

    public EventLogDTO.EventLogTypes GetRemoveEventLogType()
    {
        // Removing an item of this kind is logged with the privilege-specific approval-started
        // event type.
        return EventLogDTO.EventLogTypes.RemovePrivilegeUnderAdminstratorControl_ApprovalStarted;
    }

    public long ApprovalProcessTemplateId { get; private set; }

    /// <summary>
    /// Looked up by ApprovalProcessTemplateId each time the row is read; it is never written back.
    /// </summary>
    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [Name] FROM [ApprovalProcessTemplate] WHERE [Id] = [ApprovalProcessTemplateId]")]
    public string ApprovalTemplateName { get; private set; }

    [Obsolete("For GenericHandler only!")]
    public RichPrivilegeUnderAdministratorControl()
    {
    }


    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    public PrivilegeWithAdministratorApprovalTemplateDTO ToDTO()
    {
        return new PrivilegeWithAdministratorApprovalTemplateDTO(Id, Privilege,
            new AdministratorApprovalTemplateDTO(ApprovalProcessTemplateId, ApprovalTemplateName));
    }
}
