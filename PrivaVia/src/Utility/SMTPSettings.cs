using System.Collections.Generic;

namespace PrivaVia.Utility
{
  /// <summary>
  /// The SMTP server that alert mails are sent through, as ServerMeta.config names it. The same
  /// keys are the log4net properties that log4net.config's mail appender reads.
  /// </summary>
  public class SMTPSettings
  {
    public const string ServerKey = "SMTPServer";
    public const string PortKey = "SMTPPort";
    public const string UsernameKey = "SMTPUsername";
    public const string PasswordKey = "SMTPPassword";
    public const string EnableSslKey = "SMTPEnableSsl";

    public string Server { get; set; }
    public string Port { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string EnableSsl { get; set; }

    /// <summary>
    /// Why mail cannot be sent with these settings, or null when it can.
    /// </summary>
    public string Validate()
    {
      if (string.IsNullOrWhiteSpace(Server))
        return "No SMTP server was specified";
      if (!string.IsNullOrEmpty(Port) && !int.TryParse(Port, out _))
        return $"Invalid SMTP port specified: {Port}";
      if (!string.IsNullOrEmpty(EnableSsl) && !bool.TryParse(EnableSsl, out _))
        return $"Invalid SMTP SSL setting specified: {EnableSsl}";
      return null;
    }

    /// <summary>
    /// Adds the settings as log4net properties: port 25 and no SSL where nothing is given.
    /// </summary>
    public void WriteSettingsTo(IDictionary<string, object> properties)
    {
      properties[ServerKey] = Server;
      properties[PortKey] = string.IsNullOrEmpty(Port) ? "25" : Port;
      properties[UsernameKey] = Username;
      properties[PasswordKey] = Password;
      properties[EnableSslKey] = string.IsNullOrEmpty(EnableSsl) ? "false" : EnableSsl;
    }

    public override string ToString()
    {
      return $"{Server}:{(string.IsNullOrEmpty(Port) ? "25" : Port)}{(string.IsNullOrEmpty(Username) ? "" : " as " + Username)}";
    }
  }
}
