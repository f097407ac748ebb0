/*
 * Loads the distributed requisitions configuration through a single-file watching base parser. The
 * constructor registers the file and schema locations from app settings together with two literal
 * relative paths. The Parse override validates the file against the XSD while deserializing it.
 */
using PrivaVia.FileHandling;
using System;
using System.Configuration;
using System.IO;

namespace PrivaVia.Cabinet.Server.Server.Requisition.DistributedRequisitionsConfigurations {
    public class DistributedRequisitionsConfigurationParser : SingleFileWatchParser<DistributedRequisitionsConfiguration> {
        private readonly ProtectedXmlSerializer<DistributedRequisitionsConfiguration> DistributedRequisitionsConfigurationXmlSerializer =
            new ProtectedXmlSerializer<DistributedRequisitionsConfiguration>();

        public DistributedRequisitionsConfigurationParser() {
            // ConfigurationManager.AppSettings returns null for absent keys, so either of the
            // first two arguments may be null here.
            SetAppSettingsKeysSingleFile(
                ConfigurationManager.AppSettings["DistributedRequisitions.ConfigurationPath"],
                ConfigurationManager.AppSettings["DistributedRequisitions.ConfigurationSchemaDir"],
                "DistributedRequisitions/DistributedRequisitions.config",
                "DistributedRequisitions/");
        }

        protected override DistributedRequisitionsConfiguration Parse() {
            try {
                // A missing file is not an error: it is logged at info level and null is returned,
                // so callers must cope with having no configuration.
                if (File.Exists(SourcePath)) {
                    // Validation settings are built with the schema file name, so deserialization
                    // fails on a document that doesn't match the XSD.
                    var xmlReaderSettings = CreateXmlReaderSettings("DistributedRequisitionsConfiguration.xsd");
                    var config = DistributedRequisitionsConfigurationXmlSerializer.Deserialize(SourcePath, xmlReaderSettings);
                    return config;
                } else {
                    Logger.InfoFormat("No distributed requisitions config file at '{0}'.", SourcePath);
                    return null;
                }
            } catch (Exception exception) {
                Logger.Error("Failed parsing distributed requisitions config", exception);
                // Failures are logged here and then rethrown with a bare throw, which keeps the
                // original stack trace for the caller.
                throw;
            }
        }
    }
}
