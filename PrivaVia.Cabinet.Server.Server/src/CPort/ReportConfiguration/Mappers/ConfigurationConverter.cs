/*
 * Converts between stored ConfigurationEntry rows and configuration DTOs. The DTO body round-trips
 * as JSON, while node id, inheritance and read-only state come from the entry's own columns.
 */
using System;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.DBEntities;
using CPort.Domain.Configuration;
using CPort.Domain.Configuration.Interfaces;

using Newtonsoft.Json;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Mappers
{
    internal static class ConfigurationConverter
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// A new settings object is built on each use. Nulls are omitted and output is indented,
        /// and the same settings serve both reading and writing.
        /// </summary>
        private static JsonSerializerSettings Settings => new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };
        public static ConfigurationDTO ToDTO(ConfigurationEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("Entry was null");

            // Values from the entry overwrite any NodeId, inheritance or read-only fields that
            // were in the JSON.
            var configuration = JsonConvert.DeserializeObject<ConfigurationDTO>(entry.ReportConfigurationJson, Settings);
            configuration.NodeId = entry.NodeId;
            configuration.InheritAccessFromParentHieracy = entry.AccessInherit;
            configuration.IsReadOnly = entry.IsReadOnly;

            // Read-only titles get the {noext} marker appended and are passed through the
            // localizer.
            if (entry.IsReadOnly)
                configuration.Title = _(configuration.Title + "{noext}");

            return configuration;
        }

        public static ConfigurationMetaDataDTO ToMetaDataDTO(ConfigurationEntry entry)
        {
            // Deserializes the full JSON just to obtain the title, so read-only titles get the
            // same treatment as in ToDTO.
            return new ConfigurationMetaDataDTO
            {
                NodeId = entry.NodeId,
                Title = ToDTO(entry).Title,
                ReportType = entry.ReportFoundationId,
                UpdatedDate = entry.UpdatedDate,
                CreatedDate = entry.CreatedDate,
                InheritAccessFromParentHieracy = entry.AccessInherit
            };
        }

        public static string ToJson(ConfigurationDTO configuration) => JsonConvert.SerializeObject(configuration, Settings);
    }
}
