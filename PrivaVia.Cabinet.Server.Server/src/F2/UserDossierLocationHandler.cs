/*
 * Stores one location record per dossier node and party doc, holding a deadline and a flag.
 * BeforeCreate and BeforeUpdate are hooks on this instance, which the constructor passes to the
 * GenericHandler. They stamp LastUpdated to whole seconds along with the current user, and
 * BeforeUpdate rejects a save whose LastUpdated is older than the stored one. CreateIfNotExists
 * and GetDossierLocation together keep the records at one per node and doc pair, deleting
 * duplicates and creating a single replacement. UpdateDeadline and UpdateFlag read under a lock,
 * create or change the record, raise a dossier-modified event and return the previous value.
 */
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class UserDossierLocationHandler : NotificationReceiver
    {
        private readonly GenericHandler<UserDossierLocation> handler;
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog logger = LogManager.GetLogger(typeof(UserDossierLocationHandler));

        private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public UserDossierLocationHandler()
        {
            var relationName = GenericHandler<UserDossierLocation>.GetRelationName(typeof(UserDossierLocation));
            // The logging provider is built with the user that is current when the handler is
            // constructed.
            handler = new GenericHandler<UserDossierLocation>(this, LoggingProviderFactory.Construct(relationName, CurrentUserInfo), null);
        }

        public override void BeforeCreate(object obj)
        {
            base.BeforeCreate(obj);
            var udl = (UserDossierLocation)obj;
            udl.LastUpdatedByUserId = CurrentUserInformation.CurrentUserId;
            var now = DateTime.Now;
            // Milliseconds are dropped, so the stored value matches the whole-second precision
            // used in BeforeUpdate.
            udl.LastUpdated = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }

        // Check if user dossier location has been updated by other users
        public override void BeforeUpdate(object obj, object original)
        {
            base.BeforeUpdate(obj, original);
            var currentUDL = (UserDossierLocation)obj;
            var originalUDL = (UserDossierLocation)original;
            // Both times are cut to whole seconds before comparing: 10:00:05.900 against
            // 10:00:05.100 becomes 10:00:05 on both sides and passes.
            var currentFixed = new DateTime(currentUDL.LastUpdated.Year, currentUDL.LastUpdated.Month, currentUDL.LastUpdated.Day, currentUDL.LastUpdated.Hour, currentUDL.LastUpdated.Minute, currentUDL.LastUpdated.Second);
            var originalFixed = new DateTime(originalUDL.LastUpdated.Year, originalUDL.LastUpdated.Month, originalUDL.LastUpdated.Day, originalUDL.LastUpdated.Hour, originalUDL.LastUpdated.Minute, originalUDL.LastUpdated.Second);

            // An older LastUpdated means the caller edited a copy read before someone else saved,
            // and that person's name goes into the error.
            if (currentFixed < originalFixed)
            {
                var name = "";
                try
                {
                    // If the earlier updater is unknown, the name stays empty and the exception is
                    // still thrown.
                    name = UserHandler.GetUserById(originalUDL.LastUpdatedByUserId).DocTitle;
                }
                catch (UnknownUserException) { /* It is okay */ }
                throw new UpdatedByAnotherUserException(_("{0} has updated this control record before you. Your changes will not be saved.", name));
            }
            var now = DateTime.Now;
            // A check that passes restamps the time and the user for this save.
            currentUDL.LastUpdated = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            currentUDL.LastUpdatedByUserId = CurrentUserInformation.CurrentUserId;
        }

        public UserDossierLocation CreateIfNotExists(long nodeId, int docId)
        {
            return CreateIfNotExists(nodeId, docId, null, null);
        }

        /// <summary>
        /// A first unlocked read returns an existing record at once. Otherwise a NOLOCK count
        /// decides the path: zero creates the record and rereads it. Any other count means a row is
        /// seen, so the record is read again under a lock and created only if it is still missing.
        /// Deadline and flag are used only for a new record.
        /// </summary>
        private UserDossierLocation CreateIfNotExists(long nodeId, int docId, DateTime? deadline, int? flag)
        {
            var userDossierLocation = new UserDossierLocation
            {
                DocId = docId,
                NodeId = nodeId,
                Deadline = deadline,
                Flag = flag
            };

            var dbHandler = new DBHandler();
            var udl = GetDossierLocation(nodeId, docId);
            if (udl != null)
                return udl;

            var count = (int)dbHandler.ExecuteScalar("SELECT count(*) FROM UserDossierLocation WITH (NOLOCK) WHERE  docId = @param1 AND nodeId = @param2", docId, nodeId);

            if (count == 0)
            {
                handler.Create(userDossierLocation);
                userDossierLocation = handler.Read(userDossierLocation);
            }
            else
            {
                udl = GetDossierLocation(nodeId, docId, true);
                if (udl == null)
                {
                    handler.Create(userDossierLocation);
                    userDossierLocation = handler.Read(userDossierLocation);
                }
                else
                {
                    userDossierLocation = udl;
                }
            }
            return userDossierLocation;
        }

        public UserDossierLocation GetDossierLocation(long nodeId, int docId, bool useLock = false)
        {
            var whereClause = "docId = @docId AND nodeId = @nodeId";
            var parameters = new Dictionary<string, object>();
            parameters["@nodeId"] = nodeId;
            parameters["@docId"] = docId;
            var orderByClause = "LastUpdated desc";

            // Reads every match, newest LastUpdated first, so result[0] is the most recently
            // updated duplicate.
            var result = handler.Read(whereClause, parameters, -1, orderByClause, null, null, useLock);

            if (result.Count == 1)
                return result[0];
            if (result.Count == 0)
                return null;
            
            //if we are here, result is > 1 which is a strange error
            logger.ErrorFormat("More than one userdossierlocation for docId {0}, nodeId {1}", docId, nodeId);
            
            //remove the instances to clean up
            var oldInstance = result[0];
            // Deletes every row for the pair. CreateIfNotExists then finds none and creates one
            // record carrying the newest row's deadline and flag.
            handler.Delete(whereClause, parameters);

            //retry with a new not duplicate instance
            var newInstance = CreateIfNotExists(nodeId, docId, oldInstance.Deadline, oldInstance.Flag);
            return newInstance;
        }

        public List<UserDossierLocation> GetAllDossierLocationsForDossier(long nodeId, UserDossierLocationContextType context)
        {
            // None returns an empty list without querying.
            if (context == UserDossierLocationContextType.None)
                return new List<UserDossierLocation>();

            var docTypes = new HashSet<string>();

            // Users and Units add their own doc types. A context of All adds both.
            if(context.HasFlag(UserDossierLocationContextType.Users) || context.HasFlag(UserDossierLocationContextType.All))
                docTypes.Add("'user'");
            if (context.HasFlag(UserDossierLocationContextType.Units) || context.HasFlag(UserDossierLocationContextType.All))
                docTypes.Add("'organization'");

            // Only the fixed quoted literals above are joined into the IN list. The query returns
            // this node's records whose DocId points at a Doc of those types.
            var whereClause = string.Format(@"
        nodeId = @nodeId 
        and exists (select 1 from Doc 
                     where UserDossierLocation.DocId = Doc.id 
                       and docType in ({0}))", string.Join(",", docTypes));
            var parameters = new Dictionary<string, object>();
            parameters["@nodeId"] = nodeId;
            return handler.Read(whereClause, parameters);
        }

        public void DeleteAllLocationsForDossier(long nodeId)
        {
            // Removes the node's records for every party.
            handler.Delete("nodeId = @param1", nodeId);
        }

        public class UpdateDeadlineResult
        {
            public UserDossierLocation NewUserDossierLocation { get; set; }

            public DateTime? OldDeadline { get; set; }
        }

        public UpdateDeadlineResult UpdateDeadline(DateTime? deadline, long nodeId, int docId)
        {
            // A missing record is created holding only the new deadline, so a null OldDeadline
            // means either no earlier deadline or no earlier record.
            UserDossierLocation userDossierLocation = GetDossierLocation(nodeId, docId, true);
            DateTime? oldDeadline = null;
            if (userDossierLocation == null)
            {
                userDossierLocation = new UserDossierLocation();
                userDossierLocation.DocId = docId;
                userDossierLocation.NodeId = nodeId;
                userDossierLocation.Deadline = deadline;
                handler.Create(userDossierLocation);
            }
            else
            {
                oldDeadline = userDossierLocation.Deadline;
                userDossierLocation.Deadline = deadline;
                handler.Update(userDossierLocation);
            }
            // Raised in both branches, after the record is saved.
            PrivaVia.Utility.DomainEvents.Raise(new Dossier.DomainEvents.DossierModifiedDomainEvent(this.CurrentUserInfo, nodeId));
            return new UpdateDeadlineResult() { NewUserDossierLocation = userDossierLocation, OldDeadline = oldDeadline };
        }

        public class UpdateFlagResult
        {
            public UserDossierLocation NewUserDossierLocation { get; set; }

            public int? OldFlag { get; set; }
        }

        public UpdateFlagResult UpdateFlag(int? flag, long nodeId, int docId)
        {
            // Works like UpdateDeadline, but for the flag; a missing record is created holding
            // only the new flag.
            UserDossierLocation userDossierLocation = GetDossierLocation(nodeId, docId, true);
            int? oldFlag = null;
            if (userDossierLocation == null)
            {
                userDossierLocation = new UserDossierLocation();
                userDossierLocation.DocId = docId;
                userDossierLocation.NodeId = nodeId;
                userDossierLocation.Flag = flag;
                handler.Create(userDossierLocation);
            }
            else
            {
                oldFlag = userDossierLocation.Flag;
                userDossierLocation.Flag = flag;
                handler.Update(userDossierLocation);
            }
            PrivaVia.Utility.DomainEvents.Raise(new Dossier.DomainEvents.DossierModifiedDomainEvent(CurrentUserInfo, nodeId));
            return new UpdateFlagResult() { NewUserDossierLocation = userDossierLocation, OldFlag = oldFlag };
        }

        /// <summary>
        /// Combinable bits, with All as a separate bit rather than Users | Units.
        /// </summary>
        [Flags]
        public enum UserDossierLocationContextType
        {
            None = 0,
            Users = 1,
            Units = 2,
            All = 4
        }
    }
}
