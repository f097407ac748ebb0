/*
 * Compares the app settings found in each project's target config file with the existing merged
 * settings of the same name and project, and writes the accepted values into the in-memory
 * collection given to the constructor. ReadItemsFromConfigurationFiles wraps each file value in an
 * AppSettingImportItem with a default choice, keeps one item per name and project, and lists
 * conflicts first. SaveChosenValues then takes those items, whose UseImportedValue the caller may
 * have changed. It edits the existing settings or adds new ones to that collection and writes
 * nothing to storage.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using PrivaVia.Configuration.Domain;
using PrivaVia.Configuration.Meta;
using PrivaVia.Configuration.Repository;

namespace PrivaVia.Configuration.Tools
{
  public class ConfigurationImporter
  {
    private string _f2HomePath;
    private MetaConfigurationHandler _metaConfigHandler;
    private System.Collections.ObjectModel.Collection<ConfigurationAppSetting> _allAppSettings;

    public ConfigurationImporter(string f2HomePath, System.Collections.ObjectModel.Collection<ConfigurationAppSetting> allAppSettings)
    {
      _f2HomePath = f2HomePath;
      _metaConfigHandler = new MetaConfigurationHandler(_f2HomePath);
      _allAppSettings = allAppSettings;
    }

    public List<AppSettingImportItem> ReadItemsFromConfigurationFiles()
    {
      var importedSettings = ReadAppSettingsFromFiles();
      var importItems = BuildImportItems(importedSettings);
      // Conflicts sort first, then UseImportedValue descending puts true before false before null,
      // because null compares lowest.
      return GetMostReliableImportItemPerNameAndProject(importItems).OrderByDescending(item => item.Conflict).ThenByDescending(item => item.UseImportedValue).ToList();
    }

    /// <summary>
    /// Describes a unique setting
    /// </summary>
    public class NameAndProject
    {
      public NameAndProject(AppSettingImportItem item)
      {
        Name = item.Name;
        ProjectName = item.ProjectName;
      }

      public string Name { get; private set; }
      public string ProjectName { get; private set; }

      /// <summary>
      /// Equality and the hash use only Name and ProjectName, so Distinct and Matches treat items
      /// from different source projects as one setting when these agree.
      /// </summary>
      public override bool Equals(object obj)
      {
        var other = obj as NameAndProject;
        return other == null ? false : other.Name == Name && other.ProjectName == ProjectName;
      }

      public override int GetHashCode()
      {
        return new { Name, ProjectName }.GetHashCode();
      }

      public bool Matches(AppSettingImportItem item)
      {
        return new NameAndProject(item).Equals(this);
      }

      public override string ToString()
      {
        return string.Format("Name '{0}', Project '{1}'", Name, ProjectName);
      }
    }

    /// <summary>
    /// For each name and project, the item from the most reliable source project is kept; for
    /// example an f2service item (10) beats a mailimport item (9). OrderByDescending is stable, so
    /// on a tie the item read first wins.
    /// </summary>
    private IEnumerable<AppSettingImportItem> GetMostReliableImportItemPerNameAndProject(List<AppSettingImportItem> importItems)
    {
      var namesAndProjects = importItems.Select(item => new NameAndProject(item)).Distinct();

      foreach (var nameAndProject in namesAndProjects)
      {
        yield return importItems
          .Where(item => nameAndProject.Matches(item))
          .OrderByDescending(item => GetSharedSettingReliability(item.SourceProjectName))
          .First();
      }
    }

    /// <summary>
    /// Matching ignores case, and a project not listed scores 1.
    /// </summary>
    private int GetSharedSettingReliability(string projectName)
    {
      switch (projectName.ToLower())
      {
        case "f2service": return 10;
        case "cabinetservice": return 10;
        case "mailimport": return 9;
        case "pdfgenerator": return 8;
        default: return 1;
      }
    }

    public void SaveChosenValues(List<AppSettingImportItem> importItems)
    {
      // One timestamp is taken, so every setting touched in this call gets the same Checked value.
      var now = DateTime.Now;

      foreach (var item in importItems)
      {
        // A null choice counts as yes. Null is the default only for unchanged items, so their
        // value is rewritten as it was and only Checked is refreshed.
        if (item.UseImportedValue ?? true)
        {
          if (item.Exists)
          {
            item.OriginalSetting.Value = item.ImportedValue;
            item.OriginalSetting.Checked = now;
          }
          else
          {
            // With no existing setting, the item's ProjectName is its source project, so the new
            // setting belongs to the project whose file supplied it.
            var appSetting =
              new ConfigurationAppSetting(item.Name, item.ImportedValue, projectName: item.ProjectName, active: true)
              {
                Checked = now
              };
            _allAppSettings.Add(appSetting);
          }
        }
      }
    }

    private List<AppSettingImportItem> BuildImportItems(List<ConfigurationAppSetting> allImportedAppSettings)
    {
      var result = new List<AppSettingImportItem>();

      foreach (var importedAppSetting in allImportedAppSettings)
      {
        var appSetting = GetAppSettingForOverride(importedAppSetting);
        result.Add(new AppSettingImportItem(appSetting, importedAppSetting));
      }

      return result;
    }

    private ConfigurationAppSetting GetAppSettingForOverride(ConfigurationAppSetting importedAppSetting)
    {
      var filter = new ConfigurationFilter
      {
        Name = importedAppSetting.Name,
        ProjectName = importedAppSetting.ProjectName,
        MergeType = ConfigurationFilter.MergeTypes.Merged,
        ConfigurationType = ConfigurationFilter.ConfigurationTypes.AppSettings
      };
      // The first matching merged app setting is the one the import would override; null when none
      // matches, which marks the item as new.
      return ConfigurationRepository.ApplyFilter(_allAppSettings, filter).FirstOrDefault();
    }

    private List<ConfigurationAppSetting> ReadAppSettingsFromFiles()
    {
      var result = new List<ConfigurationAppSetting>();

      // Settings are gathered in the order the handler lists projects, and this order decides ties
      // in reliability later.
      foreach (var projectName in _metaConfigHandler.FindProjectMetaConfigs())
        result.AddRange(ReadAppSettingsFromFile(_metaConfigHandler.GetProjectMetaConfig(projectName)));

      return result;
    }

    private List<ConfigurationAppSetting> ReadAppSettingsFromFile(ProjectMetaConfiguration projectMetaConfiguration)
    {
      var reader = new AppSettingReader(projectMetaConfiguration.TargetConfigPath);
      var settingsList = new List<ConfigurationAppSetting>();

      foreach (var setting in reader.GetAllSettings())
      {
        // Only the exact, case-sensitive key connectionString is left out.
        if (setting.Key == "connectionString")
        {
          // Skip this setting!
        }
        else
        {
          // Do not save this anywhere! Only add the setting in-memory:
          settingsList.Add(
              new ConfigurationAppSetting(
                setting.Key, setting.Value, projectName: projectMetaConfiguration.ProjectName, active: true));
        }
      }

      return settingsList;
    }

    public class AppSettingImportItem
    {
      /// <summary>
      /// Defaults: an unchanged existing setting gets null, a setting not yet stored gets false,
      /// and a changed existing one gets true unless it conflicts. Example: stored Value "a" with
      /// OriginalValue "a" and imported "b" gives true; stored "c" with OriginalValue "a" is a
      /// conflict and gives false.
      /// </summary>
      public AppSettingImportItem(
        ConfigurationAppSetting originalSetting,
        ConfigurationAppSetting importedSetting)
      {
        ImportedValue = importedSetting.Value;
        SourceProjectName = importedSetting.ProjectName;

        OriginalSetting = originalSetting;

        _importedName = importedSetting.Name;

        // Provide a default value for the "UseImportedValue" property:
        if (!Changed)
          UseImportedValue = null;
        else if (!Exists)
          UseImportedValue = false;
        else
          UseImportedValue = !Conflict;
      }

      public ConfigurationAppSetting OriginalSetting { get; private set; }
      public string ImportedValue { get; private set; }
      public string SourceProjectName { get; private set; }

      private string _importedName;

      /// <summary>
      /// Name and ProjectName come from the existing setting when there is one, otherwise from the
      /// imported one.
      /// </summary>
      public string Name
      {
        get { return OriginalSetting == null ? _importedName : OriginalSetting.Name; }
      }

      public string ProjectName
      {
        get { return OriginalSetting == null ? SourceProjectName : OriginalSetting.ProjectName; }
      }

      /// <summary>
      /// The last test also requires the stored Value to already differ from its recorded
      /// OriginalValue.
      /// </summary>
      public bool Conflict
      {
        get
        {
          // Only mark this setting as conflict if the setting already exists and is changed:
          return Exists && Changed && OriginalSetting.Value != OriginalSetting.OriginalValue;
        }
      }

      public bool Changed
      {
        // A setting that does not exist yet always counts as changed.
        get { return !Exists || ImportedValue != OriginalSetting.Value; }
      }

      public bool Exists
      {
        get { return OriginalSetting != null; }
      }

      public bool? UseImportedValue { get; set; }
    }
  }
}
