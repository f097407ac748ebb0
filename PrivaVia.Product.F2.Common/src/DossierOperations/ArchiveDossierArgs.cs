/*
 * Replayable action arguments tagged ArchiveDossier, with their own edit-conflict message whose
 * {0} slot is formatted in by the caller.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class ArchiveDossierArgs : ReplayableDossierActionArgs
    {
        public ArchiveDossierArgs() : base(ReplayActionsEnum.ArchiveDossier)
        {
        }

        public override string ErrorMessageMaskWhenDossierIsInEdit { get => "Cannot archive the dossier '{0}' because you are currently editing it."; }
    }
}
