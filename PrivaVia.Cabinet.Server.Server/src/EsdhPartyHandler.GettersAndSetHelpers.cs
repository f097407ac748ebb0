/*
 * Reads and writes the parties (sender, receivers, copy recipients, creator, responsible unit and
 * others) attached to a dossier or case node, each identified by a PartyType. The getters pass the
 * node id and type to shared helpers, and several list getters then reorder the result with
 * SortParties using stored ordering records. The single-party setters fetch the current party
 * through a delegate and compare it with the requested one: a null request deactivates, a missing
 * one is created, a changed DocId replaces and a same DocId updates in place. SetPartiesForCase
 * does the same for a whole list of one type and raises a CasePartyChangedDomainEvent on the case.
 */
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Product.F2.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public static partial class EsdhPartyHandler
    {
        #region Getters

        public static EsdhParty GetResponsibleUnit(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartyHelper(dossierNodeId, PartyType.ResponsibleUnit, userInfo);
        }

        public static EsdhPartyWithId GetResponsibleUnitWithId(long dossierNodeId)
        {
            return GetNodePartyWithIdHelper(dossierNodeId, PartyType.ResponsibleUnit);
        }

        public static EsdhPartyWithAccess GetResponsibleUnitWithAccess(long dossierNodeId)
        {
            return GetNodePartyWithAccessHelper(dossierNodeId, PartyType.ResponsibleUnit);
        }

        public static EsdhParty GetSender(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartyHelper(dossierNodeId, PartyType.Sender, userInfo);
        }

        public static EsdhPartyWithId GetSenderWithId(long dossierNodeId)
        {
            return GetNodePartyWithIdHelper(dossierNodeId, PartyType.Sender);
        }

        /// <summary>
        /// Unlike receivers, CC and BCC, reply-to parties are returned in helper order without
        /// SortParties.
        /// </summary>
        public static List<EsdhParty> GetReplyTo(long dossierNodeId, UserInfo userInfo, bool excludeFromDistributionList)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.ReplyTo, userInfo, excludeFromDistributionList);
        }

        /// <summary>
        /// Linear search that yields null when no ordering row exists for the id; it runs for both
        /// sides of every comparison, so its cost grows with list length times ordering count.
        /// </summary>
        private static NodePartyOrdering GetOrderingFromId(List<NodePartyOrdering> ordering, long id)
        {
            return ordering.FirstOrDefault(o => o.NodeParty_Id == id);
        }

        /// <summary>
        /// Sorts in place: parties without an ordering record come first by Id, then the rest by
        /// SequenceNumber with Id as tie breaker. Example: Id 5 (no record), Id 3 (seq 2), Id 9
        /// (seq 1) sorts to 5, 9, 3.
        /// </summary>
        internal static void SortParties(List<EsdhParty> parties)
        {
            // Lists of zero or one party skip the ordering lookup entirely.
            if (parties.Count > 1)
            {
                // The comparer reads Id.Value for every party, so lists of two or more are
                // expected to hold only parties that have an Id.
                List<NodePartyOrdering> ordering = new NodePartyOrderingHandler().GetFromNodePartyIds(parties.Where(p => p.Id.HasValue).Select(p => p.Id.Value).ToList());
                parties.Sort((x, y) =>
                {
                    NodePartyOrdering a = GetOrderingFromId(ordering, x.Id.Value);
                    NodePartyOrdering b = GetOrderingFromId(ordering, y.Id.Value);
                    // With no ordering for either party, falling back to Id keeps the result
                    // stable across calls.
                    if (a == null && b == null)
                    {
                        if (x.Id.Value == y.Id.Value)
                            return 0;

                        if (x.Id.Value < y.Id.Value)
                            return -1;

                        return 1;
                    }
                    // A party with no ordering record sorts before any party that has one.
                    if (a == null)
                        return -1;
                    if (b == null)
                        return 1;
                    // Equal sequence numbers are broken by Id so the comparer never reports two
                    // distinct parties as equal.
                    if (a.SequenceNumber == b.SequenceNumber)
                    {
                        if (x.Id.Value == y.Id.Value)
                            return 0;

                        if (x.Id.Value < y.Id.Value)
                            return -1;

                        return 1;
                    }
                    if (a.SequenceNumber < b.SequenceNumber)
                        return -1;
                    return 1;
                });
            }
        }

        /// <summary>
        /// Receivers are sorted here, while GetReceiversWithId returns helper order unchanged.
        /// </summary>
        public static List<EsdhParty> GetReceivers(long dossierNodeId, UserInfo userInfo, bool excludeFromDistributionList)
        {
            List<EsdhParty> parties = GetNodePartiesHelper(dossierNodeId, PartyType.Receiver, userInfo, excludeFromDistributionList);
            SortParties(parties);
            return parties;
        }

        public static List<EsdhPartyWithId> GetReceiversWithId(long dossierNodeId, bool excludeFromDistributionList)
        {
            return GetNodePartiesWithIdHelper(dossierNodeId, PartyType.Receiver, excludeFromDistributionList);
        }

        /// <summary>
        /// This overload passes false, so parties on distribution lists stay in the result.
        /// </summary>
        public static List<EsdhParty> GetReceivers(long dossierNodeId, UserInfo userInfo)
        {
            return GetReceivers(dossierNodeId, userInfo, false);
        }

        public static List<EsdhPartyWithId> GetReceiversWithId(long dossierNodeId)
        {
            return GetReceiversWithId(dossierNodeId, false);
        }

        /// <summary>
        /// Combines sender, receivers, BCC and CC in one sorted list, honouring the caller's
        /// distribution-list exclusion flag.
        /// </summary>
        public static List<EsdhParty> GetSenderAndAllReceivers(GetSenderAndAllReceiversArgs args, UserInfo userInfo)
        {
            return GetPartiesOfType(args.DossierNodeId, userInfo, e => e.Type == PartyType.Sender || e.Type == PartyType.Receiver || e.Type == PartyType.BCCReceiver || e.Type == PartyType.CopyTo, true, args.ExcludePartiesFromDistributionList);
        }

        /// <summary>
        /// Receiver, SpecificReceiver, BCC and CoverNoteRecipient only; CopyTo is not included, and
        /// distribution-list parties are kept because the exclusion flag is left at false.
        /// </summary>
        public static List<EsdhParty> GetAllReceivers(long dossierNodeId, UserInfo userInfo, bool sortParties = true)
        {
            return GetPartiesOfType(dossierNodeId, userInfo,
                                    e =>
                                    e.Type == PartyType.Receiver || e.Type == PartyType.SpecificReceiver || e.Type == PartyType.BCCReceiver ||
                                    e.Type == PartyType.CoverNoteRecipient, sortParties);

        }

        /// <summary>
        /// Loads all parties of the node once and filters them in memory with the predicate, so one
        /// fetch serves several party types.
        /// </summary>
        private static List<EsdhParty> GetPartiesOfType(long dossierNodeId, UserInfo userInfo, Func<EsdhParty, bool> wherePredicate, bool sortParties = true, bool excludePartiesFromDistributionList=false)
        {
            List<EsdhParty> partiesOfType = GetNodeParties(dossierNodeId, userInfo, excludePartiesFromDistributionList).Where(wherePredicate).ToList();
            if (sortParties) SortParties(partiesOfType);
            return partiesOfType;
        }

        /// <summary>
        /// A call with only two arguments binds to the two-parameter overload below rather than
        /// this one; both sort CC parties the same way.
        /// </summary>
        public static List<EsdhParty> GetCCList(long dossierNodeId, UserInfo userInfo, bool excludeFromDistributionList = false)
        {
            List<EsdhParty> parties = GetNodePartiesHelper(dossierNodeId, PartyType.CopyTo, userInfo, excludeFromDistributionList);
            SortParties(parties);
            return parties;
        }

        public static List<EsdhParty> GetCCList(long dossierNodeId, UserInfo userInfo)
        {
            List<EsdhParty> parties = GetNodePartiesHelper(dossierNodeId, PartyType.CopyTo, userInfo, false);
            SortParties(parties);
            return parties;
        }

        public static List<EsdhPartyWithId> GetCCListWithId(long dossierNodeId)
        {
            return GetNodePartiesWithIdHelper(dossierNodeId, PartyType.CopyTo, false);
        }

        public static List<EsdhParty> GetReceiverRegistrations(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.ReceiverRegistration, userInfo, false);
        }

        public static EsdhParty GetSpecificSender(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartyHelper(dossierNodeId, PartyType.SpecificSender, userInfo);
        }

        /// <summary>
        /// Specific receivers, additional case workers and involved parties pass true for the
        /// exclusion flag, whereas the other list getters here pass false.
        /// </summary>
        public static List<EsdhParty> GetSpecificReceivers(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.SpecificReceiver, userInfo, true);
        }

        public static List<EsdhParty> GetAdditionalCaseWorkers(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.AdditionalCaseWorker, userInfo, true);
        }

        public static List<EsdhParty> GetInvolvedParties(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.InvolvedParty, userInfo, true);
        }

        public static EsdhParty GetCreator(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartyHelper(dossierNodeId, PartyType.Creator, userInfo);
        }

        public static EsdhPartyWithId GetCreatorWithId(long dossierNodeId)
        {
            return GetNodePartyWithIdHelper(dossierNodeId, PartyType.Creator);
        }

        public static EsdhPartyWithAccess GetCreatorWithAccess(long dossierNodeId)
        {
            return GetNodePartyWithAccessHelper(dossierNodeId, PartyType.Creator);
        }

        public static List<EsdhParty> GetBccList(long dossierNodeId, UserInfo userInfo, bool excludeFromDistributionList)
        {
            List<EsdhParty> parties = GetNodePartiesHelper(dossierNodeId, PartyType.BCCReceiver, userInfo, excludeFromDistributionList);
            SortParties(parties);
            return parties;
        }

        public static List<EsdhParty> GetBccList(long dossierNodeId, UserInfo userInfo)
        {
            List<EsdhParty> parties = GetNodePartiesHelper(dossierNodeId, PartyType.BCCReceiver, userInfo, false);
            SortParties(parties);
            return parties;
        }

        public static List<EsdhPartyWithId> GetBccListWithId(long dossierNodeId)
        {
            return GetNodePartiesWithIdHelper(dossierNodeId, PartyType.BCCReceiver, false);
        }

        public static List<EsdhParty> GetChatParticipants(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.ChatParticipant, userInfo, false);
        }

        public static List<EsdhPartyWithId> GetChatParticipantsWithId(long dossierNodeId)
        {
            return GetNodePartiesWithIdHelper(dossierNodeId, PartyType.ChatParticipant, false);
        }

        public static EsdhParty GetDossierAccessTypeRepresentation(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartyHelper(dossierNodeId, PartyType.DossierAccessTypeRepresentation, userInfo);
        }
        public static List<EsdhParty> GetRequisitioners(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.Requisitioner, userInfo, false);
        }

        public static List<EsdhParty> GetExecutors(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.Executor, userInfo, false);
        }

        public static List<EsdhParty> GetApprovers(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.Approver, userInfo, false);
        }

        public static List<EsdhParty> GetApprovalInfoRecipients(long dossierNodeId, UserInfo userInfo)
        {
            return GetNodePartiesHelper(dossierNodeId, PartyType.ApprovalInfoRecipient, userInfo, false);
        }
        /// <summary>
        /// A node can carry several observers, so the doc id is added as a bound parameter to the
        /// filter to pick one of them.
        /// </summary>
        public static EsdhParty GetObserverParty(long dossierNodeId, long partyDocId, UserInfo userInfo)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@docId"] = partyDocId;
            return GetNodePartyHelper(dossierNodeId, PartyType.Observer, "nodeParty.docId = @docId", parameters, userInfo);
        }

        public static EsdhPartyWithId GetObserverPartyWithId(long dossierNodeId, long partyDocId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@docId"] = partyDocId;
            return GetNodePartyWithIdHelper(dossierNodeId, PartyType.Observer, "nodeParty.docId = @docId", parameters);
        }
        #endregion

        #region Convenience Getters

        /// <summary>
        /// Uses the responsible unit only when no case worker is returned (null).
        /// </summary>
        public static EsdhParty GetResponsible(long dossierNodeId, UserInfo uinf)
        {
            return GetCaseWorker(dossierNodeId, uinf) ?? GetResponsibleUnit(dossierNodeId, uinf);
        }

        public static EsdhPartyWithId GetResponsibleWithId(long dossierNodeId)
        {
            return GetCaseWorkerWithId(dossierNodeId) ?? GetResponsibleUnitWithId(dossierNodeId);
        }

        #endregion

        #region Set interfaces 1 (Case)

        /// <summary>
        /// Reconciles one case party of a type with the requested value. The out flag is true only
        /// when a party was created or deactivated; an in-place update of the same DocId leaves it
        /// false but still raises the change event.
        /// </summary>
        private static EsdhParty SetCasePartyHelper(long caseNodeId, EsdhParty party, GetPartyWithIdHandler getExistingParty, PartyType partyType, EsdhUserInfo userInfo, out bool partyChanged, bool updateCase = true)
        {
            partyChanged = false;

            EsdhPartyWithId existingParty = getExistingParty(caseNodeId, userInfo);

            // A null request means removal: the current party is deactivated, and nothing happens
            // if none exists.
            if (party == null)
            {
                if (existingParty != null)
                {
                    DeactivateCaseNodeParty(existingParty, userInfo);
                    partyChanged = true;
                }
                return null;
            }

            // The caller's object is stamped with the type before comparing and writing,
            // overwriting any Type it carried.
            party.Type = partyType;

            if (existingParty == null)
            {
                partyChanged = true;
                // The change event is raised before the new party is created.
                PrivaVia.Utility.DomainEvents.Raise(new CasePartyChangedDomainEvent(userInfo, caseNodeId, updateCase));
                return CreateCaseParty(caseNodeId, party, userInfo);
            }

            // When the requested party equals the stored one, nothing is written, no event fires
            // and the caller's own object is returned.
            if (!party.Equals(existingParty))
            {
                // A different DocId means a different party, so the old row is deactivated and a
                // new one created instead of being repointed.
                if (party.DocId != existingParty.DocId)
                {
                    DeactivateCaseNodeParty(existingParty, userInfo);
                    party = CreateCaseParty(caseNodeId, party, userInfo);
                    partyChanged = true;
                }
                else
                {
                    // Copying the stored Id makes the update target the existing row rather than
                    // inserting.
                    party.Id = existingParty.Id;
                    UpdateNodePartyWithoutAccessCheck(caseNodeId, party, userInfo);
                }
                PrivaVia.Utility.DomainEvents.Raise(new CasePartyChangedDomainEvent(userInfo, caseNodeId, updateCase));
            }
            return party;
        }
        #endregion

        #region Set interfaces 2 (Dossier, not case)

        /// <summary>
        /// Dossier counterpart of SetCasePartyHelper: the same null, create, replace and update
        /// paths, but access changes go through updateDossierNodeAccesAction, skipCreateLocation is
        /// passed to creation and no domain event is raised.
        /// </summary>
        private static EsdhParty SetPartyHelper(F2Dossier dossier, EsdhParty party, GetPartyWithIdHandler getExistingParty, PartyType partyType, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userInfo, bool allowChangesToWriteAccess, out bool partyChanged, bool skipCreateLocation=false)
        {
            partyChanged = false;

            EsdhPartyWithId existingParty = getExistingParty(dossier.NodeId, userInfo);

            if (party == null)
            {
                if (existingParty != null)
                {
                    DeactivateDossierNodeParty(dossier, existingParty, updateDossierNodeAccesAction, userInfo);
                    partyChanged = true;
                }
                return null;
            }

            party.Type = partyType;

            if (existingParty == null)
            {
                partyChanged = true;
                return CreateDossierParty(dossier, party, updateDossierNodeAccesAction, userInfo, skipCreateLocation);
            }

            if (!party.Equals(existingParty))
            {
                if (party.DocId != existingParty.DocId)
                {
                    DeactivateDossierNodeParty(dossier, existingParty, updateDossierNodeAccesAction, userInfo);
                    if (!allowChangesToWriteAccess)
                    {
                        party.SetAccessRight(Product.F2.Common.F2UserSettings.DossierAccessControl.Read);
                    }
                    party = CreateDossierParty(dossier, party, updateDossierNodeAccesAction, userInfo, skipCreateLocation);
                    partyChanged = true;
                }
                else
                {
                    party.Id = existingParty.Id;
                    InternalUpdateNodeParty(dossier, party, userInfo, allowChangesToWriteAccess);
                }
            }

            return party;
        }
        #endregion

        #region Set interface (multiple parties)

        /// <summary>
        /// Convenience overload that drops the list of created parties.
        /// </summary>
        private static bool SetPartiesForCase(long caseNodeId, List<EsdhParty> partiesToBeSet, GetPartiesHandler getExistingParties, PartyType type, EsdhUserInfo userInfo, string partyIdSubsetClause = null, bool updateCase = true)
        {
            List<EsdhParty> partiesCreated = new List<EsdhParty>();
            return SetPartiesForCase(caseNodeId, partiesToBeSet, getExistingParties, type, userInfo, partyIdSubsetClause, out partiesCreated, updateCase);
        }

        /// <summary>
        /// Returns false and writes nothing when ComparePartyLists finds the stored and requested
        /// lists equal; otherwise it deactivates, creates and updates parties and returns true.
        /// </summary>
        public static bool SetPartiesForCase(long caseNodeId, List<EsdhParty> partiesToBeSet, GetPartiesHandler getExistingParties, PartyType type, EsdhUserInfo userInfo, string partyIdSubsetClause, out List<EsdhParty> partiesCreated, bool updateCase = true)
        {
            partiesCreated = new List<EsdhParty>();
            List<EsdhParty> existingParties = getExistingParties(caseNodeId, userInfo);
            if (ComparePartyLists(existingParties, partiesToBeSet, false))
                return false;

            // Ids of requested parties that already exist; these are kept out of deactivation.
            List<long> idsToSet = new List<long>();
            foreach (var party in partiesToBeSet)
            {
                if (party != null && party.Id != null)
                {
                    idsToSet.Add(party.Id.Value);
                }
            }

            // The type is bound as a parameter while ids are joined inline as numbers. Example:
            // ids 4 and 7 give "nodeParty.partyType = @partyType and nodeParty.id not in (4,7)",
            // and a subset clause is appended with "and" to narrow deactivation further.
            string whereClause = "nodeParty.partyType = @partyType";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@partyType"] = type;
            if (idsToSet.Count > 0)
                whereClause = string.Format("{0} and nodeParty.id not in ({1})", whereClause,
                    StringUtility.Utility.Join(",", idsToSet));
            if (!string.IsNullOrWhiteSpace(partyIdSubsetClause))
                whereClause = string.Format("{0} and {1}", whereClause, partyIdSubsetClause);

            // Stored parties of this type that are not in the requested list are deactivated
            // before any create or update.
            List<EsdhParty> obsoleteParties = GetNodeParties(caseNodeId, true, whereClause, parameters, userInfo, false);
            foreach (var obsoleteParty in obsoleteParties)
                DeactivateCaseNodeParty(obsoleteParty, userInfo);

            foreach (var party in partiesToBeSet)
            {
                // Null entries in the requested list are skipped without error.
                if (party == null) continue;
                party.Type = type;
                // A party is created when it has no Id or belongs to another node, as with one
                // copied from elsewhere. Example: Id 12 with NodeId 50 set on case 80 is created
                // anew; Id 12 with NodeId 80 or null is updated.
                if (party.Id == null || (party.NodeId != null && party.NodeId != caseNodeId))
                    partiesCreated.Add(CreateCaseParty(caseNodeId, party, userInfo));
                else
                    UpdateNodePartyWithoutAccessCheck(caseNodeId, party, userInfo);
            }

            // The event fires when anything was deactivated or the requested list has entries,
            // even if all of them were null.
            if (obsoleteParties.Any() || partiesToBeSet.Any())
            {
                PrivaVia.Utility.DomainEvents.Raise(new CasePartyChangedDomainEvent(userInfo, caseNodeId, updateCase));
            }

            return true;
        }

        #endregion
    }
}
