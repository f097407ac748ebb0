/*
 * Stores report configurations as database entries through a GenericHandler, serializing each
 * ConfigurationDTO to JSON and logging create, update and delete events. Upload chooses between
 * create and update based on NodeId. Deletion is a soft "bin" that stamps BinnedBy and BinnedDate,
 * and the GetCustomReadSql hook hides binned rows from reads unless IgnoreBinStatus is set. The
 * parent node id for new entries is held in a static property that every construction overwrites,
 * so all instances share the most recent value.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Log;

using CPort.Domain.Foundation;
using CPort.Domain.Configuration;

using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Utility;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;

using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.DBEntities;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Logging;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Mappers;

namespace PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration.Handlers
{
    internal class ConfigurationHandler : NodeBaseHandler, IConfigurationHandler, IConfigurationUploadHandler
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConfigurationHandler));
        private GenericHandler<ConfigurationEntry> Handler { get; }
        protected Boolean IgnoreBinStatus { get; set; } = false;
        private static Int64 CPortReportsParentNodeId { get; set; }
        private Int32 StaffId => CurrentUserInfo.StaffId;
        private CPortEventLogHandler EventLogHandler { get; } = new CPortEventLogHandler();

        public ConfigurationHandler(Int64 cPortParentNodeId)
        {
            // The handler receives this instance, which lets it call back into overrides such as
            // GetCustomReadSql when building read queries.
            this.Handler = new GenericHandler<ConfigurationEntry>(this, null, null);
            CPortReportsParentNodeId = cPortParentNodeId;
        }

        public List<ConfigurationEntry> Read()
        {
            Logger.Info("Fetching all configurations from the database");
            return this.Handler.ReadAll();
        }

        public ConfigurationEntry Get(long nodeId)
        {
            try
            {
                Logger.Info($"Fetching all configuration with NodeId: {nodeId} from the database");
                return this.Handler.Get(id: nodeId, useLock: false);
            }
            catch (ErrorHandling.MissingResourceException ex)
            {
                Logger.Error($"Entry with id {nodeId} could not be found", ex);
                // The lookup failure is rethrown with a localized message that includes the
                // requested id, and the original exception is only logged.
                throw new ErrorHandling.MissingResourceException(_("No Configuration with Id {0} did not exist and/or you do not have access", nodeId));
            }
        }

        /// <summary>
        /// Update or create configuration
        /// </summary>
        public long Upload(ConfigurationDTO configuration, String ReferenceId)
        {
            // A NodeId of 0 means the configuration is new. On the update path the ReferenceId is
            // not used.
            if (configuration.NodeId == 0)
            {
                return CreateWithReference(configuration, ReferenceId);
            }

            return Update(configuration).NodeId;
        }

        public long Create(ConfigurationDTO configuration) => this.CreateWithReference(configuration, null);

        private long CreateWithReference(ConfigurationDTO configuration, String referenceId)
        {
            var entry = new ConfigurationEntry
            {
                parentId = CPortReportsParentNodeId,
                NodeId = configuration.NodeId,
                Name = configuration.Title,
                UpdaterStaffId = StaffId,
                UpdatedDate = new DBHandler().Now,
                AuthorStaffId = StaffId,
                CreatedDate = new DBHandler().Now,
                AccessInherit = configuration.InheritAccessFromParentHieracy,
                ReportConfigurationJson = ConfigurationConverter.ToJson(configuration),
                ReportFoundationId = configuration.FoundationId,
                ReferenceId = referenceId
            };

            Logger.Info("Saving a Configuration to the database");
            // The DTO is changed in place to carry the id produced by the insert before the create
            // event is logged, so callers see the new id on their own object.
            configuration.NodeId = (long)this.Handler.Create(entry);

            this.EventLogHandler.LogCreateConfigurationEvent(configuration);

            return configuration.NodeId;
        }

        public ConfigurationDTO Update(ConfigurationDTO configuration)
        {
            ConfigurationEntry entry = this.Get(configuration.NodeId);
            // Read-only entries can only be overwritten when IgnoreBinStatus is set. Otherwise the
            // user is told to save a copy instead.
            if (entry.IsReadOnly && !this.IgnoreBinStatus) throw new ArgumentException(_("The selected report configuration cannot be overwritten. Select Save as to create a new copy of the report setup."));

            entry.Name = configuration.Title;
            entry.UpdaterStaffId = StaffId;
            entry.UpdatedDate = new DBHandler().Now;
            entry.AccessInherit = configuration.InheritAccessFromParentHieracy;
            entry.ReportConfigurationJson = ConfigurationConverter.ToJson(configuration);

            // With the bin check ignored, an update also restores a binned entry by clearing both
            // bin fields.
            if (this.IgnoreBinStatus)
            {
                entry.BinnedBy = null;
                entry.BinnedDate = null;
            }

            Logger.Info($"Updating configuration with nodeId: {configuration.NodeId}");
            this.Handler.Update(entry);

            this.EventLogHandler.LogUpdateConfigurationEvent(configuration);

            // Re-reads the stored entry so the returned DTO reflects what the database now holds.
            return ConfigurationConverter.ToDTO(this.Get(entry.NodeId));
        }

        public void Delete(ConfigurationDTO configurationDTO)
        {
            ConfigurationEntry entry = this.Get(configurationDTO.NodeId);
            entry.BinnedDate = new DBHandler().Now;
            entry.BinnedBy = this.StaffId;

            Logger.Info($"Deleting configuration with nodeId: {configurationDTO.NodeId} from the database");
            this.Handler.Update(entry);

            // Success is judged by whether the binned entry has disappeared from filtered reads.
            // With IgnoreBinStatus set, the filter is skipped, so the entry is still found and the
            // failed-delete event is logged.
            Boolean deleteSuccessful = this.Handler.GetNullable(configurationDTO.NodeId, false) == null;
            if (deleteSuccessful) this.EventLogHandler.LogDeleteConfigurationEvent(configurationDTO);
            else this.EventLogHandler.LogFailedDeleteConfigurationEvent(configurationDTO);
        }

        public override void GetCustomReadSql(ref String joinSql, ref String whereClause, ref Dictionary<String, Object> cmdParams, ref String preSelect)
        {
            base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);

            if (this.IgnoreBinStatus) return; //Ensure we are returning all entries. Also binned entries
            
            // The bin filter is appended with AND so that any clause from the base class is kept.
            if (String.IsNullOrEmpty(whereClause)) whereClause = " node.BinnedBy IS NULL ";
            else whereClause = whereClause + " AND node.BinnedBy IS NULL ";
        }
    }
}
