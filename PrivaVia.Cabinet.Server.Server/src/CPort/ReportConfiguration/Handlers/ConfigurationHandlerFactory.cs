/*
 * Hands out regular, admin and upload configuration handlers, each rooted at the CPort parent
 * node.
 */
using CPort.Domain.Configuration.Interfaces;

using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration.Handlers;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Handlers
{
    internal class ConfigurationHandlerFactory : IConfigurationHandlerFactory
    {
        /// <summary>
        /// Re-evaluated on every handler request. CPortParentNodeHandler keeps the id in a static
        /// field once it has been found.
        /// </summary>
        private static long cPortParentNodeId => CPortParentNodeHandler.GetNodeId();
        public IConfigurationHandler GetHandler()
        {
            return new ConfigurationHandler(cPortParentNodeId);
        }

        public IConfigurationHandler GetAdminHandler()
        {
            return new AdminConfigurationHandler(cPortParentNodeId);
        }

        public IConfigurationUploadHandler GetUploadHandler()
        {
            return new AdminConfigurationHandler(cPortParentNodeId).WithIgnoreBinCheck();
        }
    }
}
