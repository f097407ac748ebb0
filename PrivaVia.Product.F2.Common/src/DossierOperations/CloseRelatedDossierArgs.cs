/*
 * Replayable related-dossier action arguments tagged CloseRelatedDossier that carry the related
 * dossier info, a membership id and a CloseOnlyIfResponsible flag; the edit-conflict message
 * speaks of a generic related dossier action.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class CloseRelatedDossierArgs : ReplayableRelatedDossierActionArgs
    {
        public CloseRelatedDossierArgs() : base(ReplayActionsEnum.CloseRelatedDossier)
        {
        }

        public RelatedDossierInfo RelatedDossierInfo { get; set; }

        public int MembershipId { get; set; }

        public bool CloseOnlyIfResponsible { get; set; }

        public override string ErrorMessageMaskWhenDossierIsInEdit { get => "Cannot make the related dossier action for the dossier '{0}' because you are currently editing it."; }
    }
}
