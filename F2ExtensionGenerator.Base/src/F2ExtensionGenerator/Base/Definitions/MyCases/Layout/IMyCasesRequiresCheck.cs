/*
 * Contract for definitions that validate themselves against the shared check args.
 */
namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public interface IMyCasesRequiresCheck
  {
    void Check(LayoutCheckArgs args);
  }
}
