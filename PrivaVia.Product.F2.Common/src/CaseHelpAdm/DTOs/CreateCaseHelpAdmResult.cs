/*
 * Returns the id assigned to a newly created case-help entry.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs;

public class CreateCaseHelpAdmResult
{
  public long Id { get; set; }
}
