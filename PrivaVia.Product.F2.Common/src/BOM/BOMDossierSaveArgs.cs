/*
 * Carries a dossier node id, the DossierBOMStatus to store for it, and a log entry text as one
 * save request.
 */
namespace PrivaVia.Product.F2.Common.BOM;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public class BOMDossierSaveArgs
{
  public long DossierNodeId { get; set; }

  public DossierBOMStatus Status { get; set; }

  public string LogEntry { get; set; }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
