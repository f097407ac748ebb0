using System.Collections.Generic;
using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.Utility;
using static PrivaVia.Cabinet.Server.Server.AccessHandler;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    /// <summary>
    /// Reads records through the JSON-only mapping, checking the current user's access to the node
    /// before each read.
    /// </summary>
    public class ExtensionRecordHandler : NotificationReceiver
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ExtensionRecordHandler));

        protected GenericHandler<ExtensionDataRecord> Handler { get; set; }
        protected EsdhUserInfo CurrentUser { get; set; }

        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Takes the user from the current request context resolved through the container.
        /// </summary>
        public ExtensionRecordHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        { }

        public ExtensionRecordHandler(EsdhUserInfo uinf)
        {
            Handler = new GenericHandler<ExtensionDataRecord>(this);
            this.CurrentUser = uinf;
        }


        /// <summary>
        /// Pass in an ID to retrieve the matching record from the ExtensionRecord table.
        /// That record contains the JSON/XML (and the other fields like Name, NodeID, etc).
        /// </summary>
        public ExtensionDataRecord Get(long id, bool useLock, AccessCheckType access)
        {
            // The record is loaded, and any lock is taken, before the access check, so a denied
            // check still follows the read.
            ExtensionDataRecord record = Handler.Get(id, useLock);
            VerifySpecializedAccessToNode(record.NodeId, access);

            return record;
        }

        public ExtensionDataRecord Get(long nodeId, string name, AccessCheckType access, 
            bool throwIfMissing = true, bool skipCaseAccessCheck = false, bool useLock = false)
        {
            ExtensionDataRecord entry = GetEntryNullable(nodeId, name, access, skipCaseAccessCheck, useLock);
            // With throwIfMissing false, the caller receives null for a missing record.
            if (entry == null && throwIfMissing)
                throw new MissingResourceException($"No record with node ID {nodeId} and name '{name}' found.");
            return entry;
        }

        /// <summary>
        /// Retrieves a record for a specific node
        /// </summary>
        /// <param name="nodeId">ID of node to which the data applies.</param>
        /// <param name="name">Name of the record.</param>
        /// <param name="access"></param>
        /// <param name="skipCaseAccessCheck">Set TRUE to bypass access check and save 1 DB query. Use this
        /// if access check has been performed outside this method</param>
        /// <param name="useLock"></param>
        public ExtensionDataRecord GetEntryNullable(long nodeId, string name, AccessCheckType access, 
            bool skipCaseAccessCheck = false, bool useLock = false)
        {
            // Bypassing this is only correct when the caller has already checked access to the
            // same node.
            if (!skipCaseAccessCheck)
                VerifySpecializedAccessToNode(nodeId, access);

            return Handler.ReadSingleNullable(useLock, "NodeId = @param1 AND Name = @param2", nodeId, name);
        }

        /// <summary>
        /// Gets all records referencing a specific node, of a specific type.
        /// </summary>
        public List<ExtensionDataRecord> GetEntries(int nodeType, long nodeId, AccessCheckType access)
        {
            VerifySpecializedAccessToNode(nodeId, access);
            // Checks access for nodeId only; nodeType just filters the query.
            return Handler.Read("NodeType = @param1 AND NodeId = @param2", nodeType, nodeId);
        }

        /// <summary>
        /// Passing true always throws, so callers must check access themselves with Get and then
        /// call Delete(id, false).
        /// </summary>
        public void Delete(long id, bool checkAccess)
        {
            if (checkAccess)
                throw new System.NotImplementedException("Access check for Delete() is not implemented - usually there is a Get() with access check called before.");
          
            Handler.DeleteById(id, null, true);
        }
    }
}
