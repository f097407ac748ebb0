/*
 * Requisition state icons; Overdue, Urgent and OnTime each have an Edited variant.
 */
using PrivaVia.Product.F2.Common.Dossiers;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public enum RequisitionIcon
    {
        Retracted,
        Assessed,
        Executed,
        Overdue,
        OverdueEdited,
        Urgent,
        UrgentEdited,
        OnTime,
        OnTimeEdited,
        Rejected
    }
}
