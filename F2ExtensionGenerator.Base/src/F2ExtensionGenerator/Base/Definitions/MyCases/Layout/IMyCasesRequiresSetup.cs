/*
 * Contract for definitions that fill in defaults or resolve references during setup.
 */
namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public interface IMyCasesRequiresSetup
  {
    void Setup(LayoutSetupArgs args);
  }
}
