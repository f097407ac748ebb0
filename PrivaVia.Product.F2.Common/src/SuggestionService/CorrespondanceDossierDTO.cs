/*
 * Pairs a dossier node id with a case node id.
 */
namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class CorrespondanceDossierDTO
    {
        public long DossierNodeId { get; set; }
        public long CaseNodeId { get; set; }
    }
}
