using CPort.Domain.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration
{
  /// <summary>
  /// Interface for Report Configuration lifetime
  /// </summary>
  public interface IReportConfigurationService
  {
    /// <summary>
    /// Checks if current user has access to any reportconfigurations
    /// </summary>
    /// <returns>true if access to at least one report configuration</returns>
    bool HasAccessToAnyReportConfigurations();

    /// <summary>
    ///  Returns a collection of configurationMetaData-DTO's for all saved configurations
    /// </summary>
    /// <returns>List of accessible ConfigurationMetaData</returns>
    List<ConfigurationMetaDataDTO> GetReportsMetaDataAsAdmin();

    /// <summary>
    ///  Returns the configuration with the given node id
    /// </summary>
    /// <returns>The configuration</returns>
    ConfigurationDTO GetConfiguration(long nodeId);

    /// <summary>
    ///   Returns a collection of configurationMetaData-DTO's for saved configurations that the current user has access to
    /// </summary>
    /// <returns>List of accessible ConfigurationMetaData</returns>
    List<ConfigurationMetaDataDTO> GetReportsMetaData();

    /// <summary>
    ///  Saves a configuration to the database. 
    /// </summary>
    /// <param name="configuration">the configuration to save</param>
    /// <returns>The saved configuration</returns>
    ConfigurationDTO SaveConfiguration(ConfigurationDTO configuration);

    /// <summary>
    /// Deletes a configuration from the database
    /// </summary>
    /// <param name="nodeId">the id of the configuration to delete</param>
    void DeleteConfiguration(long nodeId);
  }
}
