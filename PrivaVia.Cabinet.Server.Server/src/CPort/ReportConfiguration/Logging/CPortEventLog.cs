using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Product.F2.Common.Interfaces;
using CPort.Domain.Configuration;
using CPort.Domain.Enums;
using Newtonsoft.Json;
using System;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Logging
{
    [Relation("CPortEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class CPortEventLogEntry : EventLogBase
    {
        public long? ConfigurationNodeId { get; set; }
        public CPortEventType Action { get; set; }
        public FoundationType FoundationType { get; set; }
        public string ReportConfiguration { get; set; }

        /// <summary>
        /// Every entry is registered under the "CPortFetchData" name, including create, update and
        /// delete events, and has no transaction id.
        /// </summary>
        public CPortEventLogEntry() : base(null, EventLogDTO.EventLogTypes.CPortFetchData, "CPortFetchData")
        {
        }
    }

    /// <summary>
    /// Handles logging events for the configuration module in CPort.
    /// </summary>
    internal class CPortEventLogHandler : EventLogBaseHandler
    {
        private readonly GenericHandler<CPortEventLogEntry> Handler;

        public CPortEventLogHandler()
        {
            Handler = new GenericHandler<CPortEventLogEntry>(receiver: this);
        }

        #region Report Events 

        /// <summary>
        /// Logs a successful fetch of data from a report configuration and returns the id of the eventlog.
        /// </summary>
        public long LogFetchDataEvent(INodeId configuration, FoundationType foundationType)
        {
            var eventlog = new CPortEventLogEntry
            {
                ConfigurationNodeId = configuration.NodeId,
                Action = CPortEventType.Fetch,
                FoundationType = foundationType
            };

            return (long)Handler.Create(eventlog);
        }

        /// <summary>
        /// An unsaved configuration has no node id, so the whole configuration is serialized into
        /// the entry so the fetched report can be traced.
        /// </summary>
        public long LogUnsavedConfigurationFetchDataEvent(ConfigurationDTO configuration, FoundationType foundationType)
        {
            var eventlog = new CPortEventLogEntry
            {
                Action = CPortEventType.FetchUnsaved,
                FoundationType = foundationType,
                ReportConfiguration = JsonConvert.SerializeObject(configuration)
            };

            return (long)Handler.Create(eventlog);
        }

        #endregion

        #region Configuration events

        /// <summary>
        /// Logs a creation of a configration and returns the id of the eventlog.
        /// </summary>
        public long LogCreateConfigurationEvent(ConfigurationDTO configuration)
        {
            var eventlog = CreateEventlogEntry(configuration, CPortEventType.Create);
            return (long)Handler.Create(eventlog);
        }

        /// <summary>
        /// Logs an update to a configuration and returns the id of the eventlog.
        /// </summary>
        public long LogUpdateConfigurationEvent(ConfigurationDTO configuration)
        {
            var eventlog = CreateEventlogEntry(configuration, CPortEventType.Update);
            return (long)Handler.Create(eventlog);
        }

        /// <summary>
        /// Logs a successful delete of a configration and returns the id of the eventlog.
        /// </summary>
        public long LogDeleteConfigurationEvent(ConfigurationDTO configuration)
        {
            var eventlog = CreateEventlogEntry(configuration, CPortEventType.Delete);
            return (long)Handler.Create(eventlog);
        }

        /// <summary>
        /// Logs an attempt to delete a configration that failed and returns the id of the eventlog.
        /// </summary>
        public long LogFailedDeleteConfigurationEvent(ConfigurationDTO configuration)
        {
            var eventlog = CreateEventlogEntry(configuration, CPortEventType.DeleteFailed);
            return (long)Handler.Create(eventlog);
        }

        /// <summary>
        /// Configuration events leave FoundationType at its default and always store the full
        /// serialized configuration alongside the node id.
        /// </summary>
        private static CPortEventLogEntry CreateEventlogEntry(ConfigurationDTO configuration, CPortEventType action)
        {
            return new CPortEventLogEntry
            {
                ConfigurationNodeId = configuration.NodeId,
                Action = action,
                ReportConfiguration = JsonConvert.SerializeObject(configuration)
            };
        }

        #endregion
    }
}
