using PrivaVia.Log;
using PrivaVia.Utility;
using System;
using System.Configuration;
using PrivaVia.F2.Logging;
using PrivaVia.Log4net;
using System.Xml.Linq;

namespace PrivaVia.F2.SelfService.SelfServiceValidator
{
    /// <summary>
    /// Initializes and runs parser.
    /// Parser finds all extensions in the specified app settings dir and parses them one by one.
    /// The errors found for each file are written as XML to the console.
    /// Unexpected errors are logged.
    /// </summary>
    class Program
    {
        private static ILog Logger;
        #region main

        static void Main(string[] args)
        {
            // Setup runs outside the try, so a bad settings file or argument ends the program
            // without logging.
            SetUp(args);

            try
            {
                var parsingUtility = new ParsingUtility();
                parsingUtility.CheckParsing();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private static void SetUp(string[] args)
        {
            AppSettingsProvider.Initialize(ConfigurationManager.AppSettings);
            Log4netInitializer.Initialize();
            Log4NetConfiguration.Configure(null);
            // A copy, because Mono's app settings are read-only and the arguments overwrite them.
            AppSettingsProvider.Initialize(new System.Collections.Specialized.NameValueCollection(ConfigurationManager.AppSettings));

            // The first argument is a settings file whose appSettings entries overwrite the loaded
            // ones; later arguments then override specific keys.
            if (args.Length >= 1)
            {
                string file = args[0];
                XElement root = XElement.Load(file);

                foreach (XElement app in root.Element("appSettings").Elements("add"))
                {
                    // An entry without a key or value attribute throws here.
                    string key = app.Attribute("key").Value;
                    string value = app.Attribute("value").Value;

                    AppSettingsProvider.Set(key, value);
                }   
            }
            if (args.Length >= 2)
                AppSettingsProvider.Set("ExtensionDir", args[1]);
            if (args.Length >= 3)
                AppSettingsProvider.Set("LocalizeFileDir", args[2]);
            if (args.Length >= 4)
                AppSettingsProvider.Set("SchemaFile", args[3]);

            // The default language is set only when the setting is missing or empty.
            if (string.IsNullOrEmpty(AppSettingsProvider.Get("LocalizeDefaultLanguageId")))
                AppSettingsProvider.Set("LocalizeDefaultLanguageId", "da-DK");

            FileLocalizer.Default =
                new FileLocalizer(FileUtils.MapPathToBaseDir(AppSettingsProvider.Get("LocalizeFileDir")));

            // The logger is created last, after the log4net configuration is in place.
            Logger = LogManager.GetLogger(typeof(Program));
        }
        #endregion
    }
}
