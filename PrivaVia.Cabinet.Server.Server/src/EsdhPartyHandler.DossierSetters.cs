using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Product.F2.Common;
using System.Transactions;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.NodeInfo;


namespace PrivaVia.Cabinet.Server.Server
{
    using NgDP;


    public static partial class EsdhPartyHandler
    {
        #region Private static methods

        private static bool SetPartiesForDossier(F2Dossier dossier, List<EsdhParty> parties, GetPartiesHandler getExistingParties, PartyType type, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo, bool allowChangesToWriteAccess, bool skipCreateLocation = false)
        {
            bool allowedToChangeWriteAccess = allowChangesToWriteAccess && dossier.CanEdit();
            // The existing list is compared with write access only when write changes are allowed
            // and the dossier can be edited. If the lists match, nothing is written and false is
            // returned, so callers can tell that no change was made.
            bool sameParties = ComparePartyLists(getExistingParties(dossier.NodeId, userInfo), parties, allowedToChangeWriteAccess);
            if (sameParties)
                return false;

            // Only parties that already have a stored id are collected here. New parties (Id null)
            // and null entries are left out, so they never shield an existing row from being
            // deactivated.
            List<long> ids = new List<long>();
            foreach (var p in parties)
            {
                if (p != null && p.Id != null)
                    ids.Add(p.Id.Value);
            }

            string whereClause = "nodeParty.partyType = @partyType";
            Dictionary<string, object> queryArguments = new Dictionary<string, object>();
            queryArguments["@partyType"] = type;
            // The ids are longs, so the joined list holds only digits and commas. With no ids
            // there is no "not in" clause, and every stored party of this type on the dossier gets
            // deactivated. For example, ids 4 and 9 give "nodeParty.partyType = @partyType and
            // nodeParty.id not in (4,9)".
            if (ids.Count > 0)
                whereClause = string.Format("{0} and nodeParty.id not in ({1})", whereClause,
                    PrivaVia.StringUtility.Utility.Join(",", ids));
            // Stale parties are deactivated before any are created or updated. Parties kept in the
            // list are excluded by id, so they are never touched by this step.
            List<EsdhPartyWithId> deletedDossierNodeParties = GetNodePartiesWithId(dossier.NodeId, whereClause, queryArguments);
            // Removes those EsdhPartyWithId's which aren't part of the provided parties
            foreach (EsdhPartyWithId p in deletedDossierNodeParties)
                DeactivateDossierNodeParty(dossier, p, updateDossierNodeAccesAction, userInfo);

            foreach (var p in parties)
            {
                if (p == null)
                    continue;
                p.Type = type;
                // A party whose NodeId points at another node is treated as a copy. It is re-homed
                // to this dossier and stored as a new row rather than updated in place.
                if (p.NodeId != null && p.NodeId != dossier.NodeId)
                {
                    p.NodeId = dossier.NodeId;
                    EsdhParty pFromDB = null;
                    // The copied party is refreshed from its source: the email lookup when a
                    // specific email is set, otherwise the party registry by DocId. With neither a
                    // specific email nor a DocId, the copy keeps its own name and email.
                    if (!string.IsNullOrEmpty(p.SpecificPartyEmail))
                    {
                        pFromDB = GetPartyFromEmail(p.SpecificPartyEmail, p.SpecificPartyName, true, true, false, userInfo);
                    }
                    else
                    {
                        pFromDB = p.DocId == null ? null : GetPartyFromPartyRegistry(p.DocId.Value, p.MembershipId, userInfo);
                    }
                    if (pFromDB != null)
                    {
                        if (pFromDB.EMail != p.EMail)
                        {
                            // The SentBy fields only follow the refreshed value when they held the
                            // party's own old value. A separately chosen sent-by address or name
                            // stays unchanged.
                            if (p.SentByEmailAdress == p.EMail)
                                p.SentByEmailAdress = pFromDB.EMail;
                            p.EMail = pFromDB.EMail;
                        }
                        if (pFromDB.Name != p.Name)
                        {
                            if (p.SentByName == p.Name)
                                p.SentByName = pFromDB.Name;
                            p.Name = pFromDB.Name;
                        }
                    }
                    // Each party is created with HandledByMe, so node access is not recomputed
                    // once per party. The single recompute happens at the end, if the caller asked
                    // for it.
                    EsdhParty newPartyCreated = CreateDossierParty(dossier, p, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, userInfo, skipCreateLocation);
                    // The new id is written back into the caller's list. maintainNodePartyOrder
                    // depends on every entry having an Id afterwards.
                    p.Id = newPartyCreated.Id;
                }
                else
                {
                    if (p.Id != null)
                    {
                        InternalUpdateNodeParty(dossier, p, userInfo, allowChangesToWriteAccess);
                    }
                    else
                    {
                        // When write changes are not allowed, new parties are forced to read-only
                        // so they cannot gain write access through this path. Existing parties get
                        // the flag passed to InternalUpdateNodeParty instead.
                        if (!allowChangesToWriteAccess)
                            p.SetAccessRight(Product.F2.Common.F2UserSettings.DossierAccessControl.Read);

                        EsdhParty newPartyCreated = CreateDossierParty(dossier, p, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, userInfo, skipCreateLocation);
                        p.Id = newPartyCreated.Id;
                    }
                }
            }

            // Mail recipients are also saved through the NgDP data service together with the
            // current sender. This runs after the ids have been assigned above.
            if (type == PartyType.Receiver)
            {
                EsdhParty partyFromMail = GetSender(dossier.NodeId, userInfo);
                new NgDP.NgDPDossierDataService().SaveDefault(partyFromMail, dossier.NodeId, parties, false);
            }

            // Node access is recomputed only once, after all deactivations and creations. It is
            // skipped when the caller will do it later.
            if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
            return true;
        }

        /// <summary>
        /// Makes sure that the parties will be added as additional units, with read access.
        /// Deletes units which are not part of the provided additionalUnits-list.
        /// </summary>
        public static void SetAdditionalUnits(F2Dossier dossier, List<EsdhParty> additionalUnits,
                                                UpdateDossierNodeAccesAction updateDossierNodeAccesAction, bool updateNodeInfo, EsdhUserInfo userInfo, bool skipCreateLocation = false)
        {
            // Sets read access for all
            if (additionalUnits != null)
            {
                // Every unit is given read access, including external ones. Unlike
                // SetInvolvedParties, there is no IsExternal check here.
                foreach (var p in additionalUnits)
                    p.ReadAccessToNode = true;
            }

            // dossiers with write access can be edited
            bool writeAccess = true;

            // This snapshot is taken before any change. The lambda returns the same list, so both
            // the equality check and the "newly added" test below compare against the state before
            // the call.
            var oldAdditionalUnits = GetAdditionalUnits(dossier.NodeId, userInfo);
            GetPartiesHandler getExisitingAdditional = (did, ui) => oldAdditionalUnits;

            SetPartiesForDossier(dossier, additionalUnits, getExisitingAdditional, PartyType.AdditionalUnit, updateDossierNodeAccesAction, userInfo, writeAccess, skipCreateLocation);

            // Inbox events and node info are written only for units whose DocId was not already
            // among the old additional units. Re-saving an unchanged unit therefore creates no
            // duplicate events.
            if (updateNodeInfo)
                CurrentUser.Session.Impersonate(userInfo, (uinf) =>
                {
                    F2NodeInfoHandler nodeHandler = new F2NodeInfoHandler();
                    foreach (EsdhParty party in additionalUnits)
                    {
                        if (party.DocId != null &&
                            !oldAdditionalUnits.Exists(p => p.DocId != null && party.DocId.Value == p.DocId.Value))
                        {
                            new F2DossierEventHandler(userInfo).Create(dossier.NodeId, F2DossierEvent.F2DossierEventTypes.AddedToInbox, party.DocId.Value);
                            // mark all as processed, no need to send a notification mail when you are added
                            party.AddedToInboxDate = DateTime.Now;
                            F2NodeInfo info = new F2NodeInfo(dossier.NodeId, party.DocId, NodeInfoTypes.SupplUnit, "F2Client",
                             __("The unit has been added as a supplementary unit"), null);
                            nodeHandler.CreateNewNodeInfo(info);
                        }
                    }
                });
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Makes sure that the EsdhPerson will be set as the new caseworker, old caseworker removed (if new received).
        /// This relationship is saved in F2Info.CaseWorker and the EsdhPerson will recieve the rights in F2Info.CaseWorkersNodeAccess
        /// </summary>
        private static EsdhParty SetCaseWorker(F2Dossier dossier, EsdhParty caseworker,
                                UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo uinf, bool skipCreateLocation = false)
        {
            // if someone is removing current CW (which should be responsible), then make sure that the creator is the only one still having access
            if (caseworker == null)
            {
                // When the caseworker is cleared and there is no responsible unit, the creator
                // gets write access back, so the dossier is never left without a writer.
                if (GetResponsibleUnitWithId(dossier.NodeId) == null)
                    GiveWriteAccessToNode(GetCreatorWithId(dossier.NodeId));
            }
            else
            {
                caseworker.ReadAccessToNode = true;
                caseworker.WriteAccessToNode = true;
                // A real caseworker takes over write access, so the creator's write right is
                // removed first.
                RemoveCreatorPrivileges(dossier, updateDossierNodeAccesAction);
            }
            bool notUsed;
            // The bool out value returned by SetPartyHelper is not needed here.
            return SetPartyHelper(dossier, caseworker, GetCaseWorker, PartyType.CaseWorker, updateDossierNodeAccesAction, uinf, true, out notUsed, skipCreateLocation);
        }

        private static void RemoveCreatorPrivileges(F2Dossier dossier,
            UpdateDossierNodeAccesAction updateDossierNodeAccesAction)
        {
            EsdhPartyWithAccess creatorWithAccess = GetCreatorWithAccess(dossier.NodeId);
            if (creatorWithAccess != null)
            {
                // Only write access is removed. The creator keeps read access.
                if (creatorWithAccess.WriteAccessToNode)
                    RemoveWriteAccessToNode(creatorWithAccess);
            }
            if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
        }

        /// <summary>
        /// Makes sure that the EsdhPerson will be set as the new responsibleUnit, old responsibleUnit removed (if new received).
        /// This relationship is saved in F2Info.ResponsibleUnit and the EsdhPerson will recieve the rights to this node in F2Info.ResponsibleUnitsNodeAccess
        /// </summary>
        public static void SetResponsibleUnit(F2Dossier dossier, EsdhParty responsibleUnit, bool readAccessToNode, bool writeAccessToNode,
                                                UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo, bool skipCreateLocation = false)
        {
            // If it's a reset to nothing, make sure that the creator is the only one still having access writeaccesstonode = true
            if (responsibleUnit == null)
            {
                // This mirrors SetCaseWorker: when there is no caseworker, the creator regains
                // write access once the responsible unit is cleared.
                if (GetCaseWorkerWithId(dossier.NodeId) == null)
                    GiveWriteAccessToNode(GetCreatorWithId(dossier.NodeId));
            }
            else
            {
                responsibleUnit.ReadAccessToNode = readAccessToNode;
                responsibleUnit.WriteAccessToNode = writeAccessToNode;

                // Make sure the creator doesn't have writeAccess anymore if responsibleUnit is provided
                EsdhPartyWithAccess creatorWithAccess = GetCreatorWithAccess(dossier.NodeId);
                // A responsible unit takes over write access from the creator. The creator keeps
                // read access.
                if (creatorWithAccess != null && creatorWithAccess.WriteAccessToNode)
                    RemoveWriteAccessToNode(creatorWithAccess);
            }
            bool notUsed;
            SetPartyHelper(dossier, responsibleUnit, GetResponsibleUnit, PartyType.ResponsibleUnit,
                        updateDossierNodeAccesAction, userInfo, true, out notUsed, skipCreateLocation);
            
            // Hent node igen for sikre sig at CW.CaseWorkersNodeAccess, som returneres er opdateret i henhold til seneste AccessControl settings.
            EsdhPartyWithAccess responsibleUnitWithAccess = GetResponsibleUnitWithAccess(dossier.NodeId);
            if (responsibleUnitWithAccess != null)
            {
                if (readAccessToNode && !responsibleUnitWithAccess.ReadAccessToNode)
                    GiveReadAccessToNode(responsibleUnitWithAccess);
                if (writeAccessToNode && !responsibleUnitWithAccess.WriteAccessToNode)
                    GiveWriteAccessToNode(responsibleUnitWithAccess);
                if (!writeAccessToNode && responsibleUnitWithAccess.WriteAccessToNode)
                    RemoveWriteAccessToNode(responsibleUnitWithAccess);
            }

            // Node access is recomputed after the corrections above, so it reflects the final
            // rights.
            if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
        }

        /// <summary>
        /// Makes sure that the EsdhPerson or organization will be set as the new sender, old sender removed (if new received).
        /// This relationship is saved in F2Info.Sender. It will be verify that the sender has rights to access this node.
        /// </summary>
        public static EsdhParty SetSender(F2Dossier dossier, EsdhParty sender, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo, out bool senderChanged, bool skipCreateLocation = false)
        {
            // Once the dossier has been sent, the sender is locked, except for dossiers imported
            // from mail.
            if (dossier.MailSendDate != null && !dossier.IsImportedFromMail)
            {
                EsdhParty existingSender = GetSender(dossier.NodeId, userInfo);
                // The call is allowed when both senders are null or when the existing sender is
                // not really changed. It is also allowed when the same stored row (same Id, no
                // DocId) is passed back in. Anything else throws.
                bool unchanged = (existingSender == null && sender == null) || (existingSender != null && !existingSender.IsPartyReallyChanged(sender));
                if (!unchanged && !(existingSender != null && sender != null && existingSender.DocId == null && existingSender.Id != null && existingSender.Id == sender.Id))
                    throw new ValidationException(_("Cannot change sender, since the dossier has already been sent"));
            }
            
            // An internal sender gets read access only after sending. Before that, the flag is set
            // to false. External senders are left as they are.
            if (sender != null && !sender.IsExternal)
                sender.ReadAccessToNode = (dossier.MailSendDate != null);

            // senderChanged comes from SetPartyHelper and is passed straight to the caller.
            return SetPartyHelper(dossier, sender, GetSender, PartyType.Sender,
                updateDossierNodeAccesAction, userInfo, false, out senderChanged, skipCreateLocation);
        }

        /// <summary>
        /// Makes sure that the EsdhPersons or organizations will be set as the new receivers, old receivers removed (if new received).
        /// This relationship is saved in F2Info.Recievers. It will be verify that the receivers have rights to access this node.
        /// </summary>
        public static bool SetReceivers(F2Dossier dossier, List<EsdhParty> receivers, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
                                                    EsdhUserInfo userInfo)
        {
            if (receivers != null)
            {
                // Null entries are skipped here, in SetPartiesForDossier and in
                // maintainNodePartyOrder, which also accepts a null list.
                foreach (var receiver in receivers.Where(receiver => receiver != null))
                {
                    // Internal recipients get read access only once the dossier has been sent.
                    if (dossier.MailSendDate != null && !receiver.IsExternal)
                        receiver.ReadAccessToNode = true;
                    receiver.IsReceiver = true;
                }
            }
            bool changedMailRecipients = SetPartiesForDossier(dossier, receivers, GetReceivers, PartyType.Receiver, updateDossierNodeAccesAction, userInfo, false);
            // The order must be kept after saving, because the ids assigned by
            // SetPartiesForDossier are what it stores the order against.
            maintainNodePartyOrder(receivers);
            return changedMailRecipients;
        }

        /// <summary>
        /// Makes sure that the EsdhPersons or organizations will be set as the new cclist recipients, old cclist recipients removed (if new received).
        /// This relationship is saved in F2Info.CC. It will be verify that the receivers have rights to access this node.
        /// </summary>
        public static bool SetCCList(F2Dossier dossier, List<EsdhParty> ccList, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
                                                    EsdhUserInfo userInfo)
        {
            if (ccList != null)
            {
                foreach (EsdhParty cc in ccList)
                {
                    // The CC entries are dereferenced without a null check, so the list must not
                    // contain nulls.
                    if (dossier.MailSendDate != null && !cc.IsExternal)
                        cc.ReadAccessToNode = true;
                    cc.IsReceiver = true;
                }
            }

            bool changedMailRecipients = SetPartiesForDossier(dossier, ccList, GetCCList, PartyType.CopyTo, updateDossierNodeAccesAction, userInfo, false);
            // As with receivers, the ordering step needs every non-null entry to have an Id.
            maintainNodePartyOrder(ccList);
            return changedMailRecipients;
        }

        /// <summary>
        /// Stores each party's position in the list, 0 to n-1, against its node party id. The
        /// orderings returned are compared position by position with the list. A different count or
        /// any id out of place rewrites all positions. For example, ids [7, 3] against stored [3,
        /// 7] saves 7→0 and 3→1.
        /// </summary>
        internal static void maintainNodePartyOrder(List<EsdhParty> parties)
        {
            if (parties == null)
                return;
            parties = parties.Where(p => p != null).ToList();
            var nodePartyOrderingHandler = new NodePartyOrderingHandler();
            var orderings = nodePartyOrderingHandler.GetFromNodePartyIds(parties.Select(p => p.Id.Value).ToList());
            var mustUpdateOrderingNumbers = parties.Count != orderings.Count;
            if (!mustUpdateOrderingNumbers)
            {
                for (int i = 0; i < parties.Count; i++)
                {
                    EsdhParty party = parties[i];
                    NodePartyOrdering ordering = orderings[i];
                    mustUpdateOrderingNumbers = party.Id != ordering.NodeParty_Id;
                    if (mustUpdateOrderingNumbers)
                        break;
                }
            }
            if (mustUpdateOrderingNumbers)
            {
                for (int i = 0; i < parties.Count; i++)
                {
                    EsdhParty party = parties[i];
                    nodePartyOrderingHandler.Save(party.Id.Value, i);
                }
            }
        }
        
        /// <summary>
        /// Makes sure that the EsdhPersons or organizations will be set as the new receiver registrations, old receiver registrations removed (if new received).
        /// This relationship is saved in F2Info.Recievers and the receivers will recieve the rights in F2Info.MailRecipientsNodeAccess
        /// </summary>
        public static void SetReceiverRegistrations(F2Dossier dossier, List<EsdhParty> receiverRegistrations,
                                                UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo)
        {
            // Sets read access for all internal parties
            if (receiverRegistrations != null)
            {
                // External receiver registrations keep whatever read flag they already have. Only
                // internal ones are forced to read access.
                foreach (var receiver in receiverRegistrations)
                {
                    if(!receiver.IsExternal)
                        receiver.ReadAccessToNode = true;
                }
            }
            SetPartiesForDossier(dossier, receiverRegistrations, GetReceiverRegistrations, PartyType.ReceiverRegistration, updateDossierNodeAccesAction, userInfo, false);
        }
        
        /// <summary>
        /// Makes sure that the EsdhPerson or organization will be set as the new specific sender, old specific sender removed (if new received).
        /// It will be verify that the specific sender has rights to access this node.
        /// </summary>
        public static EsdhParty SetSpecificSender(F2Dossier dossier, EsdhParty party, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
                                                    EsdhUserInfo userInfo)
        {
            // An internal specific sender always gets read access, whether or not the dossier has
            // been sent, unlike SetSender.
            if (party != null && !party.IsExternal)
                party.ReadAccessToNode = true;
            bool notUsed;
            return SetPartyHelper(dossier, party, GetSpecificSender, PartyType.SpecificSender,
                updateDossierNodeAccesAction, userInfo, false, out notUsed);
        }

        /// <summary>
        /// Makes sure that the EsdhPersons or organizations will be set as the new specific receivers, old specific receivers removed (if new received).
        /// It will be verify that the specific receivers have rights to access this node.
        /// </summary>
        public static void SetSpecificReceivers(F2Dossier dossier, List<EsdhParty> specificReceivers, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
                                                    EsdhUserInfo userInfo)
        {
            // Sets read access for all internal parties
            if (specificReceivers != null)
            {
                foreach (var receiver in specificReceivers)
                {
                    if (!receiver.IsExternal)
                        receiver.ReadAccessToNode = true;
                }
            }
            SetPartiesForDossier(dossier, specificReceivers, GetSpecificReceivers, PartyType.SpecificReceiver, updateDossierNodeAccesAction, userInfo, false);
        }

        /// <summary>
        /// Makes sure that the EsdhPerson will be added to F2Info.AdditionalCaseWorkers, with provided access rights.
        /// Deletes users who are not part of the provided additionalCaseWorkers-list.
        /// </summary>
        public static void SetAdditionalCaseWorkers(F2Dossier dossier, List<EsdhParty> additionalCaseWorkers,
                                                UpdateDossierNodeAccesAction updateDossierNodeAccesAction, bool updateNodeInfo, EsdhUserInfo userInfo, bool skipCreateLocation = false)
        {
            // Sets read access for all
            if (additionalCaseWorkers != null)
            {
                // Every additional caseworker gets read access, including external ones. Write
                // access is left as given, because writeAccess = true lets SetPartiesForDossier
                // apply it.
                foreach (var p in additionalCaseWorkers)
                    p.ReadAccessToNode = true;
            }

            // dossiers with write access can be edited
            bool writeAccess = true;

            // This snapshot is taken before any change and is reused both for the comparison and
            // for detecting newly added caseworkers.
            var oldAdditionalCaseWorkers = GetAdditionalCaseWorkers(dossier.NodeId, userInfo);
            GetPartiesHandler getExisitingAdditional = (did, ui) => oldAdditionalCaseWorkers;

            SetPartiesForDossier(dossier, additionalCaseWorkers, getExisitingAdditional, PartyType.AdditionalCaseWorker, updateDossierNodeAccesAction, userInfo, writeAccess, skipCreateLocation);

            // Node info and events are written while impersonating userInfo. Only caseworkers with
            // a DocId that were not present before get an inbox event.
            if (updateNodeInfo)
                CurrentUser.Session.Impersonate(userInfo, (uinf) =>
                {
                    F2NodeInfoHandler nodeHandler = new F2NodeInfoHandler();
                    foreach (EsdhParty party in additionalCaseWorkers)
                    {
                        if (party.DocId != null &&
                            !oldAdditionalCaseWorkers.Exists(p => p.DocId != null && party.DocId.Value == p.DocId.Value))
                        {
                            new F2DossierEventHandler(userInfo).Create(dossier.NodeId, F2DossierEvent.F2DossierEventTypes.AddedToInbox, party.DocId.Value);
                            // mark all as processed, no need to send a notification mail when you are added
                            party.AddedToInboxDate = DateTime.Now;
                            F2NodeInfo info = new F2NodeInfo(dossier.NodeId, party.DocId, NodeInfoTypes.SupplCaseWorker, "F2Client",
                             __("You have been added as a supplementary Caseworker"), null);
                            nodeHandler.CreateNewNodeInfo(info);
                        }
                    }
                });
        }

        /// <summary>
        /// Makes sure that the parties will be set as the involved parties of the dossier.
        /// Deletes parties which are not part of the provided involvedParties-list.
        /// </summary>
        public static void SetInvolvedParties(F2Dossier dossier, List<EsdhParty> involvedParties,
                                                UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo)
        {
            // Sets read access for all internal parties
            if (involvedParties != null)
            {
                foreach (var p in involvedParties)
                {
                    // Only internal involved parties are given read access. External parties keep
                    // the flag they came with.
                    if (!p.IsExternal)
                        p.ReadAccessToNode = true;
                }
            }
            SetPartiesForDossier(dossier, involvedParties, GetInvolvedParties, PartyType.InvolvedParty, updateDossierNodeAccesAction, userInfo, false);
        }

        /// <summary>
        /// Makes sure that the EsdhPerson or organization will be set as the new creator, old creator removed (if new received).
        /// This relationship is saved in F2Info.Creator. It will be verify that the creator has rights to access this node.
        /// </summary>
        public static EsdhParty SetCreator(F2Dossier dossier, EsdhParty creator,
                                    UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo, bool skipCreateLocation = false)
        {
            if (creator != null)
            {
                creator.ReadAccessToNode = true;
                // Verify if current solveUserCaseWorker and solveUserResponsibleUnit is null, then this creator is also the responsible unit (with writeaccess)
                creator.WriteAccessToNode = GetResponsible(dossier.NodeId, userInfo) == null;

                // For dossiers imported from mail, the creator gets an inbox event. creator.DocId
                // must be set on this path, or .Value throws.
                if (dossier.IsImportedFromMail)
                    new F2DossierEventHandler(userInfo).Create(dossier.NodeId, F2DossierEvent.F2DossierEventTypes.AddedToInbox, creator.DocId.Value);
            }

            bool notUsed;
            // Creator changes may alter write access, so true is passed for allowing access
            // changes.
            return SetPartyHelper(dossier, creator, GetCreator, PartyType.Creator,
                updateDossierNodeAccesAction, userInfo, true, out notUsed, skipCreateLocation);
        }

        /// <summary>
        /// Makes sure that the EsdhPersons or organizations will be set as the new BCC recipients, old BCC recipients removed (if new received).
        /// This relationship is saved in F2Info.BCC. It will be verify that the receivers have rights to access this node.
        /// </summary>
        public static bool SetBccList(F2Dossier dossier, List<EsdhParty> bccList, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
                                                    EsdhUserInfo userInfo)
        {
            if (bccList != null)
            {
                foreach (EsdhParty bcc in bccList)
                {
                    // Internal BCC recipients get read access only once the dossier has been sent.
                    if (dossier.MailSendDate != null && !bcc.IsExternal)
                        bcc.ReadAccessToNode = true;
                    bcc.IsReceiver = true;
                }
            }

            bool changedMailRecipients = SetPartiesForDossier(dossier, bccList, GetBccList, PartyType.BCCReceiver, updateDossierNodeAccesAction, userInfo, false);
            // The BCC list is ordered like receivers and CC, so every non-null entry must have an
            // Id.
            maintainNodePartyOrder(bccList);
            return changedMailRecipients;
        }

        #endregion
    }
}
