/*
 * Manages notes and requisitions attached to case or dossier nodes: reading them with their linked
 * type items, creating them, and updating them under a last-updated version check. A
 * GenericHandler does the row work and is given this object as its notification receiver, whose
 * Before/After overrides check node locks, stamp users and times, clear the per-node cache and
 * raise an update event. Per-node lists are cached and cleared after each create or update on that
 * node, while completability for the current user is recomputed on every read rather than stored.
 * Type links live in the OldRequisitionType table and are written in separate commands after the
 * row itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using PrivaVia.Castle;
using System.Linq;
using PrivaVia.Caching;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.NodeLock;

namespace PrivaVia.Cabinet.Server.Server.OldRequisitions {
    public class OldRequisitionHandler : PrivaVia.Database.Generic.NotificationReceiver {
        public PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService CurrentUserService { 
            // Resolved from the container on every access, so each use looks up the current user
            // again.
            get { return PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>(); } 
        }
        PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

        private Database.Generic.GenericHandler<OldRequisition> handler;
        /// <summary>
        /// Localizes and formats the validation messages thrown by ThrowIfOnClosedCase.
        /// </summary>
        private static PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;
        private Cabinet.Server.Server.Case.CaseHandler CaseHandler;
        private PrivaVia.Cabinet.Server.Server.NodeLock.NodeLockService lockService;
        /// <summary>
        /// Runs once before any static member is used, so the cache exists before the first read or
        /// clear.
        /// </summary>
        static OldRequisitionHandler() {
            SetupCache();
        }

        /// <summary>
        /// Static, so every instance shares one cache named OldRequisitions holding each node's
        /// list under its own key.
        /// </summary>
        static ICache OldRequisitionCache;

        static void SetupCache() {
            var cacheFactory = CacheFactory.GetCacheFactory();
            OldRequisitionCache = cacheFactory.GetCache("OldRequisitions");
        }
        /// <summary>
        /// Example: node 42 gives "OldRequisitions:42"; GetOldRequisitions and ClearCache must
        /// build the same key to hit the same entry.
        /// </summary>
        static string GetCacheKey(long nodeId) {
            return String.Format("OldRequisitions:{0}", nodeId);
        }

        static void ClearCache(long nodeId) {
            OldRequisitionCache.Remove(GetCacheKey(nodeId));
        }
        /// <summary>
        /// Creates an old requisition handler. 
        /// 
        /// </summary>
        public OldRequisitionHandler() {
            // The relation name of OldRequisition names the logging provider, and this object is
            // passed in as the receiver of the Before/After notifications.
            var name = Database.Generic.GenericHandler<OldRequisition>.GetRelationName(typeof(OldRequisition));
            this.handler = new PrivaVia.Database.Generic.GenericHandler<OldRequisition>(this,
                Cabinet.Server.LoggingProvider.LoggingProviderFactory.Construct(name, this.CurrentUserInfo));
            this.CaseHandler = new  Server.Case.CaseHandler();
            this.lockService = new NodeLock.NodeLockService();
        }


        /// <summary>
        /// Refuses creation on a locked node, then stamps creation and last update with the same
        /// second-precision time and the current user as both creator and last updater.
        /// </summary>
        public override void BeforeCreate(object obj) {
            base.BeforeCreate(obj);
            OldRequisition oldRequisition = (OldRequisition)obj;
            lockService.AssertNotLocked(oldRequisition.NodeId);
            oldRequisition.LastUpdated = DateTime.Now;
            // strip milliseconds..
            oldRequisition.LastUpdated = new DateTime(oldRequisition.LastUpdated.Year, oldRequisition.LastUpdated.Month, oldRequisition.LastUpdated.Day, oldRequisition.LastUpdated.Hour, oldRequisition.LastUpdated.Minute, oldRequisition.LastUpdated.Second);
            oldRequisition.CreatedDate = oldRequisition.LastUpdated;
            oldRequisition.LastUpdatedByUserId = oldRequisition.CreatedBy = CurrentUserInformation.CurrentUserId;
            oldRequisition.LastUpdatedByUserName = this.CurrentUserInfo.Username;
        }

        /// <summary>
        /// Stamps the last update like BeforeCreate, but leaves CreatedDate and CreatedBy as they
        /// are.
        /// </summary>
        public override void BeforeUpdate(object obj, object original) {
            base.BeforeUpdate(obj, original);
            OldRequisition oldRequisition = (OldRequisition)obj;
            OldRequisition originalOldRequisition = (OldRequisition)original;
            lockService.AssertNotLocked(oldRequisition.NodeId);
            // A row moved to another node needs both the new and the old node unlocked.
            if (oldRequisition.NodeId != originalOldRequisition.NodeId) {
                lockService.AssertNotLocked(originalOldRequisition.NodeId);
            }
            oldRequisition.LastUpdated = DateTime.Now;
            // strip milliseconds..
            oldRequisition.LastUpdated = new DateTime(oldRequisition.LastUpdated.Year, oldRequisition.LastUpdated.Month, oldRequisition.LastUpdated.Day, oldRequisition.LastUpdated.Hour, oldRequisition.LastUpdated.Minute, oldRequisition.LastUpdated.Second);
            oldRequisition.LastUpdatedByUserId = CurrentUserInformation.CurrentUserId;
            oldRequisition.LastUpdatedByUserName = this.CurrentUserInfo.Username;
            // Only the change from not completed to completed, with null counting as not
            // completed, marks the row seen by the current user and clears ToBeSeenBy; re-saving a
            // row that is already completed leaves the seen fields alone.
            if (!originalOldRequisition.IsCompleted.GetValueOrDefault() && oldRequisition.IsCompleted.GetValueOrDefault()) {
                oldRequisition.SeenDate = System.DateTime.Now;
                oldRequisition.SeenBy = CurrentUserInformation.CurrentUserId;
                oldRequisition.ToBeSeenBy = null;
            }
        }

        public override void AfterCreate(object obj) {
            base.AfterCreate(obj);
            OldRequisition oldRequisition = (OldRequisition) obj;
            // Drops the node's cached list so the next GetOldRequisitions reloads it, including
            // the new row.
            ClearCache(oldRequisition.NodeId);
        }

        public override void AfterUpdate(object obj, object original) {
            base.AfterUpdate(obj, original);
            OldRequisition oldRequisition = (OldRequisition)obj;
            ClearCache(oldRequisition.NodeId);
            // Clears the cache before the event is raised, so handlers reading the node's list
            // through this class see the update.
            PrivaVia.Utility.DomainEvents.Raise(new OldRequisitionUpdatedDomainEvent(this.CurrentUserInfo, oldRequisition));
        }

        public override void AfterRead(object obj) {
            OldRequisition oldRequisition = (OldRequisition)obj;
            // A null read returns before the base hook; otherwise completability is set for the
            // current user first.
            if (oldRequisition == null) return;
            SetCompletableByCurrentUser(oldRequisition);
                base.AfterRead(obj);
        }

        /// <summary>
        /// Sets completability on every row of a read list; a null list skips the base hook.
        /// </summary>
        public override void AfterReadList(object objectList) {
            List<OldRequisition> oldRequisitionList = (List<OldRequisition>)objectList;
            if(oldRequisitionList == null) return;
             foreach (OldRequisition note in oldRequisitionList) {
                 SetCompletableByCurrentUser(note);
             }
            base.AfterReadList(objectList);
        }


        /// <summary>
        /// Loads the active type items linked to the row, ordered by priority, and appends them to
        /// OldRequisitionTypes without clearing it, so each loaded row must pass through here once.
        /// </summary>
        private void AddOldRequisitionTypes(OldRequisition oldRequisition) {
            string sql = @"select EnumTypeItems.* 
                       from EnumTypeItems join OldRequisitionType on OldRequisitionType.enumTypeItemId=EnumTypeItems.id
                      where active=1
                        and OldRequisitionType.oldRequisitionId=@oldRequisitionId
                   order by priority";
            Database.DBHandler handler = new Database.DBHandler();
            SqlCommand cmd = handler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@oldRequisitionId", oldRequisition.Id);
            DataSet ds = handler.SqlQuery(cmd);

            foreach (DataRow dr in ds.Tables[0].Rows) {
                oldRequisition.OldRequisitionTypes.Add(new EnumTypeItem(dr));
            }
        }

        /// <summary>
        /// Reads an old requisition.
        /// </summary>
        /// <param name="oldRequisitionId"></param>
        public OldRequisition Read(long oldRequisitionId, bool useLock) {
            // Only the id is set for the lookup; a null result skips type loading and is returned
            // as is.
            OldRequisition oldRequisition = new OldRequisition();
            oldRequisition.Id = oldRequisitionId;
            oldRequisition = handler.Read(oldRequisition, useLock, true);

            if (oldRequisition != null)
                AddOldRequisitionTypes(oldRequisition);

            return oldRequisition;
        }

        /// <summary>
        /// Checks in order: not a requisition, already completed, then the unit rule if enabled.
        /// Example: with the setting on, an uncompleted requisition read by a user whose
        /// organization differs from CreatedByUnit gets false with the unit reason. The true
        /// branches leave the reason untouched.
        /// </summary>
        void SetCompletableByCurrentUser(OldRequisition note) {
            if (!note.IsRequisition.GetValueOrDefault()) {
                note.IsCompletableByCurrentUser = false;
                note.IsCompletableByCurrentUserReason = "The note can not be completed because it is not a requisition";
            } else if (note.IsCompleted.GetValueOrDefault()) {
                note.IsCompletableByCurrentUser = false;
                note.IsCompletableByCurrentUserReason = "The requisition can not be completed because it is already completed";
            } else if (OnlySameUnitWorkersCanCompleteRequisitions()) {
                if (CurrentUserIsSameUnitAsCreator(note)) {
                    note.IsCompletableByCurrentUser = true;
                }
                else {
                    note.IsCompletableByCurrentUser = false;
                    note.IsCompletableByCurrentUserReason = "The requisition can not be completed because only employees in same unit as the creator can complete the requisition";
                }
            } else {
                note.IsCompletableByCurrentUser = true;
            }
        }

        private bool CurrentUserIsSameUnitAsCreator(OldRequisition note) {
            // A user with no organization never matches.
            return (this.CurrentUserInfo.OrganizationId.HasValue && this.CurrentUserInfo.OrganizationId.Value == note.CreatedByUnit);
        }

        private bool OnlySameUnitWorkersCanCompleteRequisitions() {
            // A missing setting means false; otherwise bool.Parse accepts true or false in any
            // letter case and throws FormatException for any other text. The setting is read again
            // for each row.
            if (ConfigurationManager.AppSettings["OnlySameUnitWorkersCanCompleteRequisitions"] == null) return false;
            return bool.Parse(ConfigurationManager.AppSettings["OnlySameUnitWorkersCanCompleteRequisitions"]);
        }

        /// <summary>
        /// Gets all old requisitions.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public List<OldRequisition> GetOldRequisitions(long nodeId) {
            // On a miss, the factory loads every row for the node and their types and stores them
            // under the node key with a 30-minute timespan.
            var list = OldRequisitionCache.Get(GetCacheKey(nodeId), TimeSpan.FromMinutes(30), () => {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args["@nodeId"] = nodeId;
                var result = new Utility.CloneableList<OldRequisition>( this.handler.Read("nodeId = @nodeId", args));
                foreach (OldRequisition note in result) {
                    AddOldRequisitionTypes(note);
                }
                return result;
            });
            // The cached items are shared by all readers, so each reader gets copies to compute
            // its own completability on.
            list = (Utility.CloneableList<OldRequisition>)list.Clone();
            foreach (OldRequisition note in list) {
                // Cleared first because the true branches of SetCompletableByCurrentUser set no
                // reason, so a reason copied from an earlier evaluation would otherwise survive
                // next to true.
                note.IsCompletableByCurrentUserReason = null;
                SetCompletableByCurrentUser(note);
            }
            return list;
            
        }

        /// <summary>
        /// Reads all the old requisitions from the database
        /// </summary>
        /// <param name="whereClause">Added to the WHERE part of the select-statement.
        /// Do not add "and "</param>
        /// <returns></returns>
        public List<OldRequisition> GetAllOldRequisitions(string whereClause) {
            Dictionary<string, object> args = new Dictionary<string, object>();
            // The 1 = 1 prefix lets the clause be joined with and, or be left off: null reads
            // every row, and "isRequisition = 1" gives " 1 = 1  and isRequisition = 1". args is
            // empty, so the clause cannot use @-parameters, and this path bypasses the cache.
            List<OldRequisition> rq = this.handler.Read(" 1 = 1 " + (whereClause != null ? " and " + whereClause : " "), args);

            foreach (OldRequisition note in rq)
                AddOldRequisitionTypes(note);

            return rq;
        }

        /// <summary>
        /// Gets the requisition for in an electronic dossier
        /// </summary>
        /// <param name="dossierNodeId"></param>
        /// <returns></returns>
        public OldRequisition GetOldRequisitionForDossier(long dossierNodeId) {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["@dossierNodeId"] = dossierNodeId;
            // Only the first requisition found for the node is returned with its types; further
            // matches are ignored, and none yields null.
            List<OldRequisition> oldRequisitions = this.handler.Read("nodeId = @dossierNodeId and isRequisition = 1", args);
            if (oldRequisitions.Count > 0) {
                AddOldRequisitionTypes(oldRequisitions[0]);

                return oldRequisitions[0];
            } else {
                return null;
            }
        }

        

        /// <summary>
        /// Throws a plain Exception, not a validation error, when the case cannot be read.
        /// </summary>
        F2Case GetCaseOrThrow(long caseNodeId) {
            F2Case oldCase = this.CaseHandler.Read(caseNodeId, false);
            if (oldCase == null) throw new Exception($"Unable to read case with nodeId {caseNodeId}");
                return oldCase;
        }
        F2Dossier GetDossierOrThrow(long dossierNodeId) {
                Server.F2.F2DossierHandler h = new Server.F2.F2DossierHandler();
                F2Dossier d = h.Read(dossierNodeId, false);
                if (d == null) throw new Exception($"Unable to find dossier with nodeId {dossierNodeId}");
                return d;
        }

        /// <summary>
        /// Only case and dossier nodes are checked, and other node types pass. A closed case blocks
        /// creation only when case status semantics are Full.
        /// </summary>
        void ThrowIfOnClosedCase(long nodeId) {
            var nodeType = NodeHandler.ReadNodeType(nodeId);
            if (nodeType == NodeTypes.EsdhCase) {
                var oldCase =  GetCaseOrThrow(nodeId);
                if (Case.CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full && oldCase.Status == CaseBase.CaseStatus.Closed)
                    throw new PrivaVia.ErrorHandling.ValidationException(_("An endorsement cannot be created on the case {0}, because it is closed.", oldCase.F2CaseNumber));
            } else if (nodeType == NodeTypes.EsdhDossier) {
                var dossier = GetDossierOrThrow(nodeId);
                // A dossier with a case number is checked against its parent case, read by
                // parentId.
                if (dossier.F2CaseNumber != null) {
                    var oldCase = this.CaseHandler.Read(dossier.parentId, false);
                    if (Case.CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full && oldCase.Status == CaseBase.CaseStatus.Closed)
                        throw new PrivaVia.ErrorHandling.ValidationException(_("A dossiernote cannot be created on the dossier '{0}', because it belongs to the case {1} which is closed.", dossier.Title,  oldCase.F2CaseNumber));
                }
            }
        }

        /// <summary>
        /// Copies the input, sets the receiver as the one to see it, creates the row and takes its
        /// new id, inserts one type link per item in the caller's list, then re-reads the row so
        /// the result carries the values stamped in BeforeCreate.
        /// </summary>
        OldRequisition InternalCreate(OldRequisition oldRequisition, bool skipValidation) {
            if (oldRequisition == null)
                throw new ArgumentNullException("oldRequisition");
            if(!skipValidation) 
                ThrowIfOnClosedCase(oldRequisition.NodeId);

            OldRequisition or = new OldRequisition(oldRequisition); 
            or.ToBeSeenBy = or.ReceiverId;
            or.Id = (long)handler.Create(or);

            Database.DBHandler dbHandler = new PrivaVia.Database.DBHandler();

            foreach (EnumTypeItem ot in oldRequisition.OldRequisitionTypes) {
                string sql = "insert into OldRequisitionType(oldRequisitionId, enumTypeItemId) values (@oldRequisitionId, @enumTypeItemId)";
                SqlCommand cmd = dbHandler.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@oldRequisitionId", or.Id);
                cmd.Parameters.AddWithValue("@enumTypeItemId", ot.Id);
                dbHandler.ExecuteNonQuery(cmd);
            }

            or = this.handler.Read(or, false, true);
            return or;
        }

        public OldRequisition Create(OldRequisition oldRequisition) {
            return InternalCreate(oldRequisition, false);
        }

        // Used when copying dossiers..
        internal void InternalCopyWithoutValidation(long newNodeId, OldRequisition oldRequisition) {
            oldRequisition.NodeId = newNodeId;
            InternalCreate(oldRequisition, true);
        } 

        public OldRequisitionVersionCheck UpdateOldRequisition(OldRequisition oldRequisition, DateTime lastUpdated) {
            OldRequisitionVersionCheck ovc = OldRequisitionVersionCheck.OK;
            OldRequisition nonUpdatedOldRequisition = new OldRequisition();
            handler.Read(nonUpdatedOldRequisition, oldRequisition.Id, true, true);
            if (nonUpdatedOldRequisition == null) {
                ovc = OldRequisitionVersionCheck.Deleted;
            } else {
                // Optimistic version check: when the stored time is newer than the caller's, e.g.
                // stored 10:15:31 against 10:15:30, nothing is written and NewerDossierExists is
                // returned. Equal times pass.
                if (lastUpdated < nonUpdatedOldRequisition.LastUpdated) {
                    ovc = OldRequisitionVersionCheck.NewerDossierExists;
                } else {
                    // After the row update, all type links are deleted and the caller's list
                    // re-inserted, so the stored links match it exactly and an empty list removes
                    // them all.
                    handler.Update(oldRequisition);
                    Database.DBHandler dbHandler = new PrivaVia.Database.DBHandler();
                    string sql = "delete from OldRequisitionType where OldRequisitionType.oldRequisitionId=@oldRequisitionId";
                    SqlCommand cmd = dbHandler.BuildCommand(sql);
                    cmd.Parameters.AddWithValue("@oldRequisitionId", oldRequisition.Id);
                    dbHandler.ExecuteNonQuery(cmd);
                    foreach (EnumTypeItem ot in oldRequisition.OldRequisitionTypes) {
                        sql = "insert into OldRequisitionType(oldRequisitionId, enumTypeItemId) values (@oldRequisitionId, @enumTypeItemId)";
                        cmd = dbHandler.BuildCommand(sql);
                        cmd.Parameters.AddWithValue("@oldRequisitionId", oldRequisition.Id);
                        cmd.Parameters.AddWithValue("@enumTypeItemId", ot.Id); 
                        dbHandler.ExecuteNonQuery(cmd);
                    }
                }
            }
            return ovc;
        }

        public OldRequisitionVersionCheck UpdateOldRequisitionDeadline(OldRequisition oldRequisition, DateTime lastUpdated) {
            OldRequisitionVersionCheck ovc = OldRequisitionVersionCheck.OK;
            OldRequisition nonUpdatedOldRequisition = new OldRequisition();
            handler.Read(nonUpdatedOldRequisition, oldRequisition.Id, true, true);
            if (nonUpdatedOldRequisition == null) {
                ovc = OldRequisitionVersionCheck.Deleted;
            }
            else {
                if (lastUpdated < nonUpdatedOldRequisition.LastUpdated) {
                    ovc = OldRequisitionVersionCheck.NewerDossierExists;
                }
                else {
                    int currentUserId = CurrentUserInformation.CurrentUserId;
                    // After the version check, a completed requisition gives AlreadyCompleted and
                    // a user outside the creator's unit gives NoAccess, in both cases without
                    // writing.
                    if (nonUpdatedOldRequisition.IsCompleted.GetValueOrDefault())
                        return OldRequisitionVersionCheck.AlreadyCompleted;
                    if (!CurrentUserIsSameUnitAsCreator(nonUpdatedOldRequisition))
                        return OldRequisitionVersionCheck.NoAccess;
                    // Only the deadline is taken from the argument; every other field is saved as
                    // stored.
                    nonUpdatedOldRequisition.DeadLine = oldRequisition.DeadLine;
                    handler.Update(nonUpdatedOldRequisition);
                }
            }
            return ovc;
        }

        /// <summary>
        /// Same version check as UpdateOldRequisition, but the type links are left as they are.
        /// </summary>
        public OldRequisitionVersionCheck UpdateRequisition(OldRequisition oldRequisition, DateTime lastUpdated) {
            OldRequisitionVersionCheck ovc = OldRequisitionVersionCheck.OK;
            OldRequisition nonUpdatedOldRequisition = new OldRequisition();
            handler.Read(nonUpdatedOldRequisition, oldRequisition.Id, true, true);
            if (nonUpdatedOldRequisition == null) {
                ovc = OldRequisitionVersionCheck.Deleted;
            } else {
                if (lastUpdated < nonUpdatedOldRequisition.LastUpdated) {
                    ovc = OldRequisitionVersionCheck.NewerDossierExists;
                } else {
                    handler.Update(oldRequisition);
                }
            }
            return ovc;
        }

        public OldRequisitionVersionCheck SetSeen(long oldRequisitionId, bool isCompleted, DateTime lastUpdated) {
            OldRequisitionVersionCheck ovc = OldRequisitionVersionCheck.OK;
            OldRequisition nonUpdatedOldRequisition = new OldRequisition();
            nonUpdatedOldRequisition.Id = oldRequisitionId;
            nonUpdatedOldRequisition = handler.Read(nonUpdatedOldRequisition, true, true);
            if (nonUpdatedOldRequisition != null) {
                // Passing false never un-completes a row.
                if (isCompleted) {
                    nonUpdatedOldRequisition.IsCompleted = true;
                }
                // The seen fields are set on the loaded row before the version check, but they are
                // saved only when it passes.
                nonUpdatedOldRequisition.SeenDate = System.DateTime.Now;
                nonUpdatedOldRequisition.SeenBy = CurrentUserInformation.CurrentUserId;
                nonUpdatedOldRequisition.ToBeSeenBy = null;
                if (lastUpdated < nonUpdatedOldRequisition.LastUpdated) {
                    ovc = OldRequisitionVersionCheck.NewerDossierExists;
                } else {
                    handler.Update(nonUpdatedOldRequisition);
                }
            } else {
                ovc = OldRequisitionVersionCheck.Deleted;
            }
            return ovc;
        }

        public bool HasUnseenEndorsements(long nodeId) {
            // Reads through the per-node cache. Any row without SeenDate counts as unseen, and a
            // node with no rows gives false.
            List<OldRequisition> oldRequisitions = GetOldRequisitions(nodeId);
            bool unseen = false;
            foreach (OldRequisition oldRequisition in oldRequisitions) {
                if (!oldRequisition.SeenDate.HasValue) {
                    unseen = true;
                    break;
                }
            }
            return unseen;
        }
    }

    /// <summary>
    /// Raised from AfterUpdate with the current user and the updated row.
    /// </summary>
    public class OldRequisitionUpdatedDomainEvent : PrivaVia.Cabinet.Server.DomainEvents.F2ObjectDomainEventBase<OldRequisition> {
        public OldRequisitionUpdatedDomainEvent(EsdhUserInfo uinf, OldRequisition oldRequisition) : base(uinf, oldRequisition) {
        }
    }
}
