/*
 * Handles the part of dossier handling that changes a dossier's responsible party, access type and
 * document access type, or detaches it from its case, plus direct SQL queries that return dossier
 * node ids or partly filled dossiers. Each change reads the dossier through Read, which may return
 * null or throw AccessDeniedException, then checks document locks and rights. It then changes
 * properties, saves, recomputes node access where the method needs it and passes the result to
 * HandleUserInteraction. Responsible assignment runs from the public SetUnit/SetCaseWorker entry
 * points into the private SetDossierResponsible, which also owns the final access recalculation.
 * Each query builds its own DBHandler and SqlCommand, binds ids and dates as parameters, and reads
 * the first column of every row as a long.
 */
using PrivaVia.Cabinet.Server.Server.MergeParty;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.Product.F2.Common.Dossiers;
using static PrivaVia.Product.F2.Common.ExtensionData;
using PrivaVia.Product.F2.Common.Signatures;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Security;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Windows;
using CuttingEdge.Conditions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Detaches a dossier from its case and moves it to the current user's draft folder. This
        /// is allowed only when CanEditCaseNumber is true and no editor holds the dossier's
        /// document lock; otherwise it throws AccessDeniedException.
        /// </summary>
        public void UnlinkCaseFromDossier(long dossierNodeId, UserInteractionArgs userInteractionArgs)
        {
            F2Dossier dossier = Read(dossierNodeId);

            if (dossier != null && dossier.CanEditCaseNumber())
            {
                List<F2ConcurrentEditorInfo> documentEditors = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossier.NodeId), CurrentUserInfo);
                // Only a non-null, empty editor list lets the unlink proceed; the else branch
                // reports the first editor's name and lock start time.
                if (documentEditors != null && documentEditors.Count == 0)
                {
                    // The security groups are computed from the dossier together with its current
                    // parentId, so this has to run before parentId is overwritten below; the
                    // resulting groups are then written onto the dossier node.
                    List<NodeAccess> nodeAccessList = DossierAndCaseSecurityGroupsUnion(dossier, dossier.parentId, CurrentUserInfo);
                    NodeAccessHandler.SetNodeSecurityGroups(dossier.NodeId, nodeAccessList, false,
                        true, false, CurrentUserInfo, false);

                    // Parent and case number change together: the dossier leaves the case folder
                    // and loses the case number in one saved update.
                    dossier.parentId = UserHandler.GetDraftFolderForUser();
                    dossier.F2CaseNumber = null;
                    UpdateInternal(dossier, null, null, null, null, true, false);

                    // Re-read the dossier, since the other handlers (symbiosis) might have changed it, and we do not want 
                    // to modify the version seen by the caller here
                    dossier = Read(dossier.NodeId);
                    // User interaction is handled on the freshly re-read dossier rather than on
                    // the instance that was just saved.
                    HandleUserInteraction(dossier, userInteractionArgs);
                }
                else
                {
                    throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossier.Title, documentEditors[0].UserName, documentEditors[0].StartTime.ToDefaultDateTimeString()) + "\n\r");
                }
            }
            else
                throw new AccessDeniedException(_("You are not allowed to update dossier '{0}'.\n\r", dossier?.Title));
        }

        /// <summary>
        /// Reads the dossier by node id and hands it to the public keyword method below.
        /// </summary>
        private void AddConfiguredMergeToCasePartiesKeyWord(long dossierNodeId)
        {
            this.AddConfiguredMergeToCasePartiesKeyWordToDossier(Read(dossierNodeId));

        }

        public void AddConfiguredMergeToCasePartiesKeyWordToDossier(F2Dossier dossier)
        {
            // Adds the keyword only when the setting is present and resolves to an existing
            // keyword; otherwise the dossier is left untouched.
            if (TryGetConfiguredMergeToCasePartiesKeyWord(out var keyWord))
                this.AddKeywords(dossier, null, new List<KeyWord>() { keyWord });

        }

        /// <summary>
        /// Returns false with keyWord null when the app setting is null, or when the external-id
        /// lookup finds no keyword. The setting value is cast to string and used as the keyword's
        /// external id.
        /// </summary>
        private static bool TryGetConfiguredMergeToCasePartiesKeyWord(out KeyWord keyWord)
        {
            keyWord = null;
            if (MergePartyAppSettings.DossierMergedToCasePartiesKeyword.IsNull()) return false;
            keyWord = new KeyWordHandler().GetKeywordFromExternalId((string)MergePartyAppSettings.DossierMergedToCasePartiesKeyword);
            return keyWord != null;
        }


        /// <summary>
        /// Core of every responsible change. It validates the dossier and the party, saves the
        /// dossier and sets the responsible without node access being recalculated inside
        /// SetResponsible. It then refreshes the access-type representation, runs user interaction
        /// and finally recalculates node access itself.
        /// </summary>
        private void SetDossierResponsible(long dossierNodeId, EsdhParty responsibleParty, UserInteractionArgs userInteractionArgs)
        {
            bool hasNoWriteAccess = false;
            F2Dossier dossier = null;
            try
            {
                // A null result and an AccessDeniedException are treated alike: both set
                // hasNoWriteAccess and lead to the ValidationException below.
                dossier = Read(dossierNodeId);
                if (dossier == null)
                    hasNoWriteAccess = true;
            }
            catch (AccessDeniedException)
            {
                hasNoWriteAccess = true;
            }

            // The authority check runs before the access check. A party outside the caller's
            // authority therefore gives NonCriticalServerException even when the dossier could not
            // be read.
            if (!responsibleParty.IsInternalToAuthority(CurrentUserInfo.AuthorityId))
                throw new NonCriticalServerException(_("Responsible cannot be assigned to a unit or person outside your authority."));

            if (hasNoWriteAccess)
                throw new ValidationException(DossierErrorReason.NoWriteAccess,
                    _("You do not have the necessary rights to change the responsible.\nPerhaps the dossier belongs to another authority or it is subject to access restriction."));

            // Deleted (binned) dossiers, dossiers not in the archive and inactive versions are
            // each rejected with an ArgumentException naming the title and document number.
            if (dossier.IsBinned)
                throw new ArgumentException(_("You cannot change responsible on dossier {0} id:{1} because it is deleted.", dossier.Title, dossier.DocumentNumber));

            if (!dossier.InArchive)
                throw new ArgumentException(_("You cannot change responsible on dossier {0} id:{1} because it is a private or library dossier.", dossier.Title, dossier.DocumentNumber));

            if (!dossier.ActiveVersion)
                throw new ArgumentException(_("You cannot change responsible on dossier {0} id:{1} because it is an inactive version.", dossier.Title, dossier.DocumentNumber));

            logger.DebugFormat("Setting responsible to '{0}' with docid {1} for dossier with ID. No. {2}", responsibleParty.DisplayTitle, responsibleParty.DocId, dossier.DocumentNumber);

            // Users with the ReassignAllDossiers privilege get the save with access control on
            // updates disabled and devineRights set.
            if (CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.ReassignAllDossiers))
            {
                DisableAccessControlOnUpdates = true;
                devineRights = true;
                try
                {
                    Update(dossier);
                }
                finally
                {
                    // The finally block resets both flags even when Update throws, so the relaxed
                    // checks never carry over into later calls on this handler instance.
                    DisableAccessControlOnUpdates = false;
                    devineRights = false;
                }
            }
            else
            {
                Update(dossier);
            }

            // EsdhPartyHandler.SetResponsible calls AccessHandler.UpdateDossierNodeAccess late in the process - 
            // therefore, we have to pass on whether this should be done in the calling context or not.
            EsdhPartyHandler.SetResponsible(dossier, responsibleParty, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);

            // Update extra dossier access eventhough EsdhPartyHandler.UpdateDossierNodeAccess will update access
            // Before AccessHandler.UpdateDossierNodeAccess is executed, new responsible's access is not right
            int? responsibleUnitDocId = EsdhPartyHandler.GetResponsibleUnitWithId(dossier.NodeId)?.DocId;
            // The responsible unit id is read back after SetResponsible so that the representation
            // reflects the new responsible; it is null when GetResponsibleUnitWithId finds no
            // unit.
            EsdhPartyHandler.UpdateDossierAccessTypeRepresentation(
                dossier,
                dossier.AccessType,
                responsibleUnitDocId,
                EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe,
                CurrentUserInfo);
            HandleUserInteraction(dossier, userInteractionArgs);
            // This is the node access recalculation that SetResponsible and
            // UpdateDossierAccessTypeRepresentation were told the caller would perform. It runs
            // last, after user interaction.
            AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
        }

        /// <summary>
        /// A case worker membership id takes precedence: when it has a value, NewResponsibleDocId
        /// is ignored and the person path with its security-group check is used.
        /// </summary>
        public void SetDossierResponsible(SetDossierResponsibleArgs args, UserInteractionArgs userInteractionArgs)
        {
            if (args.CaseWorkerMembershipId.HasValue)
                SetCaseWorkerAsDossierResponsible(args.DossierNodeId, args.CaseWorkerMembershipId.Value, userInteractionArgs);
            else
                SetUnitAsDossierResponsible(args.DossierNodeId, args.NewResponsibleDocId, userInteractionArgs);
        }

        /// <summary>
        /// Resolves the user by doc id and then follows the same security-group check and
        /// assignment path as a case worker.
        /// </summary>
        [Obsolete("Use SetUnitAsDossierResponsible or SetCaseWorkerAsDossierResponsible instead")]
        public void SetUserAsDossierResponsible(long dossierNodeId, int docId, UserInteractionArgs userInteractionArgs)
        {
            SetPartyAsDossierResponsible(dossierNodeId, EsdhPartyHandler.GetUserAsEsdhParty(null, docId, CurrentUserInfo, false), userInteractionArgs);
        }

        public void SetCaseWorkerAsDossierResponsible(long dossierNodeId, int caseWorkerMembershipId, UserInteractionArgs userInteractionArgs)
        {
            SetPartyAsDossierResponsible(dossierNodeId, EsdhPartyHandler.GetUserByMembershipId(caseWorkerMembershipId, CurrentUserInfo), userInteractionArgs);
        }

        private void SetPartyAsDossierResponsible(long dossierNodeId, EsdhParty party, UserInteractionArgs userInteractionArgs)
        {
            // A missing userInteractionArgs or missing PartiesWithoutAccessArgs counts as
            // AddParties. The security-group check is therefore skipped only when the caller
            // explicitly asks for KeepParties; for example, a null userInteractionArgs still runs
            // the check.
            if ((userInteractionArgs?.PartiesWithoutAccessArgs?.Mode ?? PartiesWithoutAccessArgs.AccessHandlingModeType.AddParties)
                != PartiesWithoutAccessArgs.AccessHandlingModeType.KeepParties)
            {
                // A non-null result means the party fails the dossier's security-group access
                // rules, and the change is refused with details for the client.
                SecurityGroups.Utility.ServerAccessRestrictionError accessRestrictionError = CheckSecurityGroupAccessForResponsible(dossierNodeId, party, true);
                if (accessRestrictionError != null)
                {
                    // The dossier is read here only to fill title and document number into the
                    // exception; when the read gives null, an AccessDeniedException is raised
                    // instead.
                    var dossier = Read(dossierNodeId);
                    if (dossier == null) // user has no access
                        throw
                            new AccessDeniedException(
                                $"User with staff id: {CurrentUserInfo.StaffId} doesn't have read access to dossier with nodeid: {dossierNodeId}",
                                $"Either the dossier does not exist or you do not have access to it");

                    // The MD5 string of the error message is sent as ErrorCheckSum alongside the
                    // single converted access-restriction error.
                    string errorMessageMd5 = PrivaVia.Utility.MD5.CalculateMD5String(accessRestrictionError.Message);
                    throw
                        new AccessRestrictionException(accessRestrictionError.Message)
                        {
                            AccessRestrictionErrors = new List<AccessRestrictionError> { accessRestrictionError.ToAccessRestrictionError() },
                            ErrorCheckSum = errorMessageMd5,
                            DossierTitle = dossier.Title,
                            DocumentNumber = dossier.DocumentNumber
                        };
                }
            }

            // This null check comes after the access check, so with KeepParties mode a null party
            // reaches it directly; the message names the case-worker method whichever public
            // method called in.
            if (party == null)
                throw new ArgumentException("SetCaseWorkerAsDossierResponsible called with an invalid MembershipId");

            SetDossierResponsible(dossierNodeId, party, userInteractionArgs);
        }

        /// <summary>
        /// Units go straight to SetDossierResponsible without the security-group check that the
        /// person path performs.
        /// </summary>
        public void SetUnitAsDossierResponsible(long dossierNodeId, int unitOrganizationId, UserInteractionArgs userInteractionArgs)
        {
            EsdhParty party = EsdhPartyHandler.GetOrganizationAsEsdhParty(unitOrganizationId, CurrentUserInfo);

            if (party == null)
                throw new ArgumentException("SetUnitAsDossierResponsible called with an invalid UnitOrganizationId");

            SetDossierResponsible(dossierNodeId, party, userInteractionArgs);
        }


        /// <summary>
        /// Changes the dossier's access type. Before saving it requires that the dossier exists,
        /// that no editor holds its lock and that the user has write access, checked in that order.
        /// </summary>
        public void ChangeDossierAccessType(long dossierId, F2Dossier.AccessTypes newAccessType, UserInteractionArgs userInteractionArgs)
        {
            F2Dossier dossier = Read(dossierId);

            // A missing or unreadable dossier is reported as NotFound through ValidationException.
            if (dossier == null)
                throw new ValidationException(
                    DossierErrorReason.NotFound,
                    _("Change Dossier Access Type: dossier not found"));

            ServerDossierBusinessLogic dossierBusinessLogic = new ServerDossierBusinessLogic(dossier);

            List<F2ConcurrentEditorInfo> documentEditors = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossierId), CurrentUserInfo);
            if (documentEditors.Count > 0)
            {
                throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossier.Title, documentEditors[0].UserName, documentEditors[0].StartTime.ToDefaultDateTimeString()));
            }

            if (!AccessHandler.AccessRightWrite(dossier.NodeId, CurrentUserInfo))
                throw new AccessDeniedException(_("No permission to update {0}, staffid: {1}", dossier.Title, CurrentUserInfo.StaffId));

            // Saving and recomputing node access come before the read check, because the caller's
            // read right depends on the access rows produced by the new type.
            dossier.AccessType = newAccessType;
            Update(dossier);
            AccessHandler.UpdateDossierNodeAccess(dossierId);

            // If the new type would lock the caller out, the access cache is cleared and
            // NoReadAccess is raised; the save and recomputation above have already run by then.
            if (!AccessHandler.AccessRightRead(dossierId, CurrentUserInfo.StaffId))
            {
                AccessHandler.ClearCache();
                throw new ValidationException(
                    DossierErrorReason.NoReadAccess,
                    _("Cannot complete the operation, as it would remove your access to the dossier."));
            }

            HandleUserInteraction(dossier, userInteractionArgs);
        }

        /// <summary>
        /// Changes which document access type the dossier applies, after the dossier's own
        /// edit-permission check, the lock check and the write-right check.
        /// </summary>
        public void ChangeDocumentAccessType(long dossierId, EnumTypeItem newDocumentAccessType, UserInteractionArgs userInteractionArgs)
        {
            F2Dossier dossier = Read(dossierId);

            // Unlike ChangeDossierAccessType, a missing dossier here surfaces as
            // AccessDeniedException.
            if (dossier == null)
                throw new AccessDeniedException("Change Dossiers Document Access Type: dossier not found");

            // CanEditDocumentAccessWithResult is evaluated a second time to obtain the message,
            // which is passed through the translation function and raised with reason NotFound.
            if (!dossier.CanEditDocumentAccessWithResult().Can)
                throw new ValidationException(DossierErrorReason.NotFound, _(dossier.CanEditDocumentAccessWithResult().Message));

            List<F2ConcurrentEditorInfo> documentEditors = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossierId), CurrentUserInfo);
            if (documentEditors.Count > 0)
            {
                throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossier.Title, documentEditors[0].UserName, documentEditors[0].StartTime.ToDefaultDateTimeString()));
            }

            if (!AccessHandler.AccessRightWrite(dossier.NodeId, CurrentUserInfo))
                throw new AccessDeniedException(_("No permission to update {0}, staffid: {1}", dossier.Title, CurrentUserInfo.StaffId));

            // Only the Id of the enum item is stored. No node access recalculation or read-back
            // check follows, in contrast to the dossier access type change.
            dossier.DocumentAccessType = newDocumentAccessType.Id;
            Update(dossier);

            HandleUserInteraction(dossier, userInteractionArgs);
        }


        /// <summary>
        /// Grants document info only if the caller can read every EsdhDossier node on the
        /// document's tree path. Other node types on the path are not checked.
        /// </summary>
        public Document GetDocumentInfo(long nodeId, short version)
        {
            //Get path nodes
            List<SimpleNode> nodes = TreeHandler.GetPathNodes(nodeId).ToList();

            //run through nodes and check access to each dossier on the path
            foreach (SimpleNode node in nodes)
            {
                if (node.NodeType == NodeTypes.EsdhDossier)
                {
                    try
                    {
                        // ProtectedRead serves purely as an access probe; its result is discarded,
                        // and its AccessDeniedException is turned into
                        // AccessToDocumentDeniedException.
                        ProtectedRead(node.NodeId);
                    }
                    catch (AccessDeniedException e)
                    {
                        throw new AccessToDocumentDeniedException(_("You do not have access to this document"));
                    }
                }
            }

            return DocHandler.GetDocumentInfo(nodeId, version, CurrentUserInfo);
        }

        /// <summary>
        /// Counts active-version dossiers whose DossierDate is on or after the given date; the
        /// lower bound is inclusive.
        /// </summary>
        public int GetDossiersCreatedSinceDate(DateTime? sincedate)
        {
            string stmt = @"select count(*) from F2Dossier
         join node on Node.id=F2Dossier.NodeId 
         where DossierDate>=@date and ActiveVersion=1";
            var dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(stmt);
            // A null date is sent as DBNull. Under default ANSI null handling the >= comparison
            // then matches no row, so the count is 0.
            cmd.Parameters.AddWithValue("@date", sincedate == null ? DBNull.Value : (object)sincedate);
            return (int)dbh.ExecuteScalar(cmd);
        }

        /// <summary>
        /// Returns node ids of dossiers directly under the given case node whose lastupdated is
        /// strictly after updatedSince. A non-empty extraWhereClause is appended with "and" and may
        /// refer to EsdhDossierBase and Node columns.
        /// </summary>
        public List<long> GetCaseDossiersUpdatedSince(int f2caseNodeid, string extraWhereClause, DateTime updatedSince)
        {
            var dbh = new DBHandler();

            string sql = @"   select 
                          nodeId
                        from 
                          EsdhDossierBase join
                          Node on node.id = nodeid
                        where
                             parentId = @f2caseNodeid and
                          lastupdated > @updatedSince";

            if (!string.IsNullOrEmpty(extraWhereClause))
                sql += string.Format(" and {0}", extraWhereClause);

            SqlCommand cmd = dbh.BuildCommand(sql);

            cmd.Parameters.AddWithValue("@updatedSince", updatedSince);
            cmd.Parameters.AddWithValue("@f2caseNodeid", f2caseNodeid);

            DataSet data = dbh.SqlQuery(cmd);
            var result = new List<long>();
            foreach (DataRow row in data.Tables[0].Rows)
                result.Add((long)row[0]);

            return result;
        }

        /// <summary>
        /// Both bounds are exclusive. With since 10:00 and before 11:00, a dossier updated at
        /// exactly 10:00 or exactly 11:00 is not returned.
        /// </summary>
        public List<long> GetDossiersWithLastUpdatedInInterval(DateTime updatedSince, DateTime updatedBefore)
        {
            var dbh = new DBHandler();
            string sql = @"SELECT nodeId FROM EsdhDossierBase WHERE lastUpdated > @updatedSince AND lastUpdated < @updatedBefore";

            SqlCommand cmd = dbh.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@updatedSince", updatedSince);
            cmd.Parameters.AddWithValue("@updatedBefore", updatedBefore);

            DataSet data = dbh.SqlQuery(cmd);
            var result = new List<long>();
            // nodeId is read as a long; a row with another column type would fail the cast.
            foreach (DataRow row in data.Tables[0].Rows)
            {
                result.Add((long)row[0]);
            }

            return result;
        }

        /// <summary>
        /// Collects ids of dossiers touched since the date in any of three ways: the dossier row
        /// was updated, a document under it was filed, or a chat entry was written in its chat.
        /// UNION removes duplicates, so a dossier hit by several branches is returned once.
        /// </summary>
        public List<long> GetDossiersUpdatedSince(string extraWhereClause, DateTime updatedSince)
        {
            var dbh = new DBHandler();

            string sql = @"   select 
                          nodeId
                        from 
                          EsdhDossierBase 
                        where
                             lastupdated > @updatedSince
                        union				
                        select 
                          documentnode.ParentId
                        from
                          Documents join
                          Node documentnode on documentnode.id = Documents.NodeId 
                        where
                          fileddate > @updatedSince
                      union				
                        select
                          chat.DossierId
                        from 
                          Chat join
                          ChatEntry on ChatEntry.ChatId = Chat.Id	
                        where
                          ChatEntry.TimeStamp > @updatedSince";

            // With an extra clause, the union becomes a derived table. Only ids that also appear
            // in EsdhDossierBase joined to Node and satisfy the clause are kept. Without it,
            // document ParentId values are returned as they are.
            if (!string.IsNullOrEmpty(extraWhereClause))
                sql = string.Format(@"select updated.nodeId from ({0}) updated
                        where updated.nodeId in (select nodeId from EsdhDossierBase join Node on node.id = nodeid where {1})", sql, extraWhereClause);

            SqlCommand cmd = dbh.BuildCommand(sql);

            cmd.Parameters.AddWithValue("@updatedSince", updatedSince);

            DataSet data = dbh.SqlQuery(cmd);
            var result = new List<long>();
            foreach (DataRow row in data.Tables[0].Rows)
                result.Add((long)row[0]);

            return result;
        }

        /// <summary>
        /// Same as GetDossiersUpdatedSince with a fourth source: parents of documents whose
        /// transformed version has a ConversionTime after the date.
        /// </summary>
        public List<long> GetDossiersUpdatedSinceWithTransferedDocsCheck(string extraWhereClause, DateTime updatedSince)
        {
            var dbh = new DBHandler();

            string sql = @"   select 
                          nodeId
                        from 
                          EsdhDossierBase 
                        where
                             lastupdated > @updatedSince
                        union				
                        select 
                          documentnode.ParentId
                        from
                          Documents join
                          Node documentnode on documentnode.id = Documents.NodeId 
                        where
                          fileddate > @updatedSince
                        union				
                        select 
                              documentnode.ParentId
                          from
                              Documents join
                              Node documentnode on documentnode.id = Documents.NodeId join
                              TransformedDocs on TransformedDocs.DocumentId = Documents.DocumentId
                          where
                               TransformedDocs.ConversionTime > @updatedSince
                      union				
                        select
                          chat.DossierId
                        from 
                          Chat join
                          ChatEntry on ChatEntry.ChatId = Chat.Id	
                        where
                          ChatEntry.TimeStamp > @updatedSince";

            // The same wrapping as above applies the extra clause over EsdhDossierBase joined to
            // Node.
            if (!string.IsNullOrEmpty(extraWhereClause))
                sql = string.Format(@"select updated.nodeId from ({0}) updated
                        where updated.nodeId in (select nodeId from EsdhDossierBase join Node on node.id = nodeid where {1})", sql, extraWhereClause);

            SqlCommand cmd = dbh.BuildCommand(sql);

            cmd.Parameters.AddWithValue("@updatedSince", updatedSince);

            DataSet data = dbh.SqlQuery(cmd);
            var result = new List<long>();
            foreach (DataRow row in data.Tables[0].Rows)
                result.Add((long)row[0]);
            return result;
        }

        /// <summary>
        /// Merges the data into both the dossier content and its title, then saves both through
        /// UpdateDossierTitleAndContent.
        /// </summary>
        public void MergeAndUpdateDossierContent(F2Dossier dossier, string content, Hashtable mergeData)
        {
            TextMergeSettings textMergeSettings = new TextMergeSettings
            {
                DoHtmlEscapeValues = true,
                DoHtmlUnescapeCode = false,
                EmbedErrorMessages = true,
                ExtraFunctions = null,
                NullValuesAsEmptyString = true,
                DefaultDateFormat = "d"
            };

            // Content is merged with values HTML-escaped, null values rendered as empty strings,
            // errors embedded and dates in the short "d" format.
            string mergedContent = TextMerge.Merge(content.ToString(), mergeData, textMergeSettings);
            // The same settings object is then switched to no escaping, so the title receives raw
            // values; the content merge above has already finished and is unaffected.
            textMergeSettings.DoHtmlEscapeValues = false;
            string mergedTitle = TextMerge.Merge(dossier.Title, mergeData, textMergeSettings);
            UpdateDossierTitleAndContent(dossier, mergedTitle, mergedContent, CurrentUserInfo, true);
        }

        public F2Dossier GetDossierByChildDocumentNodeId(long nodeId)
        {
            return dossierHandler.ReadSingle(false, @"(f2dossier.nodeid in (select parentid from node where id=@param1  union
                                         select ParentNode.parentid from node join Node ParentNode on parentNode.id = node.parentid where node.id=@param1 and 
                                         ParentNode.nodetype=25)) and node.nodetype=14", nodeId);
        }

        /// <summary>
        /// Builds a partly filled F2Dossier from one query and returns null unless exactly one row
        /// matches. The sender name comes from the active node party of one party type, and the
        /// creator's name comes from the doc title of createdBy.
        /// </summary>
        public F2Dossier GetRequisitionAnswerDossierInfo(long dossierNodeId)
        {
            DBHandler dbh = new DBHandler();

            string stmt = @"
SELECT 
  F2Dossier.nodeId, 
  createdBy, 
  createdDate, 
  documentNumber, 
  DossierDate, 
  mailSendDate, 
  (SELECT name FROM nodeParty WHERE partyType = 3 AND nodeParty.active = 1 AND nodeParty.nodeId = @dossierNodeId) senderName,
  (SELECT docTitle FROM doc WHERE Id = EsdhDossierBase.createdBy) createdByUserName
FROM F2Dossier JOIN EsdhDossierBase ON F2Dossier.nodeId = EsdhDossierBase.nodeId
WHERE F2Dossier.nodeId = @dossierNodeId";

            SqlCommand cmd = dbh.BuildCommand(stmt);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);

            F2Dossier dossierInfo = null;

            DataSet ds = dbh.SqlQuery(cmd);
            if (ds.Tables[0].Rows.Count == 1)
            {
                DataRow row = ds.Tables[0].Rows[0];
                // nodeId, createdBy, createdDate and documentNumber are cast directly and must be
                // non-null. The other four go through ReadDataRowValue so that database nulls
                // become null properties.
                dossierInfo = new F2Dossier
                {
                    NodeId = (long)row["nodeId"],
                    CreatedByUserId = (int)row["createdBy"],
                    CreatedDate = (DateTime)row["createdDate"],
                    DocumentNumber = (long)row["documentNumber"],
                    DossierDate = (DateTime?)Database.Utility.ReadDataRowValue(row, "DossierDate"),
                    MailSendDate = (DateTime?)Database.Utility.ReadDataRowValue(row, "mailSendDate"),
                    SenderName = (string)Database.Utility.ReadDataRowValue(row, "senderName"),
                    CreatedByUserName = (string)Database.Utility.ReadDataRowValue(row, "createdByUserName")
                };
            }

            return dossierInfo;
        }

        /// <summary>
        /// Marks the dossier as sent: the send date is set to local time, the type becomes
        /// NotSendViaF2 and documents are locked. The save goes through dossierHandler.Update
        /// rather than this handler's Update.
        /// </summary>
        public void MarkDossierAsSent(long dossierNodeId)
        {
            F2Dossier dossier = Read(dossierNodeId);
            dossier.MailSendDate = DateTime.Now;
            dossier.DossierType = DossierTypes.NotSendViaF2;
            dossier.DocumentsLocked = true;
            dossierHandler.Update(dossier);
        }

        public bool IsActiveVersion(long dossierNodeId)
        {
            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand("SELECT ActiveVersion FROM F2Dossier WHERE nodeId = @dossierNodeId");
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            DataSet ds = dbh.SqlQuery(cmd);

            // Returns false both when no F2Dossier row has this node id and when the row is not
            // the active version.
            return ds.Tables[0].Rows.Count == 1 && (bool)ds.Tables[0].Rows[0]["ActiveVersion"];
        }

        /// <summary>
        /// Validates the whole address string first and throws ValidationException with the
        /// validator's message. Each address is then resolved to an EsdhParty, splitting on commas
        /// and semicolons.
        /// </summary>
        private List<EsdhParty> GetPartiesFromEmailAddresses(string emailAddresses, bool isIncommingMail)
        {
            CanResult emailsCheck = StringUtility.Utility.IsValidEMails(emailAddresses);
            if (!emailsCheck.Can)
                throw new ValidationException(emailsCheck.Message);

            List<EsdhParty> result = new List<EsdhParty>();

            foreach (string emailAddress in emailAddresses.Split(new[] { ',', ';' }))
                result.Add(EsdhPartyHandler.GetPartyFromEmail(emailAddress.Trim(), null, true, true, isIncommingMail, CurrentUserInfo));

            return result;
        }
    }
}
