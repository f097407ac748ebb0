/*
 * Three settings for internal requisition deadlines: enabled for all, enabled for receivers only,
 * or disabled. Each Description string ends in a NewRequisitions suffix after '#'.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic
{
    public enum InternalRequisitionDeadlineIsEnabledEnum
    {
        [Description("EnabledForAll#NewRequisitions")]
        EnabledForAll,
        [Description("EnabledForReceivers#NewRequisitions")]
        EnabledForReceivers,
        [Description("Disabled#NewRequisitions")]
        Disabled
    }
}
