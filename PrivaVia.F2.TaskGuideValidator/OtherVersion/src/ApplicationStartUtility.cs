/*
 * Turns command-line arguments into in-memory configuration entries and passes them to
 * DependencyManager.instance, while SetUp only calls DependencyManager.Init. Each dash-prefixed
 * argument becomes a key, and its value comes from the same argument or the next one.
 */
using PrivaVia.F2.StandaloneParser;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.TaskGuideValidator
{
    public static class ApplicationStartUtility
    {
        public static void SetUp()
        {
            DependencyManager.Init();
        }

        /// <summary>
        ///   Overwrite existing application settings with command line argument
        /// </summary>
        public static void OverwriteAppSettings(string[] args)
        {
            var configurationSettings = new List<KeyValuePair<string, string>>();
            var builder = new ConfigurationBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                var key = args[i];
                // Arguments without a leading dash are ignored. For example, "-Port=80" yields key
                // "Port" and value "80", and surrounding quotes are trimmed from the value.
                if (key.StartsWith("-"))
                {
                    key = key.Remove(0, 1);
                    int keyIndexOf = key.IndexOf('=');
                    string configurationValue;
                    if (keyIndexOf > -1)
                    {
                        configurationValue = key.Substring(keyIndexOf + 1).Trim('"');
                        key = key.Substring(0, keyIndexOf);
                    }
                    else
                    {
                        // The following argument is consumed as the value so the loop skips it. If
                        // no argument follows, the key is dropped and a message is printed.
                        i++;
                        try { configurationValue = args[i].Trim('"'); }
                        catch (IndexOutOfRangeException)
                        {
                            Console.WriteLine($"Add value to settings configuration '{key}'.");
                            continue;
                        }
                    }
                    configurationSettings.Add(new KeyValuePair<string, string>(key, configurationValue));
                }
            }
            // When no keys were parsed, no configuration is built or added.
            if (configurationSettings.Any())
            {
                builder.AddInMemoryCollection(configurationSettings);
                var _configuration = builder.Build();
                DependencyManager.instance.AddConfiguration(_configuration);
            }
        }
    }
}
