using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrivaVia.Configuration.Meta
{
  /// <summary>
  /// Reads the meta configuration under an F2 home directory: ServerMeta.config at its top and a
  /// ProjectMeta.config in each project's folder, both plain appSettings files.
  /// </summary>
  public class MetaConfigurationHandler
  {
    private const string ServerMetaFileName = "ServerMeta.config";
    private const string ProjectMetaFileName = "ProjectMeta.config";

    private string _f2HomePath;

    public MetaConfigurationHandler(string f2HomePath)
    {
      _f2HomePath = f2HomePath;
      var reader = new AppSettingReader(Path.Combine(f2HomePath, ServerMetaFileName));
      ServerMetaConfig = new ServerMetaConfiguration
                           {
                             // Settings are kept per server name; the machine name stands in when none is set.
                             ServerName = reader.GetOptionalSetting("ServerName") ?? Environment.MachineName,
                             ConnectionString = reader.GetRequiredSetting("connectionString")
                           };
    }

    public ServerMetaConfiguration ServerMetaConfig { get; private set; }

    public IEnumerable<string> FindProjectMetaConfigs()
    {
      return Directory.GetFiles(_f2HomePath, ProjectMetaFileName, SearchOption.AllDirectories).OrderBy(path => path);
    }

    /// <summary>
    /// TargetConfig is taken relative to the folder of the ProjectMeta.config; IgnoredItems is a
    /// list of names separated by commas or semicolons.
    /// </summary>
    public ProjectMetaConfiguration GetProjectMetaConfig(string projectMetaConfigPath)
    {
      var reader = new AppSettingReader(projectMetaConfigPath);
      var ignoredItems = reader.GetOptionalSetting("IgnoredItems") ?? string.Empty;
      return new ProjectMetaConfiguration
               {
                 ProjectName = reader.GetRequiredSetting("ProjectName"),
                 TargetConfigPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectMetaConfigPath)),
                                                 reader.GetRequiredSetting("TargetConfig")),
                 IgnoredItems = new HashSet<string>(ignoredItems.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                                                      .Select(name => name.Trim()))
               };
    }
  }
}
