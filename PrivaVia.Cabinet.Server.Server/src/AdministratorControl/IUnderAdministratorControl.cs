/*
 * Describes an item placed under administrator control: its ids, its approval template, and the
 * event-log type to record when it is removed.
 */
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl
{
    /// <summary>
    /// An item placed under administrator control
    /// </summary>
    internal interface IUnderAdministratorControl
    {
        int Id { get; }

        string ApprovalTemplateName { get; }

        long ApprovalProcessTemplateId { get; }

        string GetItemName();

        int GetItemId();

        EventLogDTO.EventLogTypes GetRemoveEventLogType();
    }
}
