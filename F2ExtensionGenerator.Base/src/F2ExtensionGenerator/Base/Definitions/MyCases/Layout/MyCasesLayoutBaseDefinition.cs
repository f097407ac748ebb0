using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  /// <summary>
  /// Common base of the MyCases layout elements read from a .mycases.config file.
  /// </summary>
  public abstract class MyCasesLayoutBaseDefinition : IMyCasesLayoutConstructor, IMyCasesRequiresCheck, IMyCasesRequiresSetup
  {
    [XmlAttribute("CssClass")]
    public string CssClass { get; set; }

    public abstract string BuildLayoutConstructor(int indent, BuildLayoutArgs args);
    public abstract void Check(LayoutCheckArgs args);
    public abstract void Setup(LayoutSetupArgs args);
  }
}
