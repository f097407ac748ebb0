/*
 * Request arguments holding only an answer dossier node id.
 */
namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class GetMyUnansweredUncompletedRequisitionsArgs
    {
        public long AnswerDossierNodeId { get; set; }
    }
}
