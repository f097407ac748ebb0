/*
 * Pairs an entry id with the settings that replace it.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.Args;

using DTOs;

public class UpdateCaseHelpAdmArgs
{
  public long Id { get; set; }
  public CaseHelpAdmDTO NewValue { get; set; }
}
