/*
 * Requisition status values; the TypeConverter attribute routes conversion of each value through
 * EnumLocalizer.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [System.ComponentModel.TypeConverter(typeof(EnumLocalizer))]
    public enum RequisitionStatusTypes
    {
        Created,
        Sent,
        EditedAfterSent,
        Retracted,
        Accepted,
        Executed,
        Assessed,
        Approved,
        Rejected,
        Seen
    }
}
