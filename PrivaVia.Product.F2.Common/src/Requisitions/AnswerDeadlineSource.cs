/*
 * Which of three deadlines an answer deadline comes from.
 */
namespace PrivaVia.Product.F2.Common.Requisitions {
    public enum AnswerDeadlineSource {
        RequisitionDeadline,
        InternalRequisitionDeadline,
        RequisitionDossierDeadline
    }
}
