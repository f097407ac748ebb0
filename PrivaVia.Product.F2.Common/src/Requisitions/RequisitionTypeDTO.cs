/*
 * Plain data record linking a requisition, through Requisition_Id, to one enum type item.
 */
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionTypeDTO : IRequisitionType
    {
        public long Id { get; set; }
        public long Requisition_Id { get; set; }
        public int EnumTypeItem_Id { get; set; }

        public RequisitionTypeDTO()
        {
        }
    }
}
