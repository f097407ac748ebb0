using CPort.Domain.Configuration;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.DBEntities;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration.Handlers
{
  /// <summary>
  /// Interface for IConfigurationHandler
  /// </summary>
  public interface IConfigurationHandler
  {
    /// <summary>
    /// Create a report configuration
    /// </summary>
    long Create(ConfigurationDTO configuration);

    /// <summary>
    /// delete a report configuration
    /// </summary>
    void Delete(ConfigurationDTO configurationDTO);

    /// <summary>
    /// get a configuration
    /// </summary>
    ConfigurationEntry Get(long nodeId);

    /// <summary>
    /// reads all report configurations
    /// </summary>
    List<ConfigurationEntry> Read();

    /// <summary>
    /// update a report configuration
    /// </summary>
    ConfigurationDTO Update(ConfigurationDTO configuration);
  }
}
