/*
 * Collects the outcome of closing related dossiers: error messages, the ids of dossiers whose user
 * location changed, and the dossiers that were updated.
 */
namespace PrivaVia.Product.F2.Common
{
  using System.Collections.Generic;

  public class CloseRelatedDossiersResult
  {
    /// <summary>
    /// Every list starts empty, so callers can add to them without checking for null.
    /// </summary>
    public CloseRelatedDossiersResult()
    {
      this.ErrorMessages = new List<string>();
      this.UserDossierLocationChangedDossiers = new List<long>();
      this.UpdatedDossiers = new List<F2Dossier>();
    }

    public List<string> ErrorMessages { get; set; }

    public List<long> UserDossierLocationChangedDossiers { get; set; }

    public List<F2Dossier> UpdatedDossiers { get; set; }
  }
}
