using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.DBEntities;
using CPort.Domain.Configuration;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration.Handlers
{
  /// <summary>
  /// Interface for IConfigurationUploadHandler
  /// </summary>
  public interface IConfigurationUploadHandler
  {
    /// <summary>
    /// Reads all configurations
    /// </summary>
    List<ConfigurationEntry> Read();

    /// <summary>
    /// Uploads a configuration
    /// </summary>
    long Upload(ConfigurationDTO configuration, string ReferenceId);
  }
}
