/*
 * Links a requisition, by Requisition_Id, to one enum type item id.
 */
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public interface IRequisitionType
    {
        long Id { get; }

        long Requisition_Id { get; }

        int EnumTypeItem_Id { get; }
    }
}
