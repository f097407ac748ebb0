/*
 * Links a dossier, given by its DTO, to the case with NewCaseNodeId, and passes
 * UserInteractionArgs along.
 */
using PrivaVia.Product.F2.Common.UserInteraction;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class LinkCaseToDossierArgs
    {
        public LinkCaseToDossierDTO DossierDTO { get; set; }
        public long NewCaseNodeId { get; set; }
        
        public UserInteractionArgs UserInteractionArgs { get; set; }
    }
}
