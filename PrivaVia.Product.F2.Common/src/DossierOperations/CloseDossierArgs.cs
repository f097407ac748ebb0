/*
 * Replayable action arguments tagged CloseDossier that carry a membership id and a
 * CloseOnlyIfResponsible flag, plus an edit-conflict message with a {0} placeholder.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class CloseDossierArgs : ReplayableDossierActionArgs
    {
        public CloseDossierArgs() : base(ReplayActionsEnum.CloseDossier)
        {
        }

        public int MembershipId { get; set; }

        public bool CloseOnlyIfResponsible { get; set; }

        public override string ErrorMessageMaskWhenDossierIsInEdit { get => "Cannot close the dossier '{0}' because you are currently editing it."; }
    }
}
