/*
 * Builds the SQL and parameters that insert, update and delete a setting stored as one
 * ConfigurationBase row plus one row in the table of the concrete type T, linked by
 * ConfigurationId. Column lists come from fixed name arrays chosen by type. AddParameters fills
 * @Id and one @-parameter per column by reading the same-named property of the setting. The
 * Populate methods only set text and parameters on the caller's command, while SettingExists runs
 * its own query through DBHandler.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using PrivaVia.Configuration.Domain;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Configuration.Repository
{
  public class ConfigurationDatabaseHelper<T> where T : ConfigurationBase, new()
  {
    public void PopulateUpdateCommand(SqlCommand cmd, T setting)
    {
      // The first statement updates the base columns keyed by Id and the second updates T's own
      // columns keyed by ConfigurationId, so both read the same @Id.
      cmd.CommandText = BuildUpdateSql<ConfigurationBase>() + BuildUpdateSql<T>();
      AddParameters(cmd, setting);
    }

    public bool SettingExists(T setting)
    {
      var dbHandler = new DBHandler();
      // A null name must be matched with IS NULL because '= NULL' never matches in SQL; the
      // numbered placeholder is then simply unused.
      var projectNameFilter = (setting.ProjectName != null) ? "ProjectName = @param2" : "ProjectName IS NULL";
      var serverNameFilter = (setting.ServerName != null) ? "ServerName = @param3" : "ServerName IS NULL";
      var sql =
        "SELECT CAST(CASE WHEN EXISTS(SELECT 1 FROM ConfigurationBase WHERE Name = @param1 AND " + projectNameFilter + " AND " + serverNameFilter + ") THEN 1 ELSE 0 END AS BIT)";
      // The array always has three entries in placeholder order, with DBNull for null names, and
      // the CAST to BIT makes the scalar come back as a bool.
      return (bool)dbHandler.ExecuteScalar(sql, new object[]{setting.Name, (object)setting.ProjectName ?? DBNull.Value, (object)setting.ServerName ?? DBNull.Value});
    }

    public void PopulateInsertCommand(SqlCommand cmd, T setting)
    {
      cmd.CommandText = BuildInsertSql();
      AddParameters(cmd, setting);
    }

    public void PopulateDeleteCommand(SqlCommand cmd, T setting)
    {
      var template = @"
delete from {0} where ConfigurationId = @Id;
delete from ConfigurationBase where Id = @Id;
";
      // The child row, whose ConfigurationId holds the base row's Id, is removed before the base
      // row itself.
      cmd.CommandText = string.Format(template, GetTableName<T>());
      AddParameters(cmd, setting);
    }

    private string BuildInsertSql()
    {
      // The second insert takes ConfigurationId from SCOPE_IDENTITY(), the identity just made by
      // the first insert in the same batch, so both statements must stay in this order and in one
      // command.
      string
        template =
          @"
insert into ConfigurationBase
  ({0})
values
  ({1});

insert into {2}
  (ConfigurationId, {3})
values
  (SCOPE_IDENTITY(), {4});
";

      var baseColumnsStr = GetColumnNames<ConfigurationBase>();
      var baseColumnsCommaSeparated = string.Join(", ", baseColumnsStr);
      var baseColumnsWithAT = string.Join(", ", baseColumnsStr.Select(name => "@" + name));

      var appSettingColumnsStr = GetColumnNames<T>();
      var appSettingColumnsCommaSeparated = string.Join(", ", appSettingColumnsStr);
      var appSettingColumnsWithAT = string.Join(", ", appSettingColumnsStr.Select(name => "@" + name));

      return string.Format(template, baseColumnsCommaSeparated, baseColumnsWithAT,
                            GetTableName<T>(), appSettingColumnsCommaSeparated, appSettingColumnsWithAT);
    }

    private string BuildUpdateSql<U>() where U : ConfigurationBase
    {
    	var template =
@"
update {0} set
{1}
where {2} = @Id;
";
      var tableName = GetTableName<U>();
    	var columnList = BuildUpdateColumnList<U>();
    	var primaryKeyName = GetPrimaryKeyName<U>();

    	return string.Format(template, tableName, columnList, primaryKeyName);
    }

    private string GetTableName<U>()
    {
      return GenericHandler<object>.GetRelationName(typeof(U));
    }

    private string GetPrimaryKeyName<U>()
    {
      return typeof(U) == typeof(ConfigurationBase) ? "Id" : "ConfigurationId";
    }

  	private string BuildUpdateColumnList<U>() where U : ConfigurationBase
  	{
  	  var columnNames = GetColumnNames<U>();
  	  var list = new List<string>(columnNames.Length);
  	  foreach (var columnName in columnNames)
  	    list.Add(string.Format("  [{0}] = @{0}", columnName));
  	  // For ConfigurationAppSetting this yields "  [Value] = @Value" and "  [OriginalValue] =
  	  // @OriginalValue" joined by a comma and newline.
  	  return string.Join("," + Environment.NewLine, list);
  	}

    private string[] _baseColumns = new string[]
    { "Name", "Description", "ServerName", "ProjectName", "Active", "Checked" };

    private string[] _appSettingColumns = new string[]
    { "Value", "OriginalValue" };

    private string[] _sectionColumns = new string[]
    { "DeclarationTypeName", "Xml", "OriginalXml" };

    /// <summary>
    /// With no flags, ConfigurationBase gets the six base columns and ConfigurationAppSetting or
    /// ConfigurationSection get only their own columns. includeBaseColumns also adds the base
    /// columns for a derived type, and setting both flags throws.
    /// </summary>
    private string[] GetColumnNames<U>(bool includePrimaryKey = false, bool includeBaseColumns = false) where U : ConfigurationBase
    {
      if (includePrimaryKey && includeBaseColumns)
        throw new ArgumentException();

      var names = new List<string>();

      if (includePrimaryKey)
        names.Add(GetPrimaryKeyName<U>());

      if (includeBaseColumns || typeof(U) == typeof(ConfigurationBase))
        names.AddRange(_baseColumns);

      if (typeof(U) == typeof(ConfigurationAppSetting))
        names.AddRange(_appSettingColumns);
      else if (typeof(U) == typeof(ConfigurationSection))
        names.AddRange(_sectionColumns);

      return names.ToArray();
    }

    private void AddParameters(SqlCommand cmd, T setting)
    {
      // For ConfigurationAppSetting this gives six base names plus Value and OriginalValue, which
      // with Id covers every placeholder in the insert, update and delete texts.
      var propertyNames = GetColumnNames<T>(includeBaseColumns: true);
      var parameters = new Dictionary<string, object>();

      parameters["Id"] = setting.Id;

      foreach (var name in propertyNames)
        parameters[name] = GetPropertyValue(setting, name);

      GenericHandler<T>.AddParamsToCommand(cmd, parameters);
    }

    private object GetPropertyValue(T setting, string column)
    {
      // Each column name must match a public property of T; otherwise GetProperty returns null and
      // the next line throws.
      var propertyInfo = typeof(T).GetProperty(column);
      return propertyInfo.GetValue(setting, null);
    }
  }
}
