namespace PrivaVia.Product.F2.Common.BOM;

using System;

/// <summary>
/// Sends the dossier NodeId to Byg og Miljø as the answer dated LetterDate, with the case values.
/// </summary>
public class SendArgs : BOMCaseSaveArgs
{
  public long NodeId { get; set; }

  public DateTime LetterDate { get; set; }
}
