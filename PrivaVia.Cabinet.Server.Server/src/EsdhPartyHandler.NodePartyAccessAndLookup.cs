/*
 * Updates, grants and removes access on, deactivates and looks up the nodeParty rows that link
 * parties to a dossier or case node. The general update and the dossier and case deactivations
 * first check the node lock when the party type requires it. They then write with parameterised
 * SQL, clear the node's party cache and, if the caller's UpdateDossierNodeAccesAction asks for it,
 * have AccessHandler recompute node access. The read, write and document-write flags are never set
 * by the general UPDATE; they change only through small one-column statements, so the update
 * method compares old and new flags to pick which one to run. Lookups load all parties of a node
 * once into a transaction cache and filter by party type in memory; single-party lookups return
 * null on none and throw on more than one.
 */
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.CPR;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static PrivaVia.Product.F2.Common.EsdhUserInfo;

namespace PrivaVia.Cabinet.Server.Server
{
    public static partial class EsdhPartyHandler
    {
        // This class may be used to update nodeParty from the EsdhCabinet Server

        private static void InternalUpdateNodeParty(F2Dossier dossier, EsdhParty party, UserInfo userinfo, bool allowChangesToWriteAccess = false, bool allowChangesToReadAccess = false)
        {
            // A CVR/CPR that fails IsValidCprNumber ends the update before any lock check or
            // database access, with a ValidationException that lists the accepted formats.
            if (!CPRCVRUtility.IsValidCprNumber(party.CVRCPR)) throw new ValidationException(party + ": " + _("Invalid CPR/CVR format\nValid formats\n{0}", CPRCVRUtility.CprCvrFormatTitle));

            // The number is normalised before both the Equals check and the @CVRCPR parameter, so
            // both use the hyphen-free form.
            party.CVRCPR = CPRUtility.StripCPRHyphen(party.CVRCPR);   // fjern evt bindesreg
            // Only party types for which EnforceNodeLock returns true are subject to the lock, and
            // the check runs before the stored row is read or anything is written.
            if (EnforceNodeLock(party.Type))
                lockService.AssertNotLocked(dossier.NodeId);

            // oldParty stays null when the incoming party has no Id. Otherwise it is the baseline
            // for the unchanged check, the DossierReadDate choice, the access-flag comparison and
            // the log entry.
            EsdhParty oldParty = null;
            if (party.Id.HasValue)
                oldParty = GetNodeParty(party.Id.Value, userinfo);
            // When the stored row equals the incoming party, nothing is written, no cache is
            // cleared and nothing is logged.
            if (party.Equals(oldParty)) // Ingen ændringer
                return;

            // Once the stored row has a DocId, an update carrying a different one, including null,
            // is rejected before the row is touched; a row without a DocId may receive one.
            if (oldParty.DocId != null && party.DocId != oldParty.DocId)
                throw new System.Exception("DocId cannot be changed in an update of a nodeparty");

            // update dossierReadDate if DossierRead is marked now
            if (!(oldParty?.DossierRead ?? false) && (party.DossierRead ?? false))
                party.DossierReadDate = DateTime.Now;
            else if (!(party.DossierRead ?? false))
                party.DossierReadDate = null;
            else
                party.DossierReadDate = oldParty?.DossierReadDate;


            string sql;

            // The statement writes every descriptive column, including the dossierReadDate settled
            // just above. That date is set to now when DossierRead goes from false to true,
            // cleared when DossierRead is false or null, and otherwise kept from the stored row.
            // It never sets readAccessToNode, writeAccessToNode or documentWriteAccess; those
            // change only through the dedicated statements further down.
            sql = @"UPDATE [nodeParty]
                         SET [name] = @name,
                            [docId] = @docId,
                            [isOrganization] = @isOrganization,
                            [organizationTitle] = @organizationTitle,
                            [organizationType] = @organizationType,
                            [role] = @role, 
                            [addressCo] = @addressCo, 
                            [addressRoadName] = @addressRoadName, 
                            [addressHouseNumber] = @addressHouseNumber,
                            [addressHouseLetter] = @addressHouseLetter,
                            [addressFloor] = @addressFloor,
                            [addressDoor] = @addressDoor,
                            [address1] = @address1,
                            [address2] = @address2,
                            [countryCode] = @countryCode,
                            [postalCode] = @postalCode,
                            [city] = @city,
                            [postageGroup] = @postageGroup,
                            [phone] = @phone,
                            [mobilePhone] = @mobilePhone,
                            [local] = @local,
                            [privatePhone] = @privatePhone,
                            [telefax] = @telefax,
                            [eMail] = @eMail,
                            [web] = @web,
                            [isSender] = @isSender,
                            [isReceiver] = @isReceiver,
                            [contactperson] = @contactPerson,
                            [partyType] = @partyType,
                            [dossierRead] = @dossierRead,
                            [status] = @status,
                            [deadline] = @deadline,
                            [membershipId] = @membershipId,
                            [dossierReadByUserOrg] = @dossierReadByUserOrg,
                            [matchesNodeParty] = @matchesNodeParty,
                            [sentByEmailAdress] = @sentByEmailAdress,
                            [sentByName] = @sentByName,
                            [dossierReadDate] = @dossierReadDate,
                            [addedToInboxDate] = @addedToInboxDate,
                            [updatedByDocId] = @updatedByDocId,
                            [updatedByName] = @updatedByName,
                            [CVRCPR] = @CVRCPR,
                            [CVR_P] = @CVR_P,
                            [FromDistributionListId] = @FromDistributionListId,
                            [dossierPartyTypeId] = @DossierPartyTypeId,
                            [ProtectedAddress] = @ProtectedAddress
                       WHERE Id= @Id";


            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);

            // The WHERE clause matches on this Id alone; the other parameters the statement names
            // are expected from BuildSqlParameterForInsertUpdate.
            cmd.Parameters.AddWithValue("@Id", party.Id);
            BuildSqlParameterForInsertUpdate(cmd, party, true);
            dbHandler.ExecuteNonQuery(cmd);

            // Lookups in this class are served from a transaction cache keyed by node id, so this
            // dossier's cached parties are cleared right after the row changes.
            ClearCache(dossier.NodeId);

            // Write flags change only when the caller allows it and the dossier CanEdit. Each flag
            // is compared with the stored row, and only a real transition runs a statement. For
            // example, an old WriteAccessToNode of true and a new one of false runs
            // RemoveWriteAccessToNode, while true and true runs nothing.
            if (allowChangesToWriteAccess && dossier.CanEdit())
            {
                if (oldParty.WriteAccessToNode && !party.WriteAccessToNode)
                    RemoveWriteAccessToNode(party);
                else if (!oldParty.WriteAccessToNode && party.WriteAccessToNode)
                    GiveWriteAccessToNode(party);

                if (oldParty.DocumentWriteAccess && !party.DocumentWriteAccess)
                    RemoveDocumentWriteAccess(party);
                else if (!oldParty.DocumentWriteAccess && party.DocumentWriteAccess)
                    GiveDocumentWriteAccess(party);
            }
            else
            {
                // When write changes are not allowed, the requested flags are dropped and the
                // stored ones copied back, so the party object that reaches the log matches the
                // database.
                party.WriteAccessToNode = oldParty.WriteAccessToNode;
                party.DocumentWriteAccess = oldParty.DocumentWriteAccess;
            }

            // Read access follows the same transition rule but depends only on the caller's flag,
            // not on CanEdit.
            if (allowChangesToReadAccess)
            {
                if (oldParty.ReadAccessToNode && !party.ReadAccessToNode)
                    RemoveReadAccessToNode(party);
                else if (!oldParty.ReadAccessToNode && party.ReadAccessToNode)
                    GiveReadAccessToNode(party);
            }
            else
            {
                // As with write access, the stored read flag overrides the requested one when
                // changes are not allowed.
                party.ReadAccessToNode = oldParty.ReadAccessToNode;
            }

            // The log receives both the new and the previous party so the entry can describe the
            // change.
            WriteNodePartyUpdatedToLog(dossier.NodeId, party, oldParty, userinfo);
        }

        /// <summary>
        /// Give read access to a single post. 
        /// </summary>
        private static void GiveReadAccessToNode(long nodePartyId, UserInfo uinf)
        {
            // Loads the party by id and delegates; a null result would be ignored by the
            // overload's guard.
            EsdhPartyWithId nodeParty = GetNodePartyWithId(nodePartyId);
            GiveReadAccessToNode(nodeParty);
        }

        /// <summary>
        /// Give read access to a single post. 
        /// </summary>
        private static void GiveReadAccessToNode(EsdhPartyWithId nodeParty)
        {
            // A party without an Id has no row yet, so null or unsaved parties are silently
            // skipped instead of running a statement that matches nothing.
            if (nodeParty != null && nodeParty.Id.HasValue)
            {
                string sql = "UPDATE nodeParty SET readAccessToNode = 1 WHERE id = @id";
                DBHandler dbh = new DBHandler();
                SqlCommand cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@id", nodeParty.Id.Value);
                dbh.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Remove read access to a single post. This method is only called from EsdhPartyHandler.
        /// </summary>
        private static void RemoveReadAccessToNode(EsdhPartyWithId nodeParty)
        {
            // Only this row's column is set; any recomputation of node access is left to the
            // caller.
            if (nodeParty != null && nodeParty.Id.HasValue)
            {
                string sql = "UPDATE nodeParty SET readAccessToNode = 0 WHERE id = @id";
                DBHandler dbh = new DBHandler();
                SqlCommand cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@id", nodeParty.Id.Value);
                dbh.ExecuteNonQuery(cmd);
            }
        }

        private static void RemoveReadAccessToNodeForDeactivatedParties(long dossierNodeId)
        {
            // Whole-dossier variant: only inactive rows that still have read access are changed,
            // so active parties and rows already cleared are left as they are.
            string sql = "UPDATE nodeParty SET readAccessToNode = 0 WHERE NodeId = @dossierNodeId AND Active=0 AND readAccessToNode = 1";
            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            dbh.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Give read access to all parties in parameter. 
        /// </summary>
        public static void GiveReadAccessToParties(IEnumerable<EsdhPartyWithId> parties)
        {
            // Each party gets its own UPDATE statement; null entries or entries without an Id are
            // skipped by GiveReadAccessToNode.
            foreach (var party in parties)
            {
                GiveReadAccessToNode(party);
            }
        }

        /// <summary>
        /// Give read access to sender and all receivers. 
        /// </summary>
        public static void GiveReadAccessToSenderAndReceivers(long dossierNodeId, UserInfo uinf)
        {
            // The sender is a single party, hence Add rather than AddRange; a null sender would be
            // skipped by the guard in GiveReadAccessToNode. Receivers, CC and BCC are added as
            // whole lists.
            List<EsdhPartyWithId> parties = new List<EsdhPartyWithId>();
            parties.Add(GetSenderWithId(dossierNodeId));
            parties.AddRange(GetReceiversWithId(dossierNodeId));
            parties.AddRange(GetCCListWithId(dossierNodeId));
            parties.AddRange(GetBccListWithId(dossierNodeId));

            GiveReadAccessToParties(parties);
        }

        /// <summary>
        /// Sets only writeAccessToNode; documentWriteAccess is a separate column with its own give
        /// and remove methods.
        /// </summary>
        private static void GiveWriteAccessToNode(EsdhPartyWithId nodeParty)
        {
            if (nodeParty != null && nodeParty.Id.HasValue)
            {
                string sql = "UPDATE nodeParty SET writeAccessToNode = 1 WHERE id = @id";
                DBHandler dbh = new DBHandler();
                SqlCommand cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@id", nodeParty.Id.Value);
                dbh.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Counterpart to the node write flag: changes only documentWriteAccess for the row.
        /// </summary>
        private static void GiveDocumentWriteAccess(EsdhPartyWithId nodeParty)
        {
            if (nodeParty != null && nodeParty.Id.HasValue)
            {
                string sql = "UPDATE nodeParty SET documentWriteAccess = 1 WHERE id = @id";
                DBHandler dbh = new DBHandler();
                SqlCommand cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@id", nodeParty.Id.Value);
                dbh.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Remove write access to a single post. This method is only called from EsdhPartyHandler.
        /// </summary>
        private static void RemoveWriteAccessToNode(EsdhPartyWithId nodeParty)
        {
            // Clears only writeAccessToNode and leaves documentWriteAccess and read access
            // unchanged.
            if (nodeParty != null && nodeParty.Id.HasValue)
            {
                string sql = "UPDATE nodeParty SET writeAccessToNode = 0 WHERE id = @id";
                DBHandler dbh = new DBHandler();
                SqlCommand cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@id", nodeParty.Id.Value);
                dbh.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Clears only documentWriteAccess; InternalUpdateNodeParty and the chat-participant sweep
        /// below both call this.
        /// </summary>
        private static void RemoveDocumentWriteAccess(EsdhPartyWithId nodeParty)
        {
            if (nodeParty != null && nodeParty.Id.HasValue)
            {
                string sql = "UPDATE nodeParty SET documentWriteAccess = 0 WHERE id = @id";
                DBHandler dbh = new DBHandler();
                SqlCommand cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@id", nodeParty.Id.Value);
                dbh.ExecuteNonQuery(cmd);
            }
        }

        public static void RemoveWriteAccessForAllChatParticipants(long dossierNodeId, UpdateDossierNodeAccesAction updateDossierNodeAccesAction)
        {
            // Only documentWriteAccess is cleared for each chat participant; node write and read
            // access stay. Node access is recomputed once after the loop, and only when the caller
            // asks for it, so batch callers can postpone it.
            List<EsdhPartyWithId> parties = GetChatParticipantsWithId(dossierNodeId);
            foreach (var party in parties)
            {
                RemoveDocumentWriteAccess(party);
            }
            if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccess(dossierNodeId);
        }


        /// <summary>
        /// Deactivate a nodeparty of any type
        /// </summary>
        private static void DeactivateDossierNodeParty(F2Dossier dossier, EsdhPartyWithId party, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, UserInfo uinf)
        {
            // Check that the nodeLock is not in place (no point in checking if NodeId is null)
            if (party.NodeId.HasValue && EnforceNodeLock(party.Type))
                lockService.AssertNotLocked(party.NodeId.Value);

            // Node info belonging to the party is deleted under an EsdhUserInfo built from uinf
            // and the role-privilege check, before the row itself is deactivated.
            CurrentUser.Session.Impersonate(new EsdhUserInfo(uinf, RolePrivilegeHandler.HasPrivilege), _ => new F2NodeInfoHandler().DeleteNodeInfoForParty(party, null));

            // Besides the party's own row, every row whose matchesNodeParty points to it is
            // deactivated as well. Read access is cleared too only when the dossier's AccessType
            // is All; for any other access type the statement sets just active, writeAccessToNode
            // and DocumentWriteAccess to 0, and read access remains.
            string sql = @"UPDATE nodeParty SET active = 0, writeAccessToNode = 0, DocumentWriteAccess = 0" + (dossier.AccessType == F2Dossier.AccessTypes.All ? ", ReadAccessToNode = 0" : "") + @"
                      WHERE id = @id OR matchesNodeParty = @id";
            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@id", party.Id);
            dbh.ExecuteNonQuery(cmd);

            // Cleared after the write so later lookups for this node reload the deactivated state.
            ClearCache(party.NodeId);

            // Node access is recomputed here only when the caller requests it, after the flags are
            // already cleared in the database.
            if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccess(party.NodeId.Value);

            // The deletion is logged only when the party is tied to a node.
            if (party.NodeId.HasValue)
                LogDB.WriteDeleteDossierParty(uinf, party.NodeId.Value, party);
        }

        /// <summary>
        /// Deactivate caseParty with nodeId. This method is only called from EsdhPartyHandler.
        /// </summary>
        private static void DeactivateDossierNodePartyForChat(EsdhPartyWithId party, UpdateDossierNodeAccesAction updateDossierNodeAccesAction)
        {
            // Both requirements are checked before any SQL runs: the party must be non-null and of
            // type ChatParticipant.
            Condition.Requires(party).IsNotNull();
            Condition.Requires(party.Type == PartyType.ChatParticipant).IsTrue();

            // Unlike the dossier variant, this clears all four flags unconditionally and changes
            // only the party's own row, with no lock check, node-info cleanup or log entry.
            string sql = @"UPDATE nodeParty SET active = 0,readAccessToNode = 0, writeAccessToNode = 0, DocumentWriteAccess = 0 WHERE id = @id";
            DBHandler dbh = new();
            SqlCommand cmd = dbh.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@id", party.Id);
            cmd.ExecuteNonQuery();

            ClearCache(party.NodeId);

            if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccess(party.NodeId.Value);
        }

        /// <summary>
        /// Deactivate a nodeparty of any type
        /// </summary>
        private static void DeactivateCaseNodeParty(EsdhPartyWithId party, UserInfo uinf)
        {
            // Check that the nodeLock is not in place (no point in checking if NodeId is null)
            if (party.NodeId.HasValue && EnforceNodeLock(party.Type))
                lockService.AssertNotLocked(party.NodeId.Value);

            // Case parties keep readAccessToNode when deactivated; matching rows are deactivated
            // along with the party, and no node-access recomputation follows.
            string sql = @"UPDATE nodeParty SET active = 0, writeAccessToNode = 0, DocumentWriteAccess = 0
                      WHERE id = @id OR matchesNodeParty = @id";
            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@id", party.Id);
            dbh.ExecuteNonQuery(cmd);

            ClearCache(party.NodeId);

            if (party.NodeId.HasValue)
                LogDB.WriteDeleteCaseParty(uinf, party.NodeId.Value, party);
        }

        /// <summary>
        /// Get list of EsdhParty with PartyType
        /// </summary>
        public static List<EsdhParty> GetNodePartiesByPartyType(long nodeId, HashSet<PartyType> partyTypes, UserInfo userInfo)
            => GetNodePartiesHelper(nodeId, partyTypes, userInfo);
        #region helper
        /// <summary>
        /// Single-party lookup over the cached list that excludes distribution-list parties: zero
        /// matches gives null, one gives that party, and two or more throw.
        /// </summary>
        private static EsdhParty GetNodePartyHelper(long dossierNodeId, PartyType partyType, UserInfo userinfo)
        {
            List<EsdhParty> parties = GetNodePartiesHelper(dossierNodeId, partyType, userinfo, true);
            if (parties.Count == 0)
                return null;
            else if (parties.Count == 1)
                return parties[0];
            else throw new Exception("Found more than one nodeparty of type " + partyType.ToString());
        }

        /// <summary>
        /// Same rule as GetNodePartyHelper, over the Id-shaped party list.
        /// </summary>
        private static EsdhPartyWithId GetNodePartyWithIdHelper(long dossierNodeId, PartyType partyType)
        {
            List<EsdhPartyWithId> parties = GetNodePartiesWithIdHelper(dossierNodeId, partyType, true);
            if (parties.Count == 0)
                return null;
            else if (parties.Count == 1)
                return parties[0];
            else throw new Exception("Found more than one nodeparty of type " + partyType.ToString());
        }

        /// <summary>
        /// Same rule as GetNodePartyHelper, over the access-shaped party list.
        /// </summary>
        private static EsdhPartyWithAccess GetNodePartyWithAccessHelper(long dossierNodeId, PartyType partyType)
        {
            List<EsdhPartyWithAccess> parties = GetNodePartiesWithAccessHelper(dossierNodeId, partyType, true);
            if (parties.Count == 0)
                return null;
            else if (parties.Count == 1)
                return parties[0];
            else throw new Exception("Found more than one nodeparty of type " + partyType.ToString());
        }

        private static EsdhParty GetNodePartyHelper(long dossierNodeId, PartyType partyType, string where, Dictionary<string, object> parameters, UserInfo userinfo)
        {
            // A dictionary supplied by the caller is reused, so @partyType is also added to the
            // caller's own dictionary.
            Dictionary<string, object> parameters_ = parameters ?? new Dictionary<string, object>();
            parameters_["@partyType"] = partyType;
            // The extra condition is appended with AND. For example, a where of "x = @x" gives
            // "nodeParty.partyType = @partyType AND x = @x"; a null where filters by type only.
            var where_ = @"nodeParty.partyType = @partyType";
            if (where != null)
                where_ += @" AND " + where;
            // This calls the six-argument GetNodeParties directly instead of the cached per-node
            // overload, and applies the same zero, one or many rule to the filtered result.
            List<EsdhParty> parties = GetNodeParties(dossierNodeId, true, where_, parameters_, userinfo, true);
            if (parties.Count == 0)
                return null;
            else if (parties.Count == 1)
                return parties[0];
            else throw new Exception("Found more than one nodeparty of type " + partyType.ToString());
        }

        private static EsdhPartyWithId GetNodePartyWithIdHelper(long dossierNodeId, PartyType partyType, string where, Dictionary<string, object> parameters)
        {
            // As in the EsdhParty variant, the caller's dictionary, if any, receives @partyType.
            Dictionary<string, object> parameters_ = parameters ?? new Dictionary<string, object>();
            parameters_["@partyType"] = partyType;
            string where_ = @"nodeParty.partyType = @partyType";
            if (where != null)
                where_ += @" AND " + where;
            // Goes straight to the four-argument GetNodePartiesWithId with the combined where
            // clause, passing true for excludeFromDistributionList.
            List<EsdhPartyWithId> parties = GetNodePartiesWithId(dossierNodeId, where_, parameters_, true);
            if (parties.Count == 0)
                return null;
            else if (parties.Count == 1)
                return parties[0];
            else throw new Exception("Found more than one nodeparty of type " + partyType.ToString());
        }

        /// <summary>
        /// Get all EsdhParties for this dossier
        /// </summary>
        /// <param name="excludeFromDistributionList">If true, party info from a party can be shared across distribution list and CPR. The purpose is to avoid cache pollution when bulk processing.</param>
        private static List<EsdhParty> GetNodeParties(long dossierNodeId, UserInfo userinfo, bool excludeFromDistributionList = false)
        {
            // The cache key combines node id, excludeFromDistributionList and lookup type, so a
            // dossier can hold up to six cached lists: Full, Id and Access, each with the flag on
            // and off. The loader runs only when the key is missing, and its result is wrapped in
            // a CloneableList for the transaction cache.
            return DBHandler.GetOrAddTransactionCacheItem(
                GetPartiesCacheKey(dossierNodeId, excludeFromDistributionList, PartyLookupType.Full),
                () => new CloneableList<EsdhParty>(
                    GetNodeParties(dossierNodeId, true, null, null, userinfo, excludeFromDistributionList)));
        }

        /// <summary>
        /// Get all EsdhParties with Id for this dossier
        /// </summary>
        /// <param name="excludeFromDistributionList">If true, party info from a party can be shared across distribution list and CPR. The purpose is to avoid cache pollution when bulk processing.</param>
        private static List<EsdhPartyWithId> GetNodePartiesWithId(long dossierNodeId, bool excludeFromDistributionList = false)
        {
            // Same caching scheme as the full lookup, under PartyLookupType.Id.
            return DBHandler.GetOrAddTransactionCacheItem(
                GetPartiesCacheKey(dossierNodeId, excludeFromDistributionList, PartyLookupType.Id),
                () => new CloneableList<EsdhPartyWithId>(
                    GetNodePartiesWithId(dossierNodeId, null, null, excludeFromDistributionList)));
        }

        /// <summary>
        /// Get all EsdhParties with access for this dossier
        /// </summary>
        /// <param name="excludeFromDistributionList">If true, party info from a party can be shared across distribution list and CPR. The purpose is to avoid cache pollution when bulk processing.</param>
        private static List<EsdhPartyWithAccess> GetNodePartiesWithAccess(long dossierNodeId, bool excludeFromDistributionList = false)
        {
            // Same caching scheme as the full lookup, under PartyLookupType.Access.
            return DBHandler.GetOrAddTransactionCacheItem(
                GetPartiesCacheKey(dossierNodeId, excludeFromDistributionList, PartyLookupType.Access),
                () => new CloneableList<EsdhPartyWithAccess>(
                    GetNodePartiesWithAccess(dossierNodeId, null, null, excludeFromDistributionList)));
        }

        /// <summary>
        /// Wraps one type in a set so single-type and multi-type lookups share one filter.
        /// </summary>
        private static List<EsdhParty> GetNodePartiesHelper(long dossierNodeId, PartyType partyType, UserInfo userinfo, bool excludeFromDistributionList = false)
            => GetNodePartiesHelper(dossierNodeId, new HashSet<PartyType>() { partyType }, userinfo, excludeFromDistributionList);

        /// <summary>
        /// Single-type convenience for the Id-shaped lookup.
        /// </summary>
        private static List<EsdhPartyWithId> GetNodePartiesWithIdHelper(long dossierNodeId, PartyType partyType, bool excludeFromDistributionList = false)
            => GetNodePartiesWithIdHelper(dossierNodeId, new HashSet<PartyType>() { partyType }, excludeFromDistributionList);

        /// <summary>
        /// Single-type convenience for the access-shaped lookup.
        /// </summary>
        private static List<EsdhPartyWithAccess> GetNodePartiesWithAccessHelper(long dossierNodeId, PartyType partyType, bool excludeFromDistributionList = false)
            => GetNodePartiesWithAccessHelper(dossierNodeId, new HashSet<PartyType>() { partyType }, excludeFromDistributionList);

        /// <summary>
        /// Get list of EsdhParty with PartyTypes
        /// </summary>
        private static List<EsdhParty> GetNodePartiesHelper(long nodeId, HashSet<PartyType> partyTypes, UserInfo userinfo, bool excludeFromDistributionList = false)
        {
            // If the full list is not cached yet and NodePartyExists reports no party of the
            // requested types, an empty list is returned without loading every party. Otherwise
            // the cached or freshly loaded list is filtered in memory. For example, types
            // {CaseWorker} against a node holding a Sender and a CaseWorker yields the one
            // CaseWorker; parties with no Type are always dropped.
            if (!DBHandler.TransactionCacheContainsKey(GetPartiesCacheKey(nodeId, excludeFromDistributionList, PartyLookupType.Full)) &&
                !NodePartyExists(nodeId, partyTypes))
                return new List<EsdhParty>();
            return GetNodeParties(nodeId, userinfo, excludeFromDistributionList)
               .Where(party => party.Type.HasValue && partyTypes.Contains(party.Type.Value)).ToList();
        }

        /// <summary>
        /// Get list of EsdhPartyWithId with PartyTypes
        /// </summary>
        private static List<EsdhPartyWithId> GetNodePartiesWithIdHelper(long nodeId, HashSet<PartyType> partyTypes, bool excludeFromDistributionList = false)
        {
            // Same existence shortcut as the full lookup, checked against the Id cache key.
            if (!DBHandler.TransactionCacheContainsKey(GetPartiesCacheKey(nodeId, excludeFromDistributionList, PartyLookupType.Id)) &&
                !NodePartyExists(nodeId, partyTypes))
                return new List<EsdhPartyWithId>();
            return GetNodePartiesWithId(nodeId, excludeFromDistributionList)
               .Where(party => party.Type.HasValue && partyTypes.Contains(party.Type.Value)).ToList();
        }


        /// <summary>
        /// Get list of EsdhPartyWithAccess with PartyTypes
        /// </summary>
        private static List<EsdhPartyWithAccess> GetNodePartiesWithAccessHelper(long nodeId, HashSet<PartyType> partyTypes, bool excludeFromDistributionList = false)
        {
            // Same existence shortcut, checked against the Access cache key; each lookup shape
            // decides separately whether it is cached.
            if (!DBHandler.TransactionCacheContainsKey(GetPartiesCacheKey(nodeId, excludeFromDistributionList, PartyLookupType.Access)) &&
                !NodePartyExists(nodeId, partyTypes))
                return new List<EsdhPartyWithAccess>();
            return GetNodePartiesWithAccess(nodeId, excludeFromDistributionList)
               .Where(party => party.Type.HasValue && partyTypes.Contains(party.Type.Value)).ToList();
        }
        #endregion

        #region Parties by type

        /// <summary>
        /// Get all participants with some type of additional party type 
        /// </summary>
        public static List<EsdhParty> GetAdditionalUnits(long dossierNodeId, UserInfo userInfo)
        {
            // Additional units are the parties stored with PartyType.AdditionalUnit.
            return GetNodePartiesHelper(dossierNodeId, PartyType.AdditionalUnit, userInfo, true);
        }

        /// <summary>
        /// Get caseworker on case with dossierNodeId
        /// </summary>
        public static EsdhParty GetCaseWorker(long dossierNodeId, UserInfo userInfo)
        {
            // Null when the case has no caseworker; more than one caseworker throws.
            return GetNodePartyHelper(dossierNodeId, PartyType.CaseWorker, userInfo);
        }

        public static EsdhPartyWithId GetCaseWorkerWithId(long dossierNodeId)
        {
            // Same null-or-single rule, returning the Id-shaped party.
            return GetNodePartyWithIdHelper(dossierNodeId, PartyType.CaseWorker);
        }

        #endregion Parties by type
    }

}
