using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using log4net;
using System;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common;
namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    /// <summary>
    /// Handler for task-guide records stored as XML and JSON, keyed by node and name; most reads
    /// check access to the owning node, not to the record itself.
    /// </summary>
    public class ExtensionRecordWithXmlHandler : NotificationReceiver
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ExtensionRecordWithXmlHandler));
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Gets or sets the handler.
        /// </summary>
        /// <value>The handler.</value>
        protected GenericHandler<ExtensionDataRecordWithXml> Handler { get; set; }

        /// <summary>
        /// Gets or sets the current user.
        /// </summary>
        /// <value>The current user.</value>
        protected EsdhUserInfo CurrentUser { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionRecordWithXmlHandler"/> class.
        /// </summary>
        public ExtensionRecordWithXmlHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo) {}
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionRecordWithXmlHandler"/> class.
        /// </summary>
        /// <param name="uinf">The uinf.</param>
        public ExtensionRecordWithXmlHandler(EsdhUserInfo uinf)
        {
            // The handler is given this instance, so it can call back into the
            // NotificationReceiver hooks of this class.
            Handler = new GenericHandler<ExtensionDataRecordWithXml>(this);
            CurrentUser = uinf;
        }


        /// <summary>
        /// Gets the extension with the specified id
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="useLock"></param>
        /// <param name="access">Specifies additional access rights to check.</param>
        /// <returns>ExtensionDataRecord.</returns>
        /// <exception cref="ArgumentException">When the record with the given id is missing</exception>
        /// <version major="4" minor="0" build="0" revision="0" />
        public ExtensionDataRecordWithXml Get(long id, bool useLock, AccessHandler.AccessCheckType access)
        {
            // Access is checked only after the read, because the owning node id is known only from
            // the loaded record.
            var record = Handler.Get(id, useLock);
            AccessHandler.VerifySpecializedAccessToNode(record.NodeId, access);
            return record;
        }

        /// <summary>
        /// Gets the extension with the specified nodeId and name
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="name"></param>
        /// <param name="access">Specifies additional access rights to check.</param>
        /// <param name="throwIfMissing">If set to <c>true</c> [throw if missing].</param>
        /// <param name="skipCaseAccessCheck">Whentrue access check is skipped. Used by nodehandler hooks module since cabinet with external data column absence error is thrown</param>
        /// <param name="useLock"></param>
        /// <returns>ExtensionDataRecord.</returns>
        /// <exception cref="MissingResourceException">When the record with the given nodeId is missing</exception>
        /// <version major="4" minor="0" build="0" revision="0" />
        public ExtensionDataRecordWithXml Get(long nodeId, string name, AccessHandler.AccessCheckType access, bool throwIfMissing = true, bool skipCaseAccessCheck = false, bool useLock = false)
        {
            // Missing records come back as null here, so the throw below decides between returning
            // null and failing.
            var record = GetEntryNullable(nodeId, name, access, skipCaseAccessCheck, useLock);

            if (record == null && throwIfMissing)
            {
                throw new MissingResourceException($"No record with node ID {nodeId} and name '{name}' found.");
            }

            return record;
        }

        /// <summary>
        /// Gets the extension with the specified nodeId and name
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="name"></param>
        /// <param name="access">Specifies additional access rights to check.</param>
        /// <param name="skipCaseAccessCheck">Whentrue access check is skipped. Used by nodehandler hooks module since cabinet with external data column absence error is thrown</param>
        /// <param name="useLock"></param>
        /// <returns>ExtensionDataRecord, or null if missing.</returns>
        /// <version major="4" minor="0" build="0" revision="0" />
        public ExtensionDataRecordWithXml GetEntryNullable(long nodeId, string name, AccessHandler.AccessCheckType access, bool skipCaseAccessCheck = false, bool useLock = false)
        {
            // With skipCaseAccessCheck set, any caller can read the record regardless of rights on
            // the node.
            if (!skipCaseAccessCheck)  AccessHandler.VerifySpecializedAccessToNode(nodeId, access);

            // Expects at most one record per node and name; the read returns null when none
            // matches.
            var entry = Handler.ReadSingleNullable(useLock, "NodeId = @param1 AND Name = @param2", nodeId, name);
            
            return entry;
        }

        /// <summary>
        /// Returns every record of one node type and node after a single access check on the node;
        /// the list is empty when none match.
        /// </summary>
        public List<ExtensionDataRecordWithXml> GetEntries(int nodeType, long nodeId, AccessHandler.AccessCheckType access)
        {
            AccessHandler.VerifySpecializedAccessToNode(nodeId, access);
            return Handler.Read("NodeType = @param1 AND NodeId = @param2", nodeType, nodeId);
        }

        /// <summary>
        /// Pass the entry found by a prior lookup, or null to create one. On update, nodeType,
        /// nodeId and name are ignored and only the content changes; created reports which path
        /// ran.
        /// </summary>
        public ExtensionDataRecordWithXml CreateOrUpdate(ExtensionDataRecordWithXml entry, int nodeType, long nodeId, string name, ExtensionRecordContent content, out bool created)
        {
            if (entry == null)
            {
                entry = new ExtensionDataRecordWithXml(nodeType, nodeId, name, content);
                Handler.Create(entry);

                created = true;
            }
            else
            {
                entry.UpdateData(content);
                Handler.Update(entry);
                created = false;
            }

            return entry;
        }

        public void Update(long id, ExtensionRecordContent content, bool checkAccess = false)
        {
            // Reads with a lock so the row stays held until the update below; access is checked
            // only when checkAccess is true.
            var entry = Get(id, true, checkAccess ? AccessHandler.AccessCheckType.Write : AccessHandler.AccessCheckType.NoCheck);
            entry.UpdateData(content);
            Handler.Update(entry);
        }

        public void Delete(long id, bool checkAccess)
        {
            // Passing true always throws, so callers must check access themselves before deleting.
            if (checkAccess) throw new NotImplementedException("Access check for Delete() is not implemented - usually there is a Get() with access check called before.");

            Handler.DeleteById(id);
        }
    }
}
