/*
 * Bundles a caller's answers to user prompts: a skip flag, confirmation flags, and sub-arguments
 * for case help, parties without access and case templates.
 */
using PrivaVia.Product.F2.Common.CaseHelp;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.UserInteraction
{
  public class UserInteractionArgs : IUserConfirmationArgs
  {
    /// <summary>
    /// Builds a new instance on every read, so callers may change it freely. Only Skip is true; the
    /// other flags are false and the sub-arguments null.
    /// </summary>
    public static UserInteractionArgs SkipAll =>
      new UserInteractionArgs(){ Skip = true };

    public bool Skip { get; set; }
    public CaseHelpArgs CaseHelpArgs { get; set; }
    public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
    public TemplateInteractionArgs CaseTemplateArgs { get; set; }
    public bool Confirmed { get; set; }
    public bool StartWithInactiveApproversConfirmed { get; set; }
  }
}
