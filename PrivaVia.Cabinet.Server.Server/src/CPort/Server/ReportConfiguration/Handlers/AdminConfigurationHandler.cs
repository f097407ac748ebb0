/*
 * Configures a ConfigurationHandler whose constructor switches off node access checks on reads,
 * updates and create previews. WithIgnoreBinCheck also sets IgnoreBinStatus, so reads include
 * binned entries and Update may overwrite read-only entries and clears their binned state.
 */
using PrivaVia.Log;

using CPort.Domain;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.DBEntities;

namespace PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration.Handlers
{
    /// <summary>
    /// ConfigurationHandler with admin priviledges. Will not do Node Access Checks
    /// </summary>
    internal class AdminConfigurationHandler : ConfigurationHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdminConfigurationHandler));

        public AdminConfigurationHandler(long cPortParentNodeId) : base (cPortParentNodeId)
        {
            this.DisableNodeAccessChecksOnReads = true;
            this.DisableNodeAccessOnUpdates = true;
            this.DisableNodeAccessPreviewOnCreate = true;

            Logger.Info("User is using a configuration handler with admin priviledges");
        }

        /// <summary>
        /// Returns the same instance so the call can be chained right after construction.
        /// </summary>
        public IConfigurationUploadHandler WithIgnoreBinCheck() 
        {
            this.IgnoreBinStatus = true;

            return this;
        }
    }
}
