/*
 * Reads appSettings from a config file at any path by opening it as a mapped exe configuration,
 * and turns a missing or zero-length file into a reader with no configuration, whose lookups
 * return null. GetRequiredSetting builds on GetOptionalSetting and turns an absent or empty value
 * into an exception. The two static helpers work on connection strings: one decrypts a connection
 * string and masks its password to make a readable comment, and the other pulls the database name
 * out of such a comment.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Configuration
{
  public class AppSettingReader
  {
    private static ILog _logger = LogManager.GetLogger(typeof (AppSettingReader));

    private System.Configuration.Configuration _configuration;

    public string ConfigFilePath { get; }

    public AppSettingReader(string configFilePath)
    {
      ConfigFilePath = configFilePath;
      // The file is read once, here, so changes made to it after construction are not seen by this
      // reader.
      _configuration = GetConfiguration(configFilePath);
    }

    public bool HasConfiguration
    {
      get { return _configuration != null; }
    }

    private System.Configuration.Configuration GetConfiguration(string configFilePath)
    {
      var configFile = new FileInfo(configFilePath);
      // A missing or empty file leaves the configuration null, so HasConfiguration is false and
      // every optional lookup returns null.
      if (!configFile.Exists || configFile.Length == 0)
        return null;

      var fileMap = new ExeConfigurationFileMap
                      {
                        ExeConfigFilename = configFilePath
                      };

      var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
      return configuration.HasFile ? configuration : null;
    }

    public string GetRequiredSetting(string key)
    {
      var value = GetOptionalSetting(key);
      if (value == null)
        throw new ApplicationException(string.Format("appSetting '{0}' missing from '{1}'",
                                                     key, ConfigFilePath));
      return value;
    }

    public string GetOptionalSetting(string key)
    {
      if (_configuration == null)
        return null;

      var element = _configuration.AppSettings.Settings[key];
      // An empty value counts as absent, so GetRequiredSetting throws for a key written with value
      // "".
      if (element == null || String.IsNullOrEmpty(element.Value))
        return null;

      return element.Value;
    }

    public Dictionary<string, string> GetAllSettings()
    {
      var settings = new Dictionary<string, string>();
      // This needs a loaded configuration (HasConfiguration true), and it keeps empty values as
      // they are, unlike GetOptionalSetting.
      foreach (var key in _configuration.AppSettings.Settings.AllKeys)
        settings[key] = _configuration.AppSettings.Settings[key].Value;

      return settings;
    }

    public static string GetConnectionStringComment(string connectionString)
    {
      try
      {
        // A failed decryption, or any other exception, gives an empty string. Example: decrypted
        // "Server=s;Pwd=abc;Database=d" becomes "Server=s;Pwd=*;Database=d". A string without
        // "pwd=" does not match and comes back unchanged.
        var result =  Encryption.Decrypt(connectionString);
        // Greedy groups mean the match spans to the last semicolon, and a password with no
        // semicolon after it is masked to the end of the string.
        return Regex.Replace(result,"^(?<before>.*pwd=)(?:(?:.*)(?<after>\\;.*)|.*)$", "${before}*${after}",RegexOptions.IgnoreCase);
      }
      catch(Exception)
      {
        return string.Empty;
      }
    }

    public static string GetDBNameFromConnectionStringComment(string connectionStringComment)
    {
      if(string.IsNullOrEmpty(connectionStringComment))
        return string.Empty;

      try
      {
        // The group captures up to the next semicolon, ignoring case. For example,
        // "Server=s;Pwd=*;Database=d1;" gives "d1", and text with no "database=" gives an empty
        // string.
        Match dbnameMatcher = Regex.Match(connectionStringComment, "database=([^;]*);*", RegexOptions.IgnoreCase);
        if (dbnameMatcher.Success && dbnameMatcher.Groups.Count > 1)
        {
          return dbnameMatcher.Groups[1].Value;
        }
      }
      catch(Exception ex)
      {
        _logger.ErrorFormat("Could not find database name from ConnectionString, error: {0}", ex.Message);
      }
      return string.Empty;
    }
  }
}
