using PrivaVia.Configuration;

namespace PrivaVia.Utility
{
  /// <summary>
  /// Reads ServerMeta.config, the file in the F2 home directory (found by walking up from the
  /// executable's directory) that names the customer, the environment, the log directory and the
  /// SMTP server of this installation.
  /// </summary>
  public static class ServerMetaUtils
  {
    /// <summary>
    /// A reader of ServerMeta.config, or null when no such file is found.
    /// </summary>
    public static AppSettingReader GetServerMetaConfigReader()
    {
      var path = FileUtils.GuessHomeDirectory();
      return path == null ? null : new AppSettingReader(path);
    }

    public static string CustomerName => GetServerMetaConfigReader()?.GetOptionalSetting("Customer");

    public static string EnvironmentName => GetServerMetaConfigReader()?.GetOptionalSetting("Environment");

    public static string DevelBranchName => GetServerMetaConfigReader()?.GetOptionalSetting("DevelBranchName");

    /// <summary>
    /// The SMTP settings of ServerMeta.config; all empty when there is no such file.
    /// </summary>
    public static SMTPSettings GetSMTPSettings()
    {
      var reader = GetServerMetaConfigReader();
      return new SMTPSettings
      {
        Server = reader?.GetOptionalSetting(SMTPSettings.ServerKey),
        Port = reader?.GetOptionalSetting(SMTPSettings.PortKey),
        Username = reader?.GetOptionalSetting(SMTPSettings.UsernameKey),
        Password = reader?.GetOptionalSetting(SMTPSettings.PasswordKey),
        EnableSsl = reader?.GetOptionalSetting(SMTPSettings.EnableSslKey),
      };
    }
  }
}
