/*
 * Reads an appSettings value stored under the key prefixed with "Client\"; a missing key gives
 * null.
 */
using System.Configuration;

namespace PrivaVia.Cabinet.Server.Server;

public static class SessionApplicationInfoHelper
{
    public static string GetAdditionalClientSettingsOnServer(string key)
    {
        return ConfigurationManager.AppSettings[@"Client\" + key];
    }
}
