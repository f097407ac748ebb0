/*
 * Carries a batch of template node ids to delete, and the outcome: the ids deleted plus any error
 * messages.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
  public class DeleteDocumentTemplatesArgs
  {
    public List<long> TemplateNodeIds { get; set; }

    private DeleteDocumentTemplatesArgs() { }

    /// <summary>
    /// Stores the caller's list reference itself, so later changes to that list show up here.
    /// </summary>
    public DeleteDocumentTemplatesArgs(List<long> templateNodeIds)
    {
      TemplateNodeIds = templateNodeIds;
    }

    /// <summary>
    /// Copies the arguments into a new list; calling with no arguments gives an empty list.
    /// </summary>
    public DeleteDocumentTemplatesArgs(params long[] args)
    {
      TemplateNodeIds = new List<long>(args);
    }
  }

  public class DeleteDocumentTemplatesResult
  {
    public List<long> Deleted { get; set; }

    public List<string> ErrorMessages { get; set; }

    private DeleteDocumentTemplatesResult() { }

    /// <summary>
    /// Null arguments become empty lists; the private constructor leaves both lists null.
    /// </summary>
    public DeleteDocumentTemplatesResult(List<long> deleted, List<string> errorMessages)
    {
      Deleted = deleted ?? new List<long>();
      ErrorMessages = errorMessages ?? new List<string>();
    }
  }
}
