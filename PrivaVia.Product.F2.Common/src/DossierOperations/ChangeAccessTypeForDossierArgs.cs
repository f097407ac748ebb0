/*
 * Replayable action arguments tagged ChangeDossierAccessType that carry the access type the
 * dossier should get, plus an edit-conflict message with a {0} placeholder for the dossier.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class ChangeAccessTypeForDossierArgs : ReplayableDossierActionArgs
    {
        public ChangeAccessTypeForDossierArgs() : base(ReplayActionsEnum.ChangeDossierAccessType)
        {
        }

        public F2Dossier.AccessTypes NewAccessType { get; set; }

        public override string ErrorMessageMaskWhenDossierIsInEdit { get => "Cannot change access type for the dossier '{0}' because you are currently editing it."; }
    }
}
