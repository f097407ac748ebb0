using System.Collections.Generic;

namespace PrivaVia.Configuration.Meta
{
  /// <summary>
  /// What a project's ProjectMeta.config says: the project, the configuration file generated for
  /// it and the settings and sections left out of that file.
  /// </summary>
  public class ProjectMetaConfiguration
  {
    public string ProjectName { get; set; }
    public string TargetConfigPath { get; set; }
    public ISet<string> IgnoredItems { get; set; }
  }
}
