/*
 * Two foreign requisition categories: requisition type and receiver assessment type.
 */
namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public enum ForeignRequisitionEnumType
    {
        RequisitionType     ,// 0
        ReceiverAssessmentType,// 1
    }
}
