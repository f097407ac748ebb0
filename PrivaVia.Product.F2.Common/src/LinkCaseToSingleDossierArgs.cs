/*
 * Arguments for linking one dossier to a case, registered under the LinkDossierToCase replay
 * action. They hold the new case node id and the case folder settings.
 */
namespace PrivaVia.Product.F2.Common
{
  using PrivaVia.Product.F2.Common.DossierOperations;

  public class LinkCaseToSingleDossierArgs : ReplayableDossierActionArgs
  {
    public LinkCaseToSingleDossierArgs() : base(ReplayActionsEnum.LinkDossierToCase)
    {
    }

    public long NewCaseNodeId
    {
      get;
      set;
    }

    public override string ErrorMessageMaskWhenDossierIsInEdit
    {
      // The {0} slot takes the dossier's name.
      get { return "Cannot link the dossier '{0}' to case because you are currently editing it."; }
    }

    public CaseFolderArgs CaseFolderArgs
    {
      get;
      set;
    }
  }
}
