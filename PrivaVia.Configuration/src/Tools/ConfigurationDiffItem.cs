using PrivaVia.Configuration.Domain;

namespace PrivaVia.Configuration.Tools
{
  /// <summary>
  /// One difference: A or B is null when the item is in only one collection.
  /// </summary>
  public class ConfigurationDiffItem
  {
    public ConfigurationDiffItem(ConfigurationBase a, ConfigurationBase b)
    {
      A = a;
      B = b;
    }

    public ConfigurationBase A { get; private set; }
    public ConfigurationBase B { get; private set; }
  }
}
