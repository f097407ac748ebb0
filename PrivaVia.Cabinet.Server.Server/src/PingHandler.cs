/*
 * Answers client pings with server settings and a compatibility check. The static constructor
 * fixes the minimum client protocol version once, from the compiled default or an app setting.
 * Ping compares that minimum and the client's own requirement against the server's code version.
 * It then packs the result into a Pong together with display texts, authentication settings and
 * client logging settings.
 */
namespace PrivaVia.Cabinet.Server.Server
{
  using System;
  using PrivaVia.Cabinet.Server.Server.ADFS;
  using PrivaVia.Cabinet.Server.Server.Editor;
  using PrivaVia.Cabinet.Server.Log.ClientMachineInfoLog;
  using PrivaVia.Product.F2.Common;
  using log4net;

  public static class PingHandler
  {
    /// <summary>
    /// These static fields are read once, when the type initializes, so later changes to the
    /// settings are not seen here.
    /// </summary>
    private static string ServerDescription = F2GeneralServerAppSettings.ServerDescription;
    private static string ServerMOTD = F2GeneralServerAppSettings.ServerMOTD;
    private static int myServerRequiresClientVersion;

    private readonly static ILog logger = LogManager.GetLogger(typeof(PingHandler));

    static PingHandler()
    {
      myServerRequiresClientVersion = Versions.ServerRequiresClientVersion;
      var str = F2GeneralServerAppSettings.ServerRequiresClientVersion;
      if (str != null)
      {
        logger.Debug("read ServerRequiresClientVersion=" + str);
        // When the setting does not parse, TryParse writes 0 over the compiled default, so any
        // non-negative client version then passes the too-old check.
        int.TryParse(str, out myServerRequiresClientVersion);
      }
    }

    public static Pong Ping(string clientHostname, string clientUsername, string clientBinaryName, string clientBinaryVersion, int clientVersion, int clientRequires)
    {
      logger.Debug("clientHostname=" + clientHostname);
      logger.Debug("clientUsername=" + clientUsername);
      logger.Debug("clientBinaryName=" + clientBinaryName);
      logger.Debug("clientBinaryVersion=" + clientBinaryVersion);
      logger.Debug("clientVersion=" + clientVersion);
      logger.Debug("clientRequires=" + clientRequires);

      // An empty message means the two sides are compatible; either check can append a line, each
      // ending in a newline.
      string checkMessage = "";
      // Example: if the server requires 12 and the client sends 10, the too-old-client line is
      // added; if the client requires 15 and CodeVersion is 14, the too-old-server line is added.
      if (clientVersion < myServerRequiresClientVersion)
      {
        checkMessage += "Client program is too old; Client has protocol version " + clientVersion + ", but server has version " + Versions.CodeVersion + " and requires version " + myServerRequiresClientVersion + ".\n";
      }
      if (Versions.CodeVersion < clientRequires)
      {
        checkMessage += "Server is too old; Server has protocol version " + Versions.CodeVersion + ", but client has version " + clientVersion + " and requires version " + clientRequires + ".\n";
      }
      logger.Debug("checkMessage=" + checkMessage);

      var clientMachineLogConfig = ClientMachineInfoHandler.ReadClientMachineLogConfig();

      // The settings hold literal backslash-n sequences, which are turned into real newlines here,
      // while null settings stay null.
      return new Pong(
        ServerDescription?.Replace("\\n", "\n"),
        ServerMOTD?.Replace("\\n", "\n"),
        checkMessage,
        F2DeployVersion.VersionString,
        F2DeployVersion.MinimumClientVersionString, 
        clientMachineLogConfig,
        ADFSAppSettings.ADFSLoginEnabled,
        ADFSAppSettings.Authority,
        ADFSAppSettings.Resource,
        ADFSAppSettings.DesktopClientID,
        ADFSAppSettings.DesktopRedirectURI,
        F2GeneralServerAppSettings.EnabledUserIndependentBetaFlags(),
        EditorAppSettings.DisableClearingWebViewPreferencesOnClientStartup,
        GetAuthenticationServerAddress()
       );
    }

    private static Uri GetAuthenticationServerAddress()
    {
       var temp = AuthenticationAppSettings.AuthenticationServerUrl;
       // The last two path segments are dropped and a trailing slash is added, so
       // "base/auth/api/token" becomes "base/auth/".
       var result = new Uri(StripLastSegment(StripLastSegment(temp)) + "/");
       return result;
    }

    /// <summary>
    /// If the string contains no '/', LastIndexOf returns -1 and Substring throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static string StripLastSegment(string s) => s.Substring(0, s.LastIndexOf('/'));
  }
}
