using PrivaVia.Database.Generic;

namespace PrivaVia.Configuration.Domain
{
  /// <summary>
  /// An appSettings entry. OriginalValue is the value as first read from a configuration file, so
  /// a Value that differs from it was edited here (see ConfigurationImporter).
  /// </summary>
  [Relation("ConfigurationAppSetting", BaseTypeRelationColumn = "ConfigurationId")]
  public class ConfigurationAppSetting : ConfigurationBase
  {
    public ConfigurationAppSetting() { }

    /// <summary>
    /// The tables keep no version, so version is not stored.
    /// </summary>
    public ConfigurationAppSetting(string name, string value, string description = null, string version = null,
                                   string projectName = null, bool active = true)
    {
      Name = name;
      Value = value;
      OriginalValue = value;
      Description = description;
      ProjectName = projectName;
      Active = active;
    }

    public string Value { get; set; }
    public string OriginalValue { get; set; }

    protected override int CompareContent(ConfigurationBase other)
    {
      return string.CompareOrdinal(Value, ((ConfigurationAppSetting)other).Value);
    }
  }
}
