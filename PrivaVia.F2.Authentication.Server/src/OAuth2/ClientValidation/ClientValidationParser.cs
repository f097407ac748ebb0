/*
 * Loads the OAuth2 client definitions from every *.config file under a watched directory and
 * merges them into one ClientsDefinition. The static constructor points the FileWatchParser base
 * at the ClientValidationDir and ClientValidationSchemaDir app settings, falling back to
 * "/ClientValidationRules". GetResult serves the base class cache, and the overridden Parse builds
 * the value held there. Each file is checked against an XSD schema and its own consistency rules.
 * A file that fails is logged and skipped, so the remaining files still load.
 */
using PrivaVia.FileHandling;
using System;
using System.Configuration;
using System.IO;
using System.Xml;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    public class ClientValidationParser : FileWatchParser<ClientsDefinition, ClientsDefinition>
    {
        #region Constructors

        /// <summary>
        /// Runs once before first use, so every instance shares the default directory keys unless
        /// ResetToDefaultSettings or the directory constructor changes them.
        /// </summary>
        static ClientValidationParser()
        {
            ResetToDefaultSettings();
        }

        public ClientValidationParser()
        {
        }

        public static void ResetToDefaultSettings()
        {
            SetAppSettingsKeys(
                ConfigurationManager.AppSettings["ClientValidationDir"] ?? "/ClientValidationRules",
                ConfigurationManager.AppSettings["ClientValidationSchemaDir"] ?? "/ClientValidationRules",
                "/",
                "/");
        }

        /// <summary>
        /// Overrides the source directory and clears the cache, so the next GetResult parses that
        /// directory.
        /// </summary>
        public ClientValidationParser(string directory)
        {
            SourceDir = directory;
            ClearCache();
        }

        #endregion

        public ClientsDefinition GetResult()
        {
            return GetCache();
        }

        protected override ClientsDefinition Parse()
        {
            // A rules file in the base directory is not loaded. Its presence only produces a
            // warning.
            if (File.Exists(Utility.FileUtils.MapPathToBaseDir("/ClientValidationRules.config", null, null)))
            {
                Logger.Warn($@"The file 'ClientValidationRules.config' was located in the root directory.
This is not supported any longer. Please create a new directory 'ClientValidationRules' and place the file there - or delete the file if the 'ClientValidationRules' folder already exists and contains the relevant config files.");
            }

            ClientsDefinition cd = new ClientsDefinition();
            try
            {
                
                Logger.Debug($"Parse client validation configurations from '{SourceDir}'.");

                // A missing or null source directory yields an empty client list rather than an
                // error.
                if (SourceDir != null && Directory.Exists(SourceDir))
                {
                    // Load all client configurations stored as XML files in the client validation rules directory

                    var configs = CreateXmlReaderSettings("ClientValidationRules.xsd");

                    // Look in the folder with all ClientValidationRules
                    foreach (string filepath in Directory.EnumerateFiles(SourceDir, "*.config", SearchOption.AllDirectories))
                    {
                        // Files whose names start with "_" are excluded from loading.
                        if (Path.GetFileName(filepath).StartsWith("_"))
                        {
                            Logger.Debug($"Skipping '{filepath}' since the filename starts with an underscore '_'.");
                            continue;
                        }

                        Logger.Debug($"Parse client validation configuration from '{filepath}'.");
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(filepath, configs))
                            {
                                var clients = Utility.XmlSerializerSingleton<ClientsDefinition>.Deserialize(reader);
                                // Runs before AddRange, so a file with duplicate IDs or an invalid
                                // client adds none of its clients. Duplicate IDs are only checked
                                // within one file, not across files.
                                clients.ValidateConfiguration(filepath);
                                foreach (var client in clients.Clients)
                                    Logger.Debug($"Found client '{client.Id}': {client.Description}");
                                cd.Clients.AddRange(clients.Clients);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Failed parsing client validation rules from '{filepath}'.", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed parsing client validation rules", ex);
                throw;
            }

            return cd;
        }
    }
}
