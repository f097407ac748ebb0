/*
 * Regenerates the configuration files of projects on one server. The constructor reads the server
 * meta configuration from the home path, keeps its server name and connection string, and makes
 * that connection string the database layer's setting. UpdateConfigurationFiles then handles one
 * project or all of them. For each project it writes a fresh file through ConfigurationWriter,
 * then records the project in the repository, with log lines around each entry.
 */
using System;
using System.IO;
using System.Configuration;
using PrivaVia.Configuration.Meta;
using PrivaVia.Configuration.Repository;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Configuration
{
  public class ConfigurationUpdater
  {
    private static ILog _logger = LogManager.GetLogger(typeof (ConfigurationUpdater));
    
    private string _f2HomePath;
    private string _serverName;
    private string _connectionString;
    private string _projectPath;

    private ConfigurationRepository _configurationRepository;
    private MetaConfigurationHandler _metaConfigurationHandler;

    public ConfigurationUpdater(string f2HomePath, string projectPath)
    {
      _configurationRepository = new ConfigurationRepository();

      _f2HomePath = f2HomePath;
      _projectPath = projectPath;

      _metaConfigurationHandler = new MetaConfigurationHandler(_f2HomePath);
      _serverName = _metaConfigurationHandler.ServerMetaConfig.ServerName;
      // The same connection string is handed to every ConfigurationWriter, which writes it as the
      // standard setting at the top of each generated file.
      _connectionString = _metaConfigurationHandler.ServerMetaConfig.ConnectionString;

      // Sets the "connectionString" setting for the process so that the database code reading
      // it sees the server's connection string.
      DBHandler.ConnectionStringSetting.OverrideWithValue(_connectionString);
    }

    public void UpdateConfigurationFiles()
    {
      _logger.InfoFormat("Updating configuration files, F2 Home is '{0}'", _f2HomePath);

      // A non-null project path limits the run to the ProjectMeta.config in that directory. A null
      // path means every project meta config the handler finds.
      if (_projectPath != null)
      {
        UpdateProjectConfiguration(Path.Combine(_projectPath, "ProjectMeta.config"));
      }
      else
      {
        foreach (var projectMetaConfigPath in _metaConfigurationHandler.FindProjectMetaConfigs())
        {
          // Nothing here catches exceptions, so a failure on one project stops the loop, and the
          // projects after it are not updated.
          UpdateProjectConfiguration(projectMetaConfigPath);
        }
      }
    }

    private void LogEntryDelimiter()
    {
      _logger.InfoFormat("-----------------------------------------------------------------------------------");
    }

    private void LogEntryHeader()
    {
      _logger.InfoFormat("'{0}'\n\n", DateTime.Now);
    }

    private void LogEntryTrailer(string ProjectName)
    {
      _logger.InfoFormat("'{0}' Done", ProjectName);
    }

    private void UpdateProjectConfiguration(string projectMetaConfigPath)
    {
      LogEntryDelimiter();
      LogEntryHeader();

      var projectMetaConfig = _metaConfigurationHandler.GetProjectMetaConfig(projectMetaConfigPath);

      _logger.InfoFormat("  * Handling ProjectMeta.config at '{0}'", projectMetaConfigPath);
      _logger.InfoFormat("  * Writing new configuration file -- server '{0}', project '{1}'", _serverName, projectMetaConfig.ProjectName);

      // The file is written before the repository is touched, so if writing throws, the project is
      // not recorded as updated.
      WriteConfigurationFile(projectMetaConfig);

      _configurationRepository.TouchConfigurationProjectInfo(_serverName, projectMetaConfig.TargetConfigPath, projectMetaConfig.ProjectName);

      LogEntryTrailer(projectMetaConfig.ProjectName);
    }

    private void WriteConfigurationFile(ProjectMetaConfiguration projectInfo)
    {
      var writer = new ConfigurationWriter(projectInfo.TargetConfigPath, _connectionString, _serverName, projectInfo.ProjectName, projectInfo.IgnoredItems);
      writer.WriteConfigurationFile();
    }
  }
}
