using PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration.Handlers;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Handlers
{
  /// <summary>
  /// Interface for ConfigurationHandlerFactory
  /// </summary>
  public interface IConfigurationHandlerFactory
  {
    /// <summary>
    /// Returns IConfigurationUploadHandler which could be UploadDBHandler or UploadFileHandler
    /// </summary>
    IConfigurationUploadHandler GetUploadHandler();

    /// <summary>
    /// Returns admin IConfigurationHandler which could be AdminDBHandler or AdminFileHandler
    /// </summary>
    IConfigurationHandler GetAdminHandler();

    /// <summary>
    /// Returns IConfigurationHandler which could be  DBHandler or FileHandler
    /// </summary>
    IConfigurationHandler GetHandler();
  }
}
