namespace PrivaVia.Product.F2.Common
{
  using System.Collections.Generic;

  public class DeleteDossiersArgument
  {
    /// <summary>
    /// If false - the dossier or dossiers goes to the recycle bin as a normal delete.
    /// If true, some checks takes place before the permanently delete;
    ///  - The dossier must be in the recycle bin before permanently delete.
    ///  - The dossier has to be deleted by a superuser
    /// </summary>
    public bool PemanentlyDelete { get; set; }

    /// <summary>
    /// One entry for each dossier to delete.
    /// </summary>
    public List<DossierMassOperationArgs> DossierMassOperationArgs { get; set; }
  }
}
