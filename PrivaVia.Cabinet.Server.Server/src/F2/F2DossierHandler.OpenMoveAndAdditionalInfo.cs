/*
 * Handles a user opening a dossier, moving dossiers in batches between archive folders, deleting
 * one dossier version, and building the aggregated party, security, dispatch and version details
 * shown for a dossier. All of it works for the current user through CurrentUserInfo and the
 * inherited Read and UpdateInternal methods. Opening marks the dossier read and removes
 * notification NodeInfo rows. A batch move checks each dossier on its own and collects readable
 * error messages instead of stopping. GetAdditionalF2DossierInfo builds on GetF2DossierPartyInfo
 * first, because later steps reuse its Sender and Receivers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Chat;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.DigitalMail;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.DossierUnread;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.ExtraEmails;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.FolderTrees;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Cabinet.Server.Server.Node.DomainEvents;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.OutputManager;
using PrivaVia.Cabinet.Server.Server.Reminder;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.BOMConnector.BOMAPI;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        #region Public

        /// <summary>
        /// Kaldes når en sags vindue åbner
        /// </summary>
        /// <param name="args"></param>
        public DossierOpenedResult DossierOpened(DossierOpenedArgs args)
        {
            // Fails before any read or write, so a null argument changes nothing.
            Condition.Requires(args).IsNotNull();

            // All flags start false and are set only by the steps below, so an unreadable dossier
            // after archiving returns a result with only DossierRemovedFromBin possibly set.
            DossierOpenedResult result = new DossierOpenedResult();

            // Captured once so the archive location is recorded for the same user the session
            // reports.
            int currentUser = CurrentUserInformation.CurrentUserId;
            //Denne henter også dossieret hvis det ligger i papirkurven som skal fjernes
            var dossier = Read(args.DossierNodeId);
            if (dossier == null)
            {
                // A missing dossier and one the user cannot read give the same exception, and
                // nothing has been written yet.
                throw new MissingResourceException(_("Either the dossier does not exist or you do not have access to it"));
            }

            // Taken from the state before AddDossierToArchive and not re-checked after the second
            // Read, so it reports that the dossier was in the user's bin when it was opened.
            if (dossier.InCurrentUsersBin)
                result.DossierRemovedFromBin = true;

            DossierLocationService dossierLocationService = new DossierLocationService();

            // Runs before any read marking, so the archive location stays recorded even when the
            // second Read returns null.
            dossierLocationService.AddDossierToArchive(args.DossierNodeId, currentUser);

            // Read again (Read finds binned dossiers too), because the dossier may have left the bin in the
            // step above. A null here skips all read marking and NodeInfo clean-up, but the
            // archive location has already been added.
            dossier = Read(args.DossierNodeId);
            if (dossier != null)
            {
                DossierUnreadHandler dossierUnreadHandler = new DossierUnreadHandler();

                // The user-level result is kept in its own variable so a unit-level change cannot
                // hide it, and the reverse.
                bool userReadChanged = dossierUnreadHandler.MarkDossierAsReadOrUnreadForCurrentUser(args.DossierNodeId, UnreadStatus.Read, true);
                bool unitReadChanged = false;

                // FromUnitListInOrganization is a nullable read with .Value, so a caller that sets
                // OpenedFromUnitList without an organization gets an InvalidOperationException
                // here, after the user-level read marking.
                if (args.OpenedFromUnitList)
                {
                    unitReadChanged = dossierUnreadHandler.MarkDossierAsReadOrUnreadForOrganization(args.DossierNodeId, args.FromUnitListInOrganization.Value, UnreadStatus.Read);
                }

                // Example: already read by the user (false) but newly read for the unit (true)
                // gives true.
                result.DossierReadChanged = userReadChanged || unitReadChanged;


                // On Open Dossier we remove any NodeInfo for this Dossier, of types:
                // - UpdateType = Dossier
                // - UpdateType = None. this is for NG10
                // - UpdateType = ExchangeChange, this is for exchange
                // - UpdateType = StartCaseworkerRead

                EsdhParty esdhParty = EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId.Value, currentUser, CurrentUserInfo, false, false);

                // The party is built for the current user, and its NodeId is pointed at this
                // dossier so the deletes below target this user's rows for this dossier only.
                esdhParty.NodeId = args.DossierNodeId;
                F2NodeInfoHandler nodehandler = new F2NodeInfoHandler();

                // The first delete assigns the flag and the others OR into it. A compound |=
                // evaluates its right side every time, so all four deletes run even after an
                // earlier one reports true.
                result.NodeInfoForPartyDeleted = nodehandler.DeleteNodeInfoForParty(esdhParty, NodeInfoTypes.Dossier);
                result.NodeInfoForPartyDeleted |= nodehandler.DeleteNodeInfoForParty(esdhParty, NodeInfoTypes.StartCaseworkerRead);
                result.NodeInfoForPartyDeleted |= nodehandler.DeleteNodeInfoForParty(esdhParty, NodeInfoTypes.None);
                result.NodeInfoForPartyDeleted |= nodehandler.DeleteNodeInfoForParty(esdhParty, NodeInfoTypes.ExchangeChange);

                // This removes rows for the user's whole organization, not the user, and is
                // reported in a separate flag from the per-party deletes.
                result.NodeInfoForOrganizationDeleted = nodehandler.DeleteNodeInfoForNode(args.DossierNodeId, CurrentUserInfo.OrganizationId, NodeInfoTypes.CaseAndDossier);
            }

            return result;
        }

        /// <summary>
        /// Flytter alle i dossierNodeIds til arkivet hvor moveTo peger.
        /// </summary>
        /// <param name="dossierNodeIds"></param>
        /// <param name="moveTo"></param>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        public List<long> MoveDossiersTo(List<long> dossierNodeIds, F2Dossier.ArchiveLocationType moveTo, out List<string> errorMessages)
        {
            // Always created, so callers get an empty list rather than null when every dossier
            // succeeds.
            errorMessages = new List<string>();
            // Collects ids of dossiers that end up at the destination, including ones that were
            // already there.
            List<long> copiedNodeIds = new List<long>();

            // Hent destinationsmappen (som vi flytter til)
            long nodeId = EsdhOrganization.GetRegistrationOrganizationFolderNodeId((int)CurrentUserInfo.OrganizationId);
            // The -1 sentinels are replaced in every valid switch branch, and the default branch
            // throws, so they never reach the loop.
            long destinationFolderNodeId = -1;
            int parentNodeType = -1;

            // Each branch sets both the destination folder and the node type that UpdateInternal
            // stores as ParentNodeType.
            switch (moveTo)
            {
                case F2Dossier.ArchiveLocationType.InternalArchive:
                    // Archive folders are looked up under the organization's registration folder
                    // found above.
                    destinationFolderNodeId = NodeHandler.GetFolderNodeIdOfType(nodeId, NodeTypes.InternalReceivedArchive);
                    parentNodeType = (int)NodeTypes.InternalReceivedArchive;
                    break;
                case F2Dossier.ArchiveLocationType.ExternalArchive:
                    destinationFolderNodeId = NodeHandler.GetFolderNodeIdOfType(nodeId, NodeTypes.ExternalReceivedArchive);
                    parentNodeType = (int)NodeTypes.ExternalReceivedArchive;
                    break;
                case F2Dossier.ArchiveLocationType.Private:
                    // The personal folder comes from the session, so the registration folder
                    // looked up above is not used for this case.
                    destinationFolderNodeId = CurrentUserInfo.PersonalFolderNodeId;
                    parentNodeType = (int)NodeTypes.PersonalFolder;
                    break;
                default:
                    // An unknown location throws before any dossier is touched, so no partial move
                    // happens.
                    throw new ArgumentException(_("Invalid ArchiveLocationType in MoveDossiersTo: {0}", moveTo.ToString()));
            }

            // Each dossier is checked and moved on its own. A failure adds a message and moves on,
            // and nothing here undoes dossiers already updated earlier in the loop.
            foreach (var dossierNodeId in dossierNodeIds)
            {
                F2Dossier dossier = Read(dossierNodeId);
                if (dossier == null)
                {
                    // Only the node id is available here, because there is no dossier to take a
                    // title from.
                    errorMessages.Add(_("The dossier '{0}' wasn't found. Perhaps it was deleted or you no longer have read-access to it.", dossierNodeId));
                    continue;
                }

                // Hvis sagen allerede er flyttet til destinationsmappen, gør så ingenting.
                if (dossier.ArchiveLocation == moveTo)
                {
                    // A dossier already at the destination counts as moved without an update. This
                    // check comes before the bin check, so a binned dossier already at the
                    // destination is reported as moved.
                    copiedNodeIds.Add(dossier.NodeId);
                    continue;
                }

                // Papirkurven skal helst flyttes i en seperat menu, men indtil da skal det ikke kunne lade sig gøre at flytte 
                // et slettet dokument her.
                if (dossier.IsBinned)
                {
                    // The message uses the title, unlike the not-found case.
                    errorMessages.Add(_("The dossier '{0}' cannot be moved because it is deleted (it is in the bin).", dossier.Title));
                    continue;
                }

                // The business-logic check's own message is passed on unchanged when the move is
                // refused.
                CanResult dossierCanMoveCheck = new ServerDossierBusinessLogic(dossier, new ServerContextInformation(CurrentUserInfo)).CanMoveToWithResult(moveTo);
                if (!dossierCanMoveCheck.Can)
                {
                    errorMessages.Add(dossierCanMoveCheck.Message);
                    continue;
                }

                //Hvis sagen er låst, må den ikke flyttes og vi smækker en brugbar fejlmeddelelse til dline.
                List<F2ConcurrentEditorInfo> editors = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossier.NodeId), CurrentUserInfo);
                // Any editor lock blocks the move, but only the first editor's name and start time
                // appear in the message.
                if (editors.Count > 0)	//Der er locks på dossieret
                {
                    errorMessages.Add(_("The dossier '{0}' cannot be moved because it has been locked by {1} at {2}.",
                                                        dossier.Title,
                                                        editors[0].UserName,
                                                        editors[0].StartTime.ToDefaultDateTimeString()));
                    continue;
                }

                //Hvis dossieret ikke skal flyttes til internt arkiv, må det ikke have interne modtagere.
                if (moveTo != F2Dossier.ArchiveLocationType.InternalArchive)
                {
                    // Blocks moves to the external archive or private folder when any internal
                    // party other than the creator is attached. The creator alone does not block.
                    if (EsdhPartyHandler.HasInternalPartiesOtherThanCreator(dossier.NodeId))
                    {
                        errorMessages.Add(_("The dossier '{0}' cannot be moved because it has internal receivers.", dossier.Title));
                        continue;
                    }
                }

                // Only ValidationException is caught. Any other exception leaves the method, so
                // later dossiers in the list are not processed.
                try
                {
                    //sæt sagen i den korrekte mappe
                    dossier.parentId = destinationFolderNodeId;
                    dossier.CaseHelp = false; // pt. kan man ikke sætte en af de mest basale journaliserings-requirements fordi man smider dossieret i arkivet: R-3/4/5/6
                    // Set together with parentId before UpdateInternal so the stored parent type
                    // matches the new folder.
                    dossier.ParentNodeType = parentNodeType;
                    // This update persists the new parent, which is what actually moves the
                    // dossier.
                    UpdateInternal(dossier);

                    // Added only after UpdateInternal returns, so a dossier whose update throws is
                    // never listed as moved.
                    copiedNodeIds.Add(dossier.NodeId);

                    // Opdater hasparent lookup på noden og dens børn, så de nu stemmer overens med den nye parent. Kunne vi ikke gøre det her, ville sagen
                    // være usynlig i My-folders visningen indtil næste rebuild.
                    AccessHandler.SetNodeAccessLookup(dossier.NodeId, NodeAccess.AccessDimensions.DMSAccess, recursively: true);
                }
                catch (ValidationException ex)
                {
                    // The validation text is reported per dossier and the loop carries on.
                    errorMessages.Add(ex.Message);
                }
            }

            // Ids of dossiers that failed are absent, and their reasons are in errorMessages.
            return copiedNodeIds;
        }

        /// <summary>
        /// Either bins the version by stamping BinnedBy and BinnedDate, or soft-deletes its tree
        /// and removes its links and reminders. Both paths then remove all dossier locations and,
        /// for a dossier on a case, its entry in the case folder tree. If SoftDeleteTree returns
        /// false, the method returns early and skips all of these clean-up steps.
        /// </summary>
        internal void DeleteDossierVersion(F2Dossier dossierVersion, bool putInBin, DeleteNodeContextArgs deleteArgs)
        {
            // Both services are created up front, although the link handler is used only on the
            // permanent-delete path.
            LinkHandler linkHandler = new LinkHandler();
            DossierLocationService dossierLocService = new DossierLocationService();

            //Sæt i papirkurv
            if (putInBin)
            {
                //updater dossieret så det kommer i papirkurven
                dossierVersion.BinnedBy = CurrentUserInfo.StaffId;
                // The bin date uses the server's local clock.
                dossierVersion.BinnedDate = DateTime.Now;
                //papirkurven kan kun implementeres når man også flytter alle dossierer der i din businessunitfolder
                if (!dossierVersion.ActiveVersion)
                    this.DisableAccessControlOnUpdates = true;

                // For an inactive version, access control is switched off on the handler for this
                // one update.
                UpdateInternal(dossierVersion);
                // Turned off again right after the update, so later updates through this handler
                // are checked again.
                DisableAccessControlOnUpdates = false;
            }
            else //slet permanent
            {
                //sletter "rekursivt" dossieret og alt dets indhold. Det er derfor vi går videre ned et niveau i traverseringen for at komme til MatchFiles.
                if (!TreeHandler.SoftDeleteTree(dossierVersion.NodeId, false, CurrentUserInfo, deleteArgs))
                    return;

                //slet links til andre sager
                linkHandler.DeleteAllLinks(dossierVersion.NodeId);

                //slet alle interne reminders
                if(dossierVersion.Reminder_RemindDate != null)
                    new F2ReminderHandler().DeleteDossierReminders(dossierVersion.NodeId); 
            }

            //slet alle DossierLocations
            dossierLocService.DeleteAllLocationsForDossier(dossierVersion.NodeId);

            // Slet dossieret fra sagen i Mapstruktur
            if(dossierVersion.IsOnCase)
                new FolderTreeHandler().DeleteDossierFileFromCase(dossierVersion.parentId, dossierVersion.NodeId, DateTime.MaxValue);
        }


        /// <summary>
        /// Returnerer true hvis dossieret har mindst én intern part, der ikke er opretteren.
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="uinf"></param>
        /// <returns></returns>
        public bool HasInternalPartiesOtherThanCreator(F2Dossier dossier, UserInfo uinf)
        {
            // Returns on the first match, and an empty party list gives false. Example: a creator
            // with id 7 plus an internal party with DocId 9 gives true, while the creator alone
            // gives false.
            foreach (var receiver in EsdhPartyHandler.GetRelatedParties(dossier.NodeId, uinf, false))
            {
                // Creator identity is decided by comparing the party's DocId with the dossier's
                // CreatedByUserId, and external parties never count.
                if (receiver.IsExternal == false && receiver.DocId != dossier.CreatedByUserId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tjekker om der allerede er importeret et dokument fra den medsendte mail, ved brug af EntryId
        /// </summary>
        /// <param name="entryId"></param>
        /// <param name="organizationId"></param>
        /// <returns></returns>
        public long? MailAllreadyImportedFromExchange(string entryId, int organizationId)
        {
            // Matches non-deleted dossiers on their stored Exchange entry id. TOP 1 caps the
            // result at one row.
            string query = "select top 1 nodeId" +
                           " from EsdhDossierBase" +
                           " join node on nodeid=id" +
                           " where ExchangeEntryId = @exchangeEntryId" +
                           " and deleted is null";
            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(query);
            // The entry id goes in as a parameter, not spliced into the SQL text.
            cmd.Parameters.AddWithValue("@exchangeEntryId", entryId);

            DataTable dt = dbh.SqlQuery(cmd).Tables[0];

            // No row gives null. The cast expects the nodeId column to come back as a 64-bit
            // integer.
            if (dt.Rows.Count == 1)
                return (long)dt.Rows[0]["nodeId"];

            return null;
        }

        /// <summary>
        /// Joins receiver names with "; ", for example "Anna; Sales". Returns null when there are
        /// no receivers or the list is null.
        /// </summary>
        public string GetReceiverNames(long dossierNodeId)
        {
            List<EsdhParty> receivers = EsdhPartyHandler.GetReceivers(dossierNodeId, CurrentUserInfo);

            List<string> plist = null;
            if (receivers != null)
                plist = F2Dossier.GetPartiesAsStringList(receivers);

            if (plist != null && plist.Count > 0)
                return StringUtility.Utility.Join("; ", plist);

            return null;
        }

        /// <summary>
        /// Same pattern as GetReceiverNames but for the CC list, called without the extra flag that
        /// GetF2DossierPartyInfo passes.
        /// </summary>
        private string GetCCReceiverNames(long dossierNodeId)
        {
            List<EsdhParty> ccList = EsdhPartyHandler.GetCCList(dossierNodeId, CurrentUserInfo);
            

            List<string> plist = null;
            if (ccList != null)
                plist = F2Dossier.GetPartiesAsStringList(ccList);

            if (plist != null && plist.Count > 0)
                return StringUtility.Utility.Join("; ", plist);

            return null;
        }

        /// <summary>
        /// Same pattern for the BCC list, also returning null when it is empty.
        /// </summary>
        private string GetBCCReceiverNames(long dossierNodeId)
        {
            List<EsdhParty> bccList = EsdhPartyHandler.GetBccList(dossierNodeId, CurrentUserInfo);


            List<string> plist = null;
            if (bccList != null)
                plist = F2Dossier.GetPartiesAsStringList(bccList);

            if (plist != null && plist.Count > 0)
                return StringUtility.Utility.Join("; ", plist);

            return null;
        }

        /// <summary>
        /// One entry is added per input id, in input order, so results line up with nodeids by
        /// index.
        /// </summary>
        public List<EsdhParty> GetMyUnitReceiverRegistrationsForDossiers(List<long> nodeids)
        {
            List<EsdhParty> resultlist = new List<EsdhParty>();
            foreach (long nodeid in nodeids)
            {
                resultlist.Add(EsdhPartyHandler.GetReceiverRegistrationForMe(nodeid, CurrentUserInfo));
            }

            return resultlist;
        }


        /// <summary>
        /// Henter oplysninger omkring parter i sagen
        /// </summary>
        /// <param name="dossierNodeId"></param>
        /// <returns></returns>
        public AdditionalF2DossierInfo GetAdditionalF2DossierInfo(long dossierNodeId)
        {
            // Read may return null. The overload then returns an object whose fields are all left
            // unset instead of throwing.
            return GetAdditionalF2DossierInfo(Read(dossierNodeId));
        }

        /// <summary>
        /// Henter oplysninger omkring parter i sagen
        /// Samme som ovenstående overload, men duplikation bør undgås.
        /// </summary>
        /// <param name="dossier"></param>
        /// <returns></returns>
        public AdditionalF2DossierInfo GetAdditionalF2DossierInfo(F2Dossier dossier)
        {
            AdditionalF2DossierInfo resultInfo = new AdditionalF2DossierInfo();

            // Party info is gathered first and copied field by field. Later steps depend on its
            // Sender and Receivers.
            F2DossierPartyInfo partyInfo = GetF2DossierPartyInfo(dossier);
            resultInfo.Creator = partyInfo.Creator;
            resultInfo.SupplementaryUnits = partyInfo.SupplementaryUnits;
            resultInfo.CcForDossier = partyInfo.CcForDossier;
            resultInfo.BccForDossier = partyInfo.BccForDossier;
            resultInfo.ReceiverRegistrations = partyInfo.ReceiverRegistrations;
            resultInfo.Receivers = partyInfo.Receivers;
            resultInfo.SpecificReceivers = partyInfo.SpecificReceivers;
            resultInfo.Responsible = partyInfo.Responsible;
            resultInfo.Sender = partyInfo.Sender;
            resultInfo.SpecificSender = partyInfo.SpecificSender;
            resultInfo.ReplyTo = partyInfo.ReplyTo;
            resultInfo.InvolvedParties = partyInfo.InvolvedParties;
            resultInfo.SupplementaryCaseWorkers = partyInfo.SupplementaryCaseWorkers;


            // Everything beyond the party fields is loaded only for an existing dossier.
            if (dossier != null)
            {
                // The null-conditional leaves ResponsibleUnitDocId null when there is no
                // responsible unit.
                resultInfo.ResponsibleUnitDocId = EsdhPartyHandler.GetResponsibleUnitWithId(dossier.NodeId)?.DocId;
                resultInfo.KeyWords = new KeyWordHandler().Read(dossier.NodeId);
                // For a dossier on a case, parentId is the case node, so case security groups are
                // read only then and stay null otherwise.
                resultInfo.CaseSecurityGroups = dossier.IsOnCase ? NodeAccessHandler.GetSecurityGroups(dossier.parentId, false, CurrentUserInfo) : null;
                // This is derived from the groups fetched on the line above, so the order of the
                // two lines matters.
                resultInfo.CaseSecurityGroupsPartyList = dossier.IsOnCase ? EsdhPartyHandler.GetPartiesFromNodeAccessList(resultInfo.CaseSecurityGroups, CurrentUserInfo) : null;
                resultInfo.SecurityGroups = NodeAccessHandler.GetSecurityGroups(dossier.NodeId, false, CurrentUserInfo);
                resultInfo.DossierSecurityGroupsPartyList = EsdhPartyHandler.GetPartiesFromNodeAccessList(resultInfo.SecurityGroups, CurrentUserInfo);
                resultInfo.Endorsements = new EndorsementService().GetEndorsementsDTOForNode(new PrivaVia.Product.F2.Common.Endorsements.GetEndorsementsForNodeArgs(dossier.NodeId));
                resultInfo.Chats = new ChatService().GetChatsForDossierForMe(dossier.NodeId, ChatHandler.DossierNoteMode.includeAllDossierNotes, hideEmptyChats: true);
                RequisitionService requisitionService = new RequisitionService();
                resultInfo.Requisitions = requisitionService.GetRequisitionAndDistributedDTOsForDossier(dossier.NodeId, useLock: false);
                // A related requisition is looked up only when the dossier carries an external
                // requisition id and came as an e-Boks receipt or an extended automail.
                if (dossier.ExternalRequisitionId != null
                    && (dossier.ExternalMessageType == ExternalMessageTypes.EBoksReceipt
                    || dossier.ExternalMessageType == ExternalMessageTypes.AutomailExtended))
                {
                    resultInfo.RelatedRequisition = requisitionService.GetRequisitionByIdNullable(new PrivaVia.Product.F2.Common.Requisitions.GetRequisitionArgs
                    {
                        RequisitionId = dossier.ExternalRequisitionId.Value
                    });
                }

                // Always queried on the parent id under the "Dossier" key, whether or not the
                // dossier is on a case.
                resultInfo.DossierRelevantCaseFieldsLastUpdated = new NodeChangedHandler().GetLastChangedInfo(dossier.parentId, "Dossier");

                if (dossier.IsOnCase)
                {
                    // The case is read without access checks so its status can be shown. Whether
                    // the user may actually read the case is reported separately in AccessToCase.
                    F2Case parentCase = new CaseHandler().ReadWithoutNodeAccessChecks(dossier.parentId, false);
                    if (parentCase != null)
                    {
                        resultInfo.CaseStatus = parentCase.Status;
                        resultInfo.AccessToCase = AccessHandler.AccessRightRead(parentCase.NodeId, CurrentUserInfo.StaffId, null);
                    }
                }

                // Passes ActiveNodeId and DocumentNumber so every version of this dossier is
                // listed, not just this node.
                resultInfo.DossierVersions = GetDossierVersions(dossier.ActiveNodeId, dossier.DocumentNumber);
                resultInfo.ExtensionData = ReadDossierExtensionData(dossier.NodeId);
                resultInfo.ActiveExtensions = ExtensionDataHandler.GetActiveExtensions((int)NodeTypes.EsdhDossier, dossier.NodeId);
                resultInfo.NavigationUrl = NodeNavigationHandler.GetNavigationUrlFromNodeId(dossier.NodeId);

                // Oplysninger om en eventuel forsendelse via OutputManager
                OutputManagerDispatchItem outputManagerDispatchItem = new OutputManagerDispatchItemHandler().GetFromDossierNullable(dossier.NodeId);
                // The OutputManager fields stay unset when the dossier has no dispatch item.
                if (outputManagerDispatchItem != null)
                {
                    resultInfo.OutputManagerPostalType = outputManagerDispatchItem.PostalType;
                    resultInfo.OutputManagerDispatchEventLatestAcquired = outputManagerDispatchItem.EventLogLatestAcquired;
                    resultInfo.OutputManagerSelectedChannel = outputManagerDispatchItem.Channel;

                    // Only the newest event log entry is exposed, as a date and description.
                    OutputManagerEventLogEntry latestEvent = new OutputManagerEventLogHandler().ReadLatest(outputManagerDispatchItem.Id);
                    if (latestEvent != null)
                        resultInfo.OutputManagerDispatchEvent = new DispatchEvent { Date = latestEvent.Date, Description = latestEvent.Description };

                    // Channel availability is checked for the first receiver's CVR/CPR number
                    // only, using the dispatch and content type ids from the OutputManager app
                    // settings.
                    if (resultInfo.Receivers != null && resultInfo.Receivers.Count > 0)
                    {
                        OutputManagerRecipientChannelAvailability channelAvailability = new OutputManagerRecipientChannelAvailabilityHandler().ReadNullable(
                            resultInfo.Receivers[0].CVRCPR,
                            (string)global::OutputManager.Server.OutputManagerAppSettings.DispatchTypeId,
                            (string)global::OutputManager.Server.OutputManagerAppSettings.ContentTypeId);
                        if (channelAvailability != null)
                            resultInfo.OutputManagerChannelAvailability = channelAvailability.ToDTO();
                    }
                }

                // Oplysninger om en eventuel forsendelse via digital post
                DigitalMailDispatchItem digitalMailDispatchItem = new DigitalMailDispatchItemHandler().GetFromDossierNullable(dossier.NodeId);
                // The digital post fields stay unset when the dossier has no digital mail dispatch
                // item.
                if (digitalMailDispatchItem != null)
                {
                    resultInfo.DigitalMailDispatchInfoDTO = DigitalMailDTOMapper.ToDTO(digitalMailDispatchItem);
                    if (digitalMailDispatchItem.ErrorMessage != null)
                    {
                        LazyLocalizedString errorCodeText = new global::DigitalMail.Server.DigitalMailService(null).ExtractErrorCodeText(digitalMailDispatchItem.ErrorMessage);
                        // Uses the extracted error-code text when one is found. Otherwise the raw
                        // text "End user not registered" becomes a localized message, and any
                        // other unrecognized error leaves the field null.
                        resultInfo.DigitalMailErrorMessage = errorCodeText is not null
                            ? (string)errorCodeText
                            : digitalMailDispatchItem.ErrorMessage == "End user not registered" ? _("Recipient not registered for e-Boks") : null;
                    }

                    // Registration status is looked up only when there is exactly one receiver,
                    // unlike the OutputManager check, which uses the first of any number.
                    if (resultInfo.Receivers != null && resultInfo.Receivers.Count == 1)
                    {
                        // The content type comes from the configuration of the dispatch item's own
                        // system, which is passed along with it.
                        string contentTypeId = new global::DigitalMail.Server.DigitalMailConfiguration(digitalMailDispatchItem.SystemId).ContentTypeId;
                        DigitalMailRegistrationStatus registrationStatus = new DigitalMailRegistrationStatusHandler().ReadNullable(resultInfo.Receivers[0].CVRCPR, digitalMailDispatchItem.SystemId, contentTypeId);
                        if (registrationStatus != null)
                            resultInfo.DigitalMailIsRegisteredDTO = registrationStatus.ToDTO();
                    }
                }

                // Uses the Sender filled in from party info above, so that assignment must come
                // first.
                resultInfo.NgDPDossierData = new NgDPDossierDataService().GetDTO(dossier.NodeId, dossier.IsSent, resultInfo.Sender);

                var ngdpDispatchResult = new NgDPDispatchItemHandler().GetByDossierNodeId(dossier.NodeId);
                if (ngdpDispatchResult.HasValue)
                {
                    // The database's current time is passed in, not the server clock.
                    resultInfo.NgDPDispatchInfoDTO = ngdpDispatchResult.Value.ToDTO(new DBHandler().Now);
                }

                // True when a BOM case record exists for the dossier's parent.
                resultInfo.IsBOMRelated = (new BOMCaseHandler().GetNullable(dossier.parentId) != null);
                resultInfo.NodeLockDescription = NodeLockService.CheckLock(dossier.NodeId);

                // The copy overview is built only for dossiers that carry a case copy id.
                if (dossier.CaseCopyId != null)
                    resultInfo.DossierCopyOverviewDTO = GetDossierCopyOverview((Guid)dossier.CaseCopyId);
            }

            return resultInfo;
        }

        /// <summary>
        /// Henter nogle basic ting vedrørende parter i dossieret.
        /// </summary>
        /// <param name="dossier"></param>
        /// <returns></returns>
        public F2DossierPartyInfo GetF2DossierPartyInfo(F2Dossier dossier)
        {
            // A null dossier returns this object with every party field unset.
            F2DossierPartyInfo resultInfo = new F2DossierPartyInfo();

            if (dossier != null)
            {
                // Each field is read separately by the dossier's node id with the current user's
                // context.
                resultInfo.Creator = EsdhPartyHandler.GetCreator(dossier.NodeId, CurrentUserInfo);
                resultInfo.SupplementaryUnits = EsdhPartyHandler.GetAdditionalUnits(dossier.NodeId, CurrentUserInfo);
                resultInfo.CcForDossier = EsdhPartyHandler.GetCCList(dossier.NodeId, CurrentUserInfo, true);
                resultInfo.BccForDossier = EsdhPartyHandler.GetBccList(dossier.NodeId, CurrentUserInfo, true);
                resultInfo.ReceiverRegistrations = EsdhPartyHandler.GetReceiverRegistrations(dossier.NodeId, CurrentUserInfo);
                resultInfo.Receivers = EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo, true);
                resultInfo.SpecificReceivers = EsdhPartyHandler.GetSpecificReceivers(dossier.NodeId, CurrentUserInfo);
                resultInfo.Responsible = EsdhPartyHandler.GetResponsible(dossier.NodeId, CurrentUserInfo);

                // Hent den modtagne sender eller den ønskede sender.
                resultInfo.Sender = GetSenderWithExtraEmails(dossier.NodeId);

                // Read separately from the Sender above, which has its own enrichment.
                resultInfo.SpecificSender = EsdhPartyHandler.GetSpecificSender(dossier.NodeId, CurrentUserInfo);
                resultInfo.ReplyTo = EsdhPartyHandler.GetReplyTo(dossier.NodeId, CurrentUserInfo, true);
                resultInfo.SupplementaryCaseWorkers = EsdhPartyHandler.GetAdditionalCaseWorkers(dossier.NodeId, CurrentUserInfo);
                resultInfo.InvolvedParties = EsdhPartyHandler.GetInvolvedParties(dossier.NodeId, CurrentUserInfo);
            }

            return resultInfo;
        }

        /// <summary>
        /// Returns the sender from GetSender, enriched in place with extra e-mails and
        /// party-registry details only when shared mailboxes are licensed. The sender must also be
        /// an internal organization unit with a DocId that is not a team, distribution list, access
        /// group or private party.
        /// </summary>
        private EsdhParty GetSenderWithExtraEmails(long nodeId)
        {
            EsdhParty sender = EsdhPartyHandler.GetSender(nodeId, CurrentUserInfo);

            if (this.SharedMailboxesLicensed
                && sender != null
                && sender.DocId != null
                && sender.IsOrganization
                && !sender.IsTeam
                && !sender.IsDistributionList
                && !sender.IsAccessGroup
                && !sender.IsExternal
                && !sender.IsPrivate)
            {
                // This writes onto the same object that is returned, not onto a copy made here.
                sender.ExtraEmails = new ExtraEmailsService().GetExtraEmails(sender.DocId.Value);

                Tuple<string, string> OrganizationNameEmailTuple = EsdhPartyHandler.GetOrganizationNameAndEmailFromPartyRegistry(sender.DocId.Value, CurrentUserInfo);

                // A null tuple leaves the registry name and e-mail unchanged.
                if (OrganizationNameEmailTuple != null)
                {
                    sender.NameFromPartyRegister = OrganizationNameEmailTuple.Item1;
                    sender.EMailFromPartyRegister = OrganizationNameEmailTuple.Item2;
                }
            }

            return sender;
        }

        public List<F2Dossier.VersionEntry> GetDossierVersions(long nodeId, long documentNumber)
        {
            // Searches by document number and active node, with inactive versions shown and
            // ShowAllVersions set, so older versions come back as well as the active one.
            F2DossierSearchArguments args = F2DossierSearchArguments.Empty();
            args.DocumentNumber = documentNumber;
            args.ActiveNodeId = nodeId;
            args.ShowInactive = true;
            args.InBin = null;
            args.SearchType = SearchTypes.ShowAllVersions;

            // Correlated subquery: a version's creation time is the lastUpdated of the version
            // numbered one lower with the same ActiveNodeId. Example: version 3 takes version 2's
            // lastUpdated, while version 1 has no predecessor and gets NULL.
            var timeSql = @"
SELECT TOP 1 lastUpdated 
FROM EsdhDossierBase AS VersionDossierBase 
  JOIN F2Dossier AS VersionDossier ON VersionDossier.nodeId = VersionDossierBase.nodeId AND VersionDossier.Versionnumber = F2Dossier.Versionnumber - 1 
WHERE F2Dossier.ActiveNodeId = VersionDossier.ActiveNodeId";

            // NumberOfVersions counts every F2Dossier row sharing this row's activeNodeId, so each
            // entry carries the total version count.
            IEnumerable<DataRow> rows = FewFieldsSearch($"node.Id nodeId, F2Dossier.VersionNumber, F2Dossier.Activeversion, (SELECT count(*) numberOfVersions from F2Dossier dossiers where dossiers.activeNodeId = F2Dossier.activeNodeId) NumberOfVersions, EsdhDossierBase.CreatedDate, ({timeSql}) AS VersionCreatedDate", args, short.MaxValue);

            List<F2Dossier.VersionEntry> versions = new List<F2Dossier.VersionEntry>();
            foreach (var row in rows)
            {
                // A NULL VersionCreatedDate, as for the first version, falls back to the dossier's
                // CreatedDate. The casts require the columns to come back as long, int, bool, int
                // and DateTime.
                versions.Add(new F2Dossier.VersionEntry((long)row["nodeid"], (int)row["VersionNumber"], (bool)row["Activeversion"], (int)row["NumberOfVersions"], (DateTime)(row["VersionCreatedDate"] == DBNull.Value ? row["CreatedDate"] : row["VersionCreatedDate"])));
            }

            // Entries follow the order in which the search returns rows, with no sorting here.
            return versions;
        }

        #endregion
    }
}
