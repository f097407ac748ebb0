/*
 * Carries the case-help settings to create as a new entry.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.Args;

using DTOs;

public class CreateCaseHelpAdmArgs
{
  public CaseHelpAdmDTO Value { get; set; }
}
