using System;
using System.Xml.Serialization;
using PrivaVia.Database.Generic;

namespace PrivaVia.Configuration.Domain
{
  /// <summary>
  /// A row of the ConfigurationBase table: a named item, common to all projects and servers when
  /// ProjectName and ServerName are null. Items sort by key (type, name, project, server) and then
  /// by content, so two sorted collections can be walked side by side (see ConfigurationDiff).
  /// </summary>
  [Relation("ConfigurationBase")]
  [XmlInclude(typeof(ConfigurationAppSetting)), XmlInclude(typeof(ConfigurationSection))]
  public abstract class ConfigurationBase : IComparable<ConfigurationBase>
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string ServerName { get; set; }
    public string ProjectName { get; set; }
    public bool Active { get; set; }
    public DateTime? Checked { get; set; }

    /// <summary>
    /// Id and Checked belong to one database and are not compared.
    /// </summary>
    public int CompareTo(ConfigurationBase other)
    {
      var order = CompareKeys(other);
      if (order == 0) order = string.CompareOrdinal(Description, other.Description);
      if (order == 0) order = Active.CompareTo(other.Active);
      return order == 0 ? CompareContent(other) : order;
    }

    public bool KeysEqual(ConfigurationBase other)
    {
      return CompareKeys(other) == 0;
    }

    private int CompareKeys(ConfigurationBase other)
    {
      var order = string.CompareOrdinal(GetType().Name, other.GetType().Name);
      if (order == 0) order = string.CompareOrdinal(Name, other.Name);
      if (order == 0) order = string.CompareOrdinal(ProjectName, other.ProjectName);
      return order == 0 ? string.CompareOrdinal(ServerName, other.ServerName) : order;
    }

    /// <summary>
    /// Compares the subtype's own values; called only for items of the same type and key.
    /// </summary>
    protected abstract int CompareContent(ConfigurationBase other);
  }
}
