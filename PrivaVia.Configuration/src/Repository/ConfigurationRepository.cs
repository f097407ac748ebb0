using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Configuration.Domain;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Configuration.Repository
{
  /// <summary>
  /// The configuration tables (ConfigurationBase, with ConfigurationAppSetting and
  /// ConfigurationSection keyed on ConfigurationId, and ConfigurationProjectInfo), reached through
  /// DBHandler and the connection string in the settings; and configuration files exported from
  /// them.
  /// </summary>
  public class ConfigurationRepository
  {
    private static readonly XmlSerializer _fileSerializer = new XmlSerializer(typeof(List<ConfigurationBase>));

    /// <summary>
    /// The active items in force for the server and project (see ConfigurationFilter.MergeTypes.Merged).
    /// </summary>
    public IEnumerable<T> GetActiveConfigurationItems<T>(string serverName, string projectName) where T : ConfigurationBase, new()
    {
      var relation = (RelationAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(RelationAttribute));
      var sql = string.Format(@"
select b.*, s.*
from ConfigurationBase b join {0} s on s.ConfigurationId = b.Id
where b.Active = 1 and (b.ServerName = @param1 or b.ServerName is null) and (b.ProjectName = @param2 or b.ProjectName is null)
order by b.Name", relation.RelationName);

      var rows = new DBHandler().SqlQuery(sql, serverName, projectName).Tables[0].Rows.Cast<DataRow>();
      var filter = new ConfigurationFilter { ServerName = serverName, ProjectName = projectName, MergeType = ConfigurationFilter.MergeTypes.Merged };
      return ApplyFilter(rows.Select(ReadItem<T>).ToList(), filter);
    }

    private static T ReadItem<T>(DataRow row) where T : ConfigurationBase, new()
    {
      var item = new T();
      foreach (DataColumn column in row.Table.Columns)
      {
        var property = typeof(T).GetProperty(column.ColumnName);
        if (property != null && property.CanWrite)
          property.SetValue(item, row.IsNull(column) ? null : row[column], null);
      }
      return item;
    }

    /// <summary>
    /// Records that the configuration file of a project on a server was written now.
    /// </summary>
    public void TouchConfigurationProjectInfo(string serverName, string targetConfigPath, string projectName)
    {
      new DBHandler().ExecuteNonQuery(@"
update ConfigurationProjectInfo set Updated = getdate() where ServerName = @param1 and ConfigPath = @param2 and ProjectName = @param3;
if @@ROWCOUNT = 0
  insert into ConfigurationProjectInfo (ServerName, ConfigPath, ProjectName, Updated) values (@param1, @param2, @param3, getdate());",
        serverName, targetConfigPath, projectName);
    }

    /// <summary>
    /// Updates the stored item of the same name, project and server, or inserts it.
    /// </summary>
    public void Save<T>(T setting) where T : ConfigurationBase, new()
    {
      var helper = new ConfigurationDatabaseHelper<T>();
      var dbHandler = new DBHandler();
      var cmd = dbHandler.NewCommand();
      if (helper.SettingExists(setting))
        helper.PopulateUpdateCommand(cmd, setting);
      else
        helper.PopulateInsertCommand(cmd, setting);
      dbHandler.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Merged keeps, per type and name, the most specific item: a project's own before a server's,
    /// before one common to all.
    /// </summary>
    public static IEnumerable<T> ApplyFilter<T>(IEnumerable<T> items, ConfigurationFilter filter) where T : ConfigurationBase
    {
      var matches = items.Where(item => filter.Name == null || item.Name == filter.Name);

      if (filter.ConfigurationType == ConfigurationFilter.ConfigurationTypes.AppSettings)
        matches = matches.Where(item => item is ConfigurationAppSetting);
      else if (filter.ConfigurationType == ConfigurationFilter.ConfigurationTypes.Sections)
        matches = matches.Where(item => item is ConfigurationSection);

      if (filter.MergeType == ConfigurationFilter.MergeTypes.Exact)
        return matches.Where(item => item.ProjectName == filter.ProjectName && item.ServerName == filter.ServerName);

      return matches
        .Where(item => (item.ProjectName == null || item.ProjectName == filter.ProjectName) &&
                       (item.ServerName == null || item.ServerName == filter.ServerName))
        .GroupBy(item => new { Type = item.GetType(), item.Name })
        .Select(group => group.OrderByDescending(item => (item.ProjectName != null ? 2 : 0) + (item.ServerName != null ? 1 : 0)).First());
    }

    /// <summary>
    /// Exports a configuration to a file, for LoadFromFile and ConfigurationDiff.
    /// </summary>
    public static void SaveToFile(ConfigurationCollection configuration, string path)
    {
      using (var stream = File.Create(path))
        _fileSerializer.Serialize(stream, configuration.All);
    }

    public static ConfigurationLoadResult LoadFromFile(string path)
    {
      try
      {
        using (var stream = File.OpenRead(path))
          return new ConfigurationLoadResult(new ConfigurationCollection((List<ConfigurationBase>)_fileSerializer.Deserialize(stream)));
      }
      catch (Exception ex)
      {
        return new ConfigurationLoadResult(ex, path);
      }
    }
  }
}
