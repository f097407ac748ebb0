using PrivaVia.Database.Generic;

namespace PrivaVia.Configuration.Domain
{
  /// <summary>
  /// A whole configuration section, stored as its XML; Name is the section's element name.
  /// </summary>
  [Relation("ConfigurationSection", BaseTypeRelationColumn = "ConfigurationId")]
  public class ConfigurationSection : ConfigurationBase
  {
    public string DeclarationTypeName { get; set; }
    public string Xml { get; set; }
    public string OriginalXml { get; set; }

    /// <summary>
    /// Sections with a handler type get a declaration under configSections; built-in sections
    /// (system.web, ...) have none.
    /// </summary>
    public bool IncludeDeclaration
    {
      get { return !string.IsNullOrEmpty(DeclarationTypeName); }
    }

    protected override int CompareContent(ConfigurationBase other)
    {
      var section = (ConfigurationSection)other;
      var order = string.CompareOrdinal(DeclarationTypeName, section.DeclarationTypeName);
      return order == 0 ? string.CompareOrdinal(Xml, section.Xml) : order;
    }
  }
}
