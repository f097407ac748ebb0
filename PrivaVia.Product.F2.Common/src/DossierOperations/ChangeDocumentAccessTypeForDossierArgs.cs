/*
 * Replayable action arguments tagged ChangeDocumentAccessTypeForDossier that carry the new
 * document access type as an EnumTypeItem, plus an edit-conflict message with a {0} placeholder
 * for the dossier.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class ChangeDocumentAccessTypeForDossierArgs : ReplayableDossierActionArgs
    {
        public ChangeDocumentAccessTypeForDossierArgs() : base(ReplayActionsEnum.ChangeDocumentAccessTypeForDossier)
        {
        }

        public EnumTypeItem NewDocumentAccessType { get; set; }

        public override string ErrorMessageMaskWhenDossierIsInEdit { get => "Cannot change document access type for the dossier '{0}' because you are currently editing it."; }
    }
}
