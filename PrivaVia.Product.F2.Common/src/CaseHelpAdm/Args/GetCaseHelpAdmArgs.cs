/*
 * Names, by id, the case-help entry to fetch.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.Args;

public class GetCaseHelpAdmArgs
{
  public long Id { get; set; }
}
