/*
 * Generic base holding RemoveRequisitionAnswer, typed so that a derived service can return its own
 * RequisitionDTO subtype.
 */
using PrivaVia.Database;

using PrivaVia.Product.F2.Common.Requisitions;

namespace PrivaVia.Product.F2.Common.SharedServices
{
    public interface IRequisitionServiceBase<TRequisitionDTO> where TRequisitionDTO : RequisitionDTO
    {
        TRequisitionDTO RemoveRequisitionAnswer(RemoveRequisitionAnswerArgs args);
    }
}
