/*
 * Adds supplementary parties (supporting units and caseworkers) to a dossier, or replaces them.
 * AddSupplementaryParties first refuses the change when the dossier's case is closed, when the
 * user may not edit involved parties, or when someone holds the dossier as editor. It then expands
 * distribution lists and splits the result into organizations and persons. Each group is merged
 * into the dossier's current list and saved through EsdhPartyHandler, and afterwards node access,
 * dossier metadata and user interaction are updated. ReplaceSupplementaryParties instead hands the
 * given lists to the dossier update as they are.
 */
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public class AddSupplementaryPartiesService
    {
        /// <summary>
        /// Localizes a message template; the extra arguments fill its numbered placeholders.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved from the container on every access; nothing is cached on the service.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public AddSupplementaryPartiesService()
        {
        }

        // NOTE does not handle replacing existing parties
        public void AddSupplementaryParties(List<EsdhParty> supplementaryParties, long dossierId, UserInteractionArgs userInteractionArgs)
        {
            var dossierHandler = new F2DossierHandler();

            var dossier = dossierHandler.ProtectedRead(dossierId, true);

            if (dossier.IsOnCase)
            {
                // The closed-case check applies only when the dossier belongs to a case.
                if (dossierHandler.BlockOperationBecauseCaseIsClosed(dossier))
                {
                    throw new ValidationException(_("The dossier cannot be edited because it belongs to a closed case."));
                }
            }
            // Check update rights!
            if (!dossier.CanEditInvolved())
            {
                throw new AccessDeniedException(_("Supplementary caseworkers can't be added to the dossier '{0}' id '{1}'", dossier.Title, dossier.DocumentNumber));
            }

            // Editors are looked up under "doc-" plus the node id. Any entry counts as a lock, and
            // the first editor's name and start time go into the message.
            var editors = DocumentEditorsHandler.GetDocumentEditors("doc-" + dossier.NodeId.ToString(), CurrentUserInfo);
            if (editors.Count > 0)
            {
                throw new ValidationException(
                    _("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossier.Title, editors[0].UserName,
                      editors[0].StartTime.ToDefaultDateTimeString()), false, true);
            }


            // Unfold distribution lists
            var unfoldedSuppParticipants = UnfoldDistributionLists(supplementaryParties);

            // Sort out supporting units vs supporting caseworkers
            var orgs = new List<EsdhParty>(unfoldedSuppParticipants.Count);
            var persons = new List<EsdhParty>(unfoldedSuppParticipants.Count);

            foreach (var party in unfoldedSuppParticipants)
            {
                if (party.IsOrganization)
                {
                    orgs.Add(party);
                    continue;
                }

                if (!party.IsOrganization)
                {
                    persons.Add(party);
                }
            }
            // Add to respective lists 
            if (orgs.Any())
            {
                var supportingUnits = EsdhPartyHandler.GetAdditionalUnits(dossierId, CurrentUserInfo);

                foreach (var org in orgs)
                {
                    // If not exists add
                    if (!supportingUnits.Any(p => p.DocId == org.DocId))
                    {
                        supportingUnits.Add(org);
                        continue;
                    }
                    // Exists => update access flags
                    var orgToUpdate = supportingUnits.First(p => p.DocId == org.DocId);
                    orgToUpdate.WriteAccessToNode = org.WriteAccessToNode || orgToUpdate.WriteAccessToNode;
                    orgToUpdate.DocumentWriteAccess = org.DocumentWriteAccess || orgToUpdate.DocumentWriteAccess;
                }

                // Save
                EsdhPartyHandler.SetAdditionalUnits(dossier, supportingUnits, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, true, CurrentUserInfo);
            }

            if (persons.Any())
            {
                var supportingCaseworkers = EsdhPartyHandler.GetAdditionalCaseWorkers(dossierId, CurrentUserInfo);

                foreach (var person in persons)
                {
                    // If not exists add
                    if (!supportingCaseworkers.Any(p => p.MembershipId == person.MembershipId))
                    {
                        supportingCaseworkers.Add(person);
                        continue;
                    }
                    // Exists => update access flags
                    var personToUpdate = supportingCaseworkers.First(p => p.MembershipId == person.MembershipId);
                    personToUpdate.WriteAccessToNode = person.WriteAccessToNode || personToUpdate.WriteAccessToNode;
                    personToUpdate.DocumentWriteAccess = person.DocumentWriteAccess || personToUpdate.DocumentWriteAccess;
                }

                // Save
                EsdhPartyHandler.SetAdditionalCaseWorkers(dossier, supportingCaseworkers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, true, CurrentUserInfo);
            }

            // update dossier access
            if (orgs.Any() || persons.Any())
                AccessHandler.UpdateDossierNodeAccess(dossierId);

            // update dossier (metadata)
            dossierHandler.Update(dossier, null, null, null, false, persons.Concat(orgs).ToList());

            // Raise user interaction
            dossierHandler.HandleUserInteraction(dossier, userInteractionArgs);
        }

        /// <summary>
        /// Sorts the input without unfolding it: organizations that are not distribution lists
        /// become supporting units, and persons plus every distribution list become supporting
        /// caseworkers.
        /// </summary>
        public void ReplaceSupplementaryParties(List<EsdhParty> supplementaryParties, long dossierId, PartiesWithoutAccessArgs partiesWithoutAccessArgs = null)
        {
            var dossierHandler = new F2DossierHandler();

            var dossier = dossierHandler.ProtectedRead(dossierId, true);
            var supportingUnits = supplementaryParties.Where(p => p.IsOrganization && !p.IsDistributionList).ToList();
            var supportingCaseworkers = supplementaryParties.Where(p => !p.IsOrganization || p.IsDistributionList).ToList();
            // Every other party role and the keywords are reread from the node and passed back
            // unchanged, and security groups are left alone, so only the two supplementary lists
            // change.
            dossierHandler.Update(dossier.NodeId, dossier,
                                           EsdhPartyHandler.GetResponsible(dossier.NodeId, CurrentUserInfo),
                                           EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo),
                                           EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo),
                                           EsdhPartyHandler.GetCCList(dossier.NodeId, CurrentUserInfo),
                                           EsdhPartyHandler.GetBccList(dossier.NodeId, CurrentUserInfo),
                                           null,
                                           supportingUnits,
                                           supportingCaseworkers,
                                           EsdhPartyHandler.GetInvolvedParties(dossier.NodeId, CurrentUserInfo),
                                           new KeyWordHandler().Read(dossier.NodeId),
                                           F2Dossier.SecurityGroupActions.DoNotModifySecurityGroups,
                                           null,
                                           null,
                                           null,
                                           partiesWithoutAccessArgs: partiesWithoutAccessArgs);
        }

        /// <summary>
        /// Parties that are not distribution lists pass through in order. Each list is expanded one
        /// level only, limited to the current user's authority, and may include non-user members; a
        /// null expansion drops that list and adds nothing. The members take the list's two write
        /// flags and have FromDistributionListId cleared.
        /// </summary>
        private List<EsdhParty> UnfoldDistributionLists(IEnumerable<EsdhParty> parties)
        {
            var retVal = new List<EsdhParty>();

            foreach (var party in parties)
            {
                if (!party.IsDistributionList)
                {
                    retVal.Add(party);
                    continue;
                }

                var unfoldedReceivers = new Cabinet.Server.Server.DistributionList.DistributionListService().ExpandDistributionList(party.DocId.Value, returnOnlyUsers: false, limitToAuthority: CurrentUserInfo.AuthorityId, recursive: false);

                if (unfoldedReceivers == null)
                    continue;

                unfoldedReceivers.ForEach(dlp =>
                {
                    dlp.FromDistributionListId = null;
                    dlp.WriteAccessToNode = party.WriteAccessToNode;
                    dlp.DocumentWriteAccess = party.DocumentWriteAccess;
                });

                retVal.AddRange(unfoldedReceivers);
            }
            return retVal;
        }
    }
}
