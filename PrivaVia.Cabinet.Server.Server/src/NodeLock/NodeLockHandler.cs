/*
 * Checks, sets and clears locks on nodes. A node's lock state is the description of its lock
 * definition, or null when the node has no NodeLock row. CheckLock caches that state per node id
 * with a ten-second lifetime in one static cache, and IsLocked and AssertNotLocked are built on
 * CheckLock. LockNode and UnlockNode require an administrator or system user and run stored
 * procedures. When rows change, they empty the whole cache.
 */
using System;
using System.Runtime.CompilerServices;
using PrivaVia.Caching;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;

[assembly: InternalsVisibleTo("PrivaVia.F2.Tests")]

namespace PrivaVia.Cabinet.Server.Server.NodeLock
{
    internal class NodeLockHandler
    {
        private static readonly LocalizeFormatDelegate __ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Shared by all instances and created once in the static constructor.
        /// </summary>
        private static ICache cache;

        static NodeLockHandler()
        {
            ICacheFactory cacheFac = CacheFactory.GetCacheFactory();
            cache = cacheFac.GetCache("NodeLockHandler");
        }

        private static void ClearCache()
        {
            cache.Clear();
        }
        public void AssertNotLocked(long nodeId)
        {
            string lockDescription = CheckLock(nodeId);
            if (lockDescription != null)
            {
                string msg = BuildExceptionMessage(nodeId, lockDescription);
                throw new ObjectLockedException(nodeId, msg);
            }
        }

        public string CheckLock(long nodeId)
        {
            // Keyed by the node id as text; the database is read only when the cache has no entry.
            return cache.Get(nodeId.ToString(), TimeSpan.FromSeconds(10), () => GetLockDescription(nodeId));
        }

        public bool IsLocked(long nodeId)
        {
            string lockDescription = CheckLock(nodeId);
            return lockDescription != null;
        }

        public void LockNode(long nodeId, int lockId, bool lockSubnodes, EsdhUserInfo userInfo)
        {
            // Rights are checked before any database call.
            if(!userInfo.IsAdministrator && !userInfo.IsSystemUser)
            {
                throw new AccessDeniedException("Only administrators and SystemUser can lock nodes.");
            }

            int rowsAffected = new DBHandler().Command("exec dbo.LockNode @lockId, @nodeId, @lockSubnodes")
                       .Parameter("@lockId", lockId)
                       .Parameter("@nodeId", nodeId)
                       .Parameter("@lockSubnodes", lockSubnodes)
                       .Execute();
            // The whole cache is cleared rather than one key, because the procedure may also lock
            // subnodes whose entries are cached.
            if (rowsAffected > 0)
                ClearCache();
        }

        /// <summary>
        /// Returns true only when the procedure reported affected rows.
        /// </summary>
        public bool UnlockNode(long nodeId, bool unlockSubnodes)
        {
            // UnlockNodeArgs carry no user, so the rights are those of the current user.
            EsdhUserInfo userInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            if(!userInfo.IsAdministrator && !userInfo.IsSystemUser)
            {
                throw new AccessDeniedException("Only administrators and SystemUser can unlock nodes.");
            }

            int rowsAffected = new DBHandler().Command("exec dbo.UnlockNode @nodeId, @lockSubnodes")
                       .Parameter("@nodeId", nodeId)
                       .Parameter("@lockSubnodes", unlockSubnodes)
                       .Execute();
            if (rowsAffected > 0)
                ClearCache();
            return rowsAffected > 0;
        }

        private string GetLockDescription(long nodeId)
        {
            //Not using TransientDatabase<NodeLock, long>.ReadKey(nodeId) here is because
            //it does not understand the NON SELECT-queries in run via dbo.LockNode @lockId @nodeId
            DBHandler db = new DBHandler();
            // Yields null when the node has no NodeLock row, which means not locked.
            int? lockId = db.ExecuteScalarWithTypeCheck<int>(@"
          SELECT LockId FROM NodeLock WHERE NodeId = @param1", nodeId);

            if (lockId.HasValue)
            {
                NodeLockDefinitionHandler handler = new NodeLockDefinitionHandler();
                // An unknown lock id surfaces here as the ApplicationException thrown by
                // ReadLockDefinition.
                NodeLockDefinition lockDef = handler.ReadLockDefinition(lockId.Value);
                return lockDef.Description;
            }
            else
            {
                return null;
            }
        }

        private string BuildExceptionMessage(long nodeId, string lockDescription)
        {
            // Example: for a document, the message is "The document is locked." followed by a
            // newline and the lock description.
            return string.Format("{0}\n{1}", GetNodeIsLockedText(nodeId), lockDescription);
        }
        private string GetNodeIsLockedText(long nodeId)
        {
            // The node type is read from the database each time a message is built; any type not
            // listed gets the generic text.
            switch(NodeHandler.ReadNodeType(nodeId))
            {
                case NodeTypes.Document: return __("The document is locked.");
                case NodeTypes.EsdhDossier: return __("The dossier is locked.");
                case NodeTypes.EsdhCase: return __("The case is locked.");
                default: return __("The object is locked.");
            }
        }
    }
}
