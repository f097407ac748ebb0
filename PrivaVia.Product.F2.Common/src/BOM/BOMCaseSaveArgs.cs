/*
 * Save arguments for case data: the abstract base holds optional status, phase, initiative,
 * deadline and case-worker contact fields, and each subclass adds the dossier or case node id it
 * targets.
 */
namespace PrivaVia.Product.F2.Common.BOM;

using System;

public abstract class BOMCaseSaveArgs
{
  public string? Status { get; set; }

  public string? Phase { get; set; }

  public string? Initiative { get; set; }

  public DateTime? Deadline { get; set; }
  
  public string? CaseWorkerName { get; set; }

  public string? CaseWorkerEMail { get; set; }

  public string? CaseWorkerPhoneNumber { get; set; }
}

public class BOMCaseSaveDossierArgs : BOMCaseSaveArgs
{
  public long DossierNodeId { get; set; }
}

public class BOMCaseSaveCaseArgs : BOMCaseSaveArgs
{
  public long CaseNodeId { get; set; }
}
