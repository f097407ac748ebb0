/*
 * Carries a dossier node id, title and document number for linking a case, using the fields of
 * DossierMassOperationArgs.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  [Serializable]
  public class LinkCaseToDossierDTO : DossierMassOperationArgs
  {
    public LinkCaseToDossierDTO()
    {
    }

    public LinkCaseToDossierDTO(long nodeId, string dossierTitle, long documentNumber)
    {
      this.NodeId = nodeId;
      this.DossierTitle = dossierTitle;
      this.DocumentNumber = documentNumber;
    }
  }

}
