/*
 * Reads the extension directory and schema file from settings, then parses each .config file in
 * that directory except web.config. It picks a parser by file suffix and writes the errors
 * gathered for each file to the console as XML. The constructor builds the configuration and
 * reader settings once, and every parse reuses them. A file's parser errors are copied into its
 * result whether the parse succeeds or throws; on a throw, the exception is added after them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.F2.StandaloneParser;
using PrivaVia.Utility;
using F2ExtensionGenerator.Base;
using F2ExtensionGenerator.Base.Parser;

namespace PrivaVia.F2.SelfService.SelfServiceValidator
{
    /// <summary>
    /// Parsing utilities for all F2 Extensions
    /// </summary>
    public class ParsingUtility
    {
        #region private members
        private GeneratorConfiguration Cfg { get; set; }
        private XmlReaderSettings XmlReaderSettings { get; set; }
        #endregion
        
        #region public methods

        public ParsingUtility()
        {
            // The setting is read only here, so changing ExtensionDir after construction does not
            // affect this instance.
            var baseDir = (string)F2ExtensionGenerator.StandaloneParser.AppSettings.ExtensionDir;

            Cfg = new GeneratorConfiguration()
            {
                BaseDirectory = baseDir,
                CollectAllErrors = true,
                XsdFilepath = FileUtils.MapPathToBaseDir(AppSettingsProvider.Get("SchemaFile"))
            };

            XmlReaderSettings = ExtensionParser.GetReaderSettings(Cfg);
        }

        private void AddErrorsToResult(List<string> errors, IExtensionParser parser, StandaloneParserResult.File selfServiceResult)
        {
            // An empty list adds nothing.
            if (errors.Count > 0)
            {
                var selfServiceErrors = errors
                    .Select(s => new StandaloneParserResult.Error() { Message = s })
                    .ToList();

                selfServiceResult.Errors.AddRange(selfServiceErrors);
            }
        }

        /// <summary>
        /// Parses all extensions in the extension directory and writes the collected errors as XML to the console
        /// </summary>
        public void CheckParsing()
        {
            var res = new StandaloneParserResult();
            var configFileFilter = "*.config";
            // Without a SearchOption, only files directly in the base directory are matched, not
            // those in subdirectories.
            var files = Directory.EnumerateFiles(Cfg.BaseDirectory, configFileFilter);
            
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);

                // Skip web.config
                if (fileName.Equals("web.config", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // The result entry is fetched before parsing so the catch block can still attach
                // errors to it.
                var fileResult = res.GetOrAddFile(fileName);

                IExtensionParser parser;
                // The name is lowercased first, so "Orders.MyCases.config" gets the definition
                // parser, while "orders.config" gets the document parser.
                if (fileName.ToLower().EndsWith(".mycases.config"))
                {
                    parser = new XmlDefinitionExtensionParser(Cfg);
                }
                else
                {
                    parser = new XmlDocumentExtensionParser(Cfg);
                }

                try
                {
                    // Parse receives the bare file name, not the full path.
                    parser.Parse(fileName, XmlReaderSettings);
                    AddErrorsToResult(parser.GetErrors(), parser, fileResult);
                }
                catch (Exception e)
                {
                    // Errors gathered before the throw are kept, and then the exception is added
                    // as one more error.
                    AddErrorsToResult(parser.GetErrors(), parser, fileResult);
                    fileResult.Errors.Add(new StandaloneParserResult.Error() { Message = e.Message, StackTrace = e.StackTrace });
                }
            }

            // For example, two files with 3 and 1 errors plus 2 global errors give a total of 6.
            res.TotalErrors = res.Files.Sum(r => r.Errors.Count) + res.GlobalErrors.Count;

            var serializer = new XmlSerializer(typeof(StandaloneParserResult));

            serializer.Serialize(Console.Out, res);
        }
        #endregion
    }
}
