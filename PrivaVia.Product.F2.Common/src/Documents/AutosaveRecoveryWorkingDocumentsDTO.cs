/*
 * Wraps a list of autosave recovery working documents, which callers supply through the
 * constructor that takes the list.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Documents
{
  public class AutosaveRecoveryWorkingDocumentsDTO
  {
    /// <summary>
    /// Marked obsolete so that direct calls draw a compiler warning, but serializers still need a
    /// parameterless constructor.
    /// </summary>
    [Obsolete("For serialization only")]
    public AutosaveRecoveryWorkingDocumentsDTO() { }

    public AutosaveRecoveryWorkingDocumentsDTO(List<AutosaveRecoveryWorkingDocument> workingDocuments)
    {
      this.WorkingDocuments = workingDocuments;
    }
    public List<AutosaveRecoveryWorkingDocument> WorkingDocuments { get; set; }


  }
}
