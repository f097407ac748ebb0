/*
 * Names, by id, the case-help entry to delete.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.Args;

public class DeleteCaseHelpAdmArgs
{
  public long Id { get; set; }
}
