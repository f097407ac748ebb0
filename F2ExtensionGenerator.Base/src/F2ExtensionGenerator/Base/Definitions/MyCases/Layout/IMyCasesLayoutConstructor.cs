/*
 * Contract for layout definitions that emit C# constructor code at an indent.
 */
namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  public interface IMyCasesLayoutConstructor
  {
    string BuildLayoutConstructor(int indent, BuildLayoutArgs args);
  }
}
