namespace PrivaVia.Configuration.Meta
{
  /// <summary>
  /// What ServerMeta.config in the F2 home directory says about this server.
  /// </summary>
  public class ServerMetaConfiguration
  {
    public string ServerName { get; set; }

    /// <summary>
    /// As stored in the file (encoded), the form the generated configuration files carry.
    /// </summary>
    public string ConnectionString { get; set; }
  }
}
