/*
 * Updates a stored dossier and its parties in one pass, and maps a security group action onto a
 * dossier's groups and inherit flag. Update reads or takes the stored dossier, expands
 * distribution lists among the supplementary parties, and saves the dossier fields through
 * UpdateInternal. It then rereads the dossier and applies the responsible, sender, receivers,
 * Cc/Bcc, units, case workers, involved parties, keywords, extension data and security groups in
 * that order. It ends by recomputing node access and refusing the save if the current user would
 * lose read access. ApplySecurityGroupChanges and UpdateDossierExtensionData are called from
 * Update and can also be used on their own.
 */
using CuttingEdge.Conditions;

using PrivaVia.Log;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

using PrivaVia.Cabinet.Server.Server.AccessHelp;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Cabinet.Server.Server.Extensions;

using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;



namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler:EsdhDossierBaseHandler
    {
        #region Public Methods .......................................................................

        /// <summary>
        /// Returns a successful SaveDossierResult or throws. A null dossier skips every field
        /// change, so only parties, keywords and extension data are written. Null receivers, ccList
        /// or bccList leave those lists as stored. Null supplUnits, supplCaseWorkers and
        /// involvedParties are replaced by empty lists and passed on as empty. Passing
        /// existingDossier saves the initial Read, and assertDossierIsNotLocked is checked before
        /// the try, so its failure skips the cache clearing below.
        /// </summary>
        public SaveDossierResult Update(
            long dossierNodeId,
            F2Dossier dossier,
            EsdhParty responsible,
            EsdhParty sender,
            List<EsdhParty> receivers,
            List<EsdhParty> ccList,
            List<EsdhParty> bccList,
            EsdhParty receiverregistration,
            List<EsdhParty> supplUnits,
            List<EsdhParty> supplCaseWorkers,
            List<EsdhParty> involvedParties,
            List<KeyWord> keywords,
            F2Dossier.SecurityGroupActions securityGroupAction,
            List<NodeAccess> newDossierSecurityGroups,
            string extensionData,
            string dossierDocumentLanguage,
            bool assertDossierIsNotLocked = false,
            PartiesWithoutAccessArgs partiesWithoutAccessArgs = null,
            bool aboutToSend = false,
            bool allowUserNotInGroups = false,
            bool failOnDefaultTitle = false,
            bool createCaseCopyId = false,
            bool skipCreateLocationForCaseWorkers = false,

            string approvalProcessDocumentLanguage = null,
            bool readAccessPossible = false,
            F2Dossier existingDossier = null,
            bool skipCaseHelp = false
        )
        {

            //Check that the dossier is not locked by current user
            if (assertDossierIsNotLocked)
                AssertDossierIsNotLocked(dossierNodeId);

            // On any failure the access cache is cleared and the exception is rethrown with its
            // original stack trace. The finally block clears the party cache for this node on
            // every exit.
            try
            {
                SaveDossierResult ret = new SaveDossierResult(true);

                logger.Info("start update dossier");

                // A caller that already holds the stored dossier can pass it in. Otherwise it is
                // read here, and a failed read aborts before anything is written.
                if (existingDossier == null)
                {
                    existingDossier = Read(dossierNodeId, true);
                    if (existingDossier == null)
                        throw new Exception("F2DossierUpdate: Reading existingDossier failed");
                }


                // Currentuser's ESDH permissions on exisiting dossier
                List<NodeAccess> cuAccessList = NodeAccessHandler.GetSecurityGroups(dossierNodeId, true, CurrentUserInfo);

                // Inheritenace also selects direct permissions ... so add possible non-duplicate inherited permissions
                cuAccessList = NodeAccess.ListUnion(new List<NodeAccess>(), cuAccessList);



                // Tjek om aktuel Write adgang til noden er beholdt i ændringsnoden
                // Kriteriet er alle brugers adgange
                //
                //Use exact match 
                allowUserNotInGroups = allowUserNotInGroups || NodeAccess.AreListsEqual(newDossierSecurityGroups, cuAccessList);

                // Starts as the stored state and is replaced by a fresh Read after UpdateInternal
                // when a dossier is given, so the party setters below work on what was actually
                // saved.
                F2Dossier currentDossier = existingDossier;

                // A new copy id is only put on the incoming dossier when the stored dossier has
                // none and the caller asks for one, so an existing id is not replaced.
                if ( ( ! currentDossier.CaseCopyId.HasValue ) && createCaseCopyId )
                {
                    dossier.CaseCopyId = Guid.NewGuid();
                }

                // The responsible is passed by ref, so ResetParty can replace the reference itself
                // before it is compared and stored below.
                ResetParty(ref responsible);
                if (supplUnits == null)
                {
                    supplUnits = new List<EsdhParty>();
                }

                if (supplCaseWorkers == null)
                {
                    supplCaseWorkers = new List<EsdhParty>();
                }

                if (involvedParties == null)
                {
                    involvedParties = new List<EsdhParty>();
                }

                // Validates units and case workers together. Union drops entries that are equal
                // under EsdhParty's equality, so a party in both lists is checked once.
                ValidateSupplementaryParties(supplCaseWorkers.Union(supplUnits));

                // Each distribution list entry is replaced by its members, and every party is then
                // sorted again by kind. Example: case workers [A, list{B, unit U}] become case
                // workers [A, B] and units [U].
                if (supplCaseWorkers.Any(ep => ep.IsDistributionList) || supplUnits.Any(ep => ep.IsDistributionList))
                {
                    logger.Info("extracting DistributionList");
                    var caseWorkers = new List<EsdhParty>();
                    foreach (var caseworker in supplCaseWorkers.Union(supplUnits))
                    {
                        if (caseworker.IsDistributionList)
                        {

                            // Members take over the list's write access flags, and their link back
                            // to the list is cleared, so they are saved as ordinary parties.
                            var members = DistributionListService.ExpandDistributionList(caseworker.DocId.Value, false, false, false, CurrentUserInfo.AuthorityId);
                            if (members != null)
                            {
                                members.ForEach(u =>
                                {
                                    u.FromDistributionListId = null;
                                    u.WriteAccessToNode = caseworker.WriteAccessToNode;
                                    u.DocumentWriteAccess = caseworker.DocumentWriteAccess;
                                }
                                );
                                caseWorkers.AddRange(members);
                            }
                        }
                        else
                            caseWorkers.Add(caseworker);
                    }

                    // Clears and refills the list objects themselves, so a caller that passed
                    // lists in sees the expanded contents afterwards.
                    supplUnits.Clear();
                    supplCaseWorkers.Clear();
                    foreach (var caseworker in caseWorkers)
                    {
                        if (caseworker.IsOrganization)
                            supplUnits.Add(caseworker);
                        else
                            supplCaseWorkers.Add(caseworker);
                    }

                    logger.Info("finish extracting DistributionList");
                }


                int userId = CurrentUserInformation.CurrentUserId;
                // Also decides further down whether SetSender runs a second time. The transition
                // path calls it itself.
                bool isTransitionToMail = false;

                if (dossier != null)
                {
                    //Hent aktiv version info

                    // Ved den generelle update kopieres information om aktiv version, således den ikke ændres her
                    dossier.VersionNumber = existingDossier.VersionNumber;

                    dossier.ActiveNodeId = existingDossier.ActiveNodeId;
                    dossier.ActiveVersion = existingDossier.ActiveVersion;


                    // True only for the step from another type to NotSendViaF2 (postal mail). Saving a dossier that
                    // is already NotSendViaF2 does not stamp the send date again.
                    isTransitionToMail = existingDossier.DossierType != DossierTypes.NotSendViaF2 && dossier.DossierType == DossierTypes.NotSendViaF2;

                    // The step to postal mail needs at least one receiver. It checks the passed
                    // list when one is given, otherwise the stored receivers.
                    if (isTransitionToMail)
                    {
                        // The passed list counts even when it is empty, so an empty list fails
                        // here even if receivers are stored.
                        if (receivers != null ? receivers.Count == 0 : EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo).IsNullOrEmpty()) 
                            throw new ValidationException(_("Dossier marked as postal mail but has no receivers"));

                        //hvis ændringen foregår fra normal til fysisk eller ovenfor, så skal der beregnes retning før sendingsstatus ændres
                        if (existingDossier.DocumentType == dossier.DocumentType && !existingDossier.MailSendDate.HasValue)
                        {
                            // Direction is worked out only when the document type is unchanged and
                            // no send date exists yet. Each of receivers, Cc and Bcc comes from
                            // the argument, or from storage when the argument is null.
                            var allEmailRelatedParties = new List<EsdhParty>();
                            if (receivers != null)
                                allEmailRelatedParties.AddRange(receivers);
                            else
                            {
                                allEmailRelatedParties.AddRange(EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo));
                            }
                            if (ccList != null)
                                allEmailRelatedParties.AddRange(ccList);
                            else
                            {
                                allEmailRelatedParties.AddRange(EsdhPartyHandler.GetCCList(dossier.NodeId, CurrentUserInfo));
                            }
                            if (bccList != null)
                                allEmailRelatedParties.AddRange(bccList);
                            else
                            {
                                allEmailRelatedParties.AddRange(EsdhPartyHandler.GetBccList(dossier.NodeId, CurrentUserInfo));
                            }

                            // An external sender makes the dossier Inbound; otherwise any external
                            // party among receivers, Cc or Bcc makes it Outbound; otherwise it is
                            // Internal. The sender test wins when both hold.
                            var hasExternalReceiverForInboundMail = EsdhPartyHandler.HasExternalReceiver(allEmailRelatedParties, CurrentUserInfo.AuthorityId, null, false, CurrentUserInfo);

                            //sender = from com component
                            if (sender != null && sender.IsExternal)
                                dossier.DocumentType = F2Dossier.DocumentTypes.Inbound;
                            else if (hasExternalReceiverForInboundMail)
                                dossier.DocumentType = F2Dossier.DocumentTypes.Outbound;
                            else
                                dossier.DocumentType = F2Dossier.DocumentTypes.Internal;
                        }

                        // One timestamp is used for the send date, for an empty dossier date and
                        // for an empty received date on inbound mail, so these values match
                        // exactly.
                        var now = DateTime.Now;
                        dossier.MailSendDate = now;
                        if (!dossier.DossierDate.HasValue)
                            dossier.DossierDate = now;
                        dossier.DocumentsLocked = true;

                        if (dossier.DocumentType == F2Dossier.DocumentTypes.Inbound)
                        {
                            if (!dossier.MailReceivedDate.HasValue)
                                dossier.MailReceivedDate = now;
                        }

                        // Keeps the title as it was when the dossier became postal mail.
                        dossier.OriginalTitle = dossier.Title;

                        //Sender must be set before convertion to email
                        EsdhPartyHandler.SetSender(currentDossier, sender, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo, out var mailSenderRemoved, false);
                    }

                    //Hvis sagsnummeret ændres - så skal Program folders ændres tilsvarende
                    if (dossier.F2CaseNumber != existingDossier.F2CaseNumber)
                    {
                        // The case number decides the parent folder, so changing it moves the
                        // dossier. BOM dossiers are refused before any lookup.
                        if (dossier.IsBOM)
                            throw new ValidationException(_("A BOM Dossier cannot switch case."));

                        // Det tomme sagsnummer bruges i paradigmet kommunes og kladder.
                        if (string.IsNullOrEmpty(dossier.F2CaseNumber))
                        {
                            // An empty case number moves the dossier to the current user's draft
                            // folder.
                            dossier.parentId = UserHandler.GetDraftFolderForUser();
                        }
                        else
                        {

                            // The number is checked and then normalized before the lookup, so the
                            // normalized form is both searched for and saved.
                            if (!F2Case.IsValidCaseNumber(dossier.F2CaseNumber, true))
                                throw new ValidationException(DossierErrorReason.BadCaseNumber, _("The value must be a case number.\nPlease enter a case number like this example:\n2008-35."));

                            dossier.F2CaseNumber = F2Case.NormalizeCaseNumber(dossier.F2CaseNumber);

                            var caseHandler = new CaseHandler();
                            // Only a result that is an F2Case becomes the new parent. A null
                            // result or another type fails with CaseNotFound.
                            if (caseHandler.ReadCaseByCaseNumber(dossier.F2CaseNumber) is F2Case dossierCase)
                            {
                                dossier.parentId = dossierCase.NodeId;
                            }
                            else
                                throw new ValidationException(DossierErrorReason.CaseNotFound, _("A case with the entered casenumber doesn't exist.\nPlease enter a casenumber for an existing case."));
                        }
                    }

                    // Validation is given the responsible party's id when one is passed, otherwise
                    // the id already on the dossier.
                    dossier.ValidateDossier(CurrentUserInfo.AuthorityId, existingDossier, responsible != null ? responsible.DocId : dossier.ResponsibleId);

                    //Update unit info on dossier
                    if (responsible != null)
                    {
                        // The responsible unit is only recomputed when a responsible is passed,
                        // otherwise the incoming dossier's value is kept.
                        dossier.ResponsibleUnitId = EsdhPartyHandler.GetUnitDocId(responsible);
                    }

                    // A null language leaves that document's language unchanged. The dossier
                    // document and the approval process document are set separately.
                    if (dossierDocumentLanguage != null)
                        DocHandler.SetLanguageForDocument(dossier.NodeId, dossierDocumentLanguage, PrivaVia.Product.F2.Common.F2DocumentType.DossierDocument, CurrentUserInfo);

                    if (approvalProcessDocumentLanguage != null)
                        DocHandler.SetLanguageForDocument(dossier.NodeId, approvalProcessDocumentLanguage, PrivaVia.Product.F2.Common.F2DocumentType.ApprovalProcessDocument, CurrentUserInfo);

                    // UpdateInternal receives the expanded case workers followed by the expanded
                    // units as one list.
                    var MultipleCaseWorkers = new List<EsdhParty>();

                    MultipleCaseWorkers.AddRange(supplCaseWorkers);
                    MultipleCaseWorkers.AddRange(supplUnits);

                    // Forced case help runs on the dossier before it is saved, unless the caller
                    // skips it or the user holds the privilege that turns it off.
                    if (!skipCaseHelp && !CurrentUserInfo.HasUserPrivilege(PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.NoCaseHelpOnSaveAndSendDossier))
                        CaseHelpService.Value.ExecuteForcedCaseHelp(dossier);

                    // This is handler state, not a local. It is set to false just before
                    // UpdateInternal and is not restored afterwards.
                    doUpdateDossierAccessControlInAfterUpdate = false;
                    UpdateInternal(dossier, receivers, ccList, bccList, keywords, failOnDefaultTitle: failOnDefaultTitle, supplementaryCaseWorkersAndUnits: MultipleCaseWorkers);

                    // Reread after saving. A null result means the saved change already removed
                    // the current user's read access, and the call fails with NoReadAccess.
                    currentDossier = Read(dossierNodeId, true);
                    if (currentDossier == null)
                        throw new ValidationException(DossierErrorReason.NoReadAccess,
                            _("The dossier cannot be saved. The change will remove the read access for the current user."));
                }

                var oldResponsible = EsdhPartyHandler.GetResponsible(dossierNodeId, CurrentUserInfo);

                // True only when a responsible with an id is passed and it differs from the stored
                // one, or none is stored. Example: stored id 5 and new id 7 adds an inbox event
                // for 7. A null responsible never triggers it.
                bool starResponsibleChanged = (responsible != null && responsible.DocId != null && (oldResponsible == null || oldResponsible.DocId != responsible.DocId));
                if (starResponsibleChanged)
                {

                    new F2DossierEventHandler().Create(currentDossier.NodeId, PrivaVia.Product.F2.Common.F2DossierEvent.F2DossierEventTypes.AddedToInbox, responsible.DocId.Value);
                    responsible.AddedToInboxDate = DateTime.Now;

                }

                // False when both are null. True when exactly one is null or when the id,
                // membership or DossierRead differ. The access check below leaves out DossierRead,
                // so a change to that flag alone updates the responsible without touching access.
                bool responsibleRelatedChanged = (responsible != null || oldResponsible != null) && (
                    responsible == null || oldResponsible == null ||
                    oldResponsible.DocId != responsible.DocId ||
                    oldResponsible.MembershipId != responsible.MembershipId ||
                    oldResponsible.DossierRead != responsible.DossierRead
                    );


                bool accessControlChanged = (responsible != null || oldResponsible != null) && (
                        responsible == null || oldResponsible == null ||
                        oldResponsible.DocId != responsible.DocId ||
                        oldResponsible.MembershipId != responsible.MembershipId
                        );

                if (responsibleRelatedChanged)
                {
                    // When a stored responsible exists and null is passed, this is called with
                    // null.
                    EsdhPartyHandler.SetResponsible(currentDossier, responsible, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                }

                if(accessControlChanged)
                {
                    // With a null dossier argument the stored dossier is used instead.
                    var accessDossier = dossier ?? currentDossier;
                    // The unit is looked up by node id and passed as its id, or null when there is
                    // none.
                    var unit = EsdhPartyHandler.GetResponsibleUnitWithId(accessDossier.NodeId);
                    EsdhPartyHandler.UpdateDossierAccessTypeRepresentation(accessDossier, accessDossier.AccessType, unit?.DocId, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                }
                

                // Set only by the SetSender call below. On the postal mail path the sender was set
                // earlier into a separate variable, so this stays false there.
                bool senderRemoved = false;
                if (dossier != null)
                {
                    if (!isTransitionToMail)
                    {
                        //the sender is already updated, when tranistioning to mail, than the above SetSender is called 
                        EsdhPartyHandler.SetSender(currentDossier, sender, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo, out senderRemoved, false);
                    }
                }

                // Each list is only written when its argument is not null. Each setter reports
                // whether anything changed, and that result drives the steps below.
                bool receiversUpdated = receivers == null ? false : EsdhPartyHandler.SetReceivers(currentDossier, receivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                bool ccsChanged = ccList == null ? false : EsdhPartyHandler.SetCCList(currentDossier, ccList, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                bool bccsChanged = bccList == null ? false : EsdhPartyHandler.SetBccList(currentDossier, bccList, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);


                if (receiversUpdated || ccsChanged || bccsChanged)
                {
                    // Runs the shorter Update overload with the passed lists when any of them
                    // changed.
                    Update(currentDossier, receivers, ccList, bccList, false, null);
                }

                if (receiverregistration != null)
                    EsdhPartyHandler.UpdateReceiverRegistration(currentDossier, receiverregistration, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);

                // Email domain matching runs only for dossiers that have a send date, after the
                // sender was removed or receivers changed. The stored lists are then read back so
                // memberships are refreshed from what was saved.
                if (currentDossier.MailSendDate.HasValue && (senderRemoved || receiversUpdated))
                {
                    EsdhPartyHandler.PerformEmailDomainMatching(currentDossier, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);

                    if (receiversUpdated)
                    {

                        // Kaldes for at opdatere memberships for modtagere og Cc. 
                        Update(
                            currentDossier,
                            EsdhPartyHandler.GetReceivers(currentDossier.NodeId, CurrentUserInfo),
                            EsdhPartyHandler.GetCCList(currentDossier.NodeId, CurrentUserInfo),
                            EsdhPartyHandler.GetBccList(currentDossier.NodeId, CurrentUserInfo)
                        );
                    }
                }

                // Instance field, reset before the additional units and case workers are written.
                NewVersionAlreadyCreate = false;

                // Receives the lists after distribution list expansion, so units found inside a
                // list are stored as units here.
                EsdhPartyHandler.SetAdditionalUnits(currentDossier, supplUnits, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, true, CurrentUserInfo);
                
                //Caseworker location is only automatically created for the dossier from which the case was created
                //This is to ensure
                // - that the location only is created once per case
                // - that it isn't created for drafts
                EsdhPartyHandler.SetAdditionalCaseWorkers(currentDossier, supplCaseWorkers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, true, CurrentUserInfo, skipCreateLocationForCaseWorkers);
                
                // An involvedParties argument of null was replaced by an empty list above, so this
                // setter always gets a list.
                EsdhPartyHandler.SetInvolvedParties(currentDossier, involvedParties, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);


                // Keywords are passed through as given, including null.
                new KeyWordHandler().SetKeyWordList(dossierNodeId, keywords);

                // Extension data is written only when it is not null. Access is checked only when
                // no dossier was given.
                UpdateDossierExtensionData(dossierNodeId, extensionData, dossier == null);

                // OPDATER DOSSIERSECURITYGROUPS
                if (dossier != null)
                {

                    #region Opdater dossierens "oprindelige" sag hvis dokumentet journaliseres

                    long? sagsnodeId = null;
                    long? journalizedparentId = null;

                    DossierBase dosbas = existingDossier as DossierBase;

                    if (existingDossier.IsOnCase)
                        journalizedparentId = existingDossier.parentId;

                    var kindOfCaseParent = NodeHandler.ReadNodeType(dossier.parentId);

                    if (kindOfCaseParent == NodeTypes.EsdhCase)
                        sagsnodeId = dossier.parentId;


                    #endregion ----------------------------------------------------------------------


                    bool? newinherit;
                    // Security groups are applied to the existing dossier's node. The last-updated
                    // stamp is not requested here.
                    var partiesWithoutAccessResult = ApplySecurityGroupChanges(
                        securityGroupAction: securityGroupAction,
                        newDossierSecurityGroups: newDossierSecurityGroups,
                        dossierNodeId: existingDossier.NodeId,
                        existingDossierInherit: existingDossier.AccessInherit,
                        allowUserNotInGroups: allowUserNotInGroups,
                        newInherit: out newinherit,
                        readAccessPossible: readAccessPossible,
                        updateDossierLastUpdated: false
                        );

                    // The dossier object takes the inherit flag chosen by the security group
                    // action.
                    dossier.AccessInherit = newinherit.Value;

                    var ateamunit = EsdhPartyHandler.GetResponsibleUnitWithId(dossier.NodeId);

                    // Chat participants lose write access only when access control changed to a
                    // responsible who is not the creator of the dossier.
                    if (accessControlChanged && responsible != null && responsible.DocId != EsdhPartyHandler.GetCreatorDocId(dossier.NodeId))
                    {
                        EsdhPartyHandler.RemoveWriteAccessForAllChatParticipants(dossier.NodeId, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);
                    }

                }

                // Reread from storage so the check below sees the saved lists, including those
                // whose argument was null and were left unchanged.
                receivers = EsdhPartyHandler.GetReceivers(dossierNodeId, CurrentUserInfo);
                ccList = EsdhPartyHandler.GetCCList(dossierNodeId, CurrentUserInfo);
                bccList = EsdhPartyHandler.GetBccList(dossierNodeId, CurrentUserInfo);

                // Where no dossier was given, the inherit flag, the private flag and the send date
                // state come from the stored dossier instead.
                CheckAndHandlePartiesWithoutAccess(partiesWithoutAccessArgs, dossierNodeId, dossier?.AccessInherit ?? existingDossier.AccessInherit, responsible,
                    accessControlChanged, supplCaseWorkers, supplUnits, aboutToSend, sender, receivers, ccList, bccList, dossier?.IsPrivate ?? existingDossier.IsPrivate,  dossier != null ? dossier.MailSendDate.HasValue : existingDossier.MailSendDate.HasValue);

                // Node access is recomputed after all party and group changes, then the current
                // user's read right is checked against the result.
                AccessHandler.UpdateDossierNodeAccess(dossierNodeId);

                if (!AccessHandler.AccessRightRead(dossierNodeId, CurrentUserInfo.StaffId))
                    throw new ValidationException(DossierErrorReason.NoReadAccess, _("Cannot complete the operation, as it would remove your access to the dossier."));

                // With access help for units turned on, a responsible that is an organizational
                // unit must fall within the dossier's access restriction, as checked by
                // NodeAccessHandler.
                if ((bool)AccessHelpAppSettings.AccessHelpForUnitsEnabled)
                {
                    var esdhParty = EsdhPartyHandler.GetResponsible(dossierNodeId, CurrentUserInfo);
                    if (esdhParty != null && esdhParty.IsOrganizationalUnit)
                    {
                        NodeAccessHandler.ValidateThatUnitIsInAccessRestriction(esdhParty, dossierNodeId, CurrentUserInfo);
                    }
                }

               
                logger.Info("finish update dossier");
                return ret;
            }
            catch (Exception ex)
            {
                // Clears cached access before rethrowing, so that cached access results are not
                // reused after the failed update.
                AccessHandler.ClearCache();
                ExceptionDispatchInfo.Capture(ex).Throw();

                return new SaveDossierResult(false);
            }
            finally
            {
                // Runs on success and on failure, so later reads of this node's parties are not
                // served from cache.
                EsdhPartyHandler.ClearCache(dossierNodeId);
            }
        }


        /// <summary>
        /// Reads the value stored under the "DossierExtensionData" key for this dossier node.
        /// </summary>
        public ExtensionData ReadDossierExtensionData(long dossierNodeId)
        {
            return ExtensionDataHandler.Get((int)NodeTypes.EsdhDossier, dossierNodeId, "DossierExtensionData", false);
        }

        /// <summary>
        /// Null means leave unchanged, while any other string, including an empty one, creates or
        /// replaces the stored value. checkAccess is passed on to ExtensionDataHandler.
        /// </summary>
        public void UpdateDossierExtensionData(long dossierNodeId, string extensionData, bool checkAccess)
        {
            if (extensionData != null)
            {
                ExtensionDataHandler.CreateOrUpdate((int)NodeTypes.EsdhDossier, dossierNodeId, "DossierExtensionData", extensionData, checkAccess: checkAccess);
            }
        }

        #endregion

        #region Protected Methods ....................................................................

        /// <summary>
        /// Maps the action to the groups and inherit flag to save. DoNotModify returns null and
        /// saves nothing. Modify keeps the existing inherit flag. InheritFromParent and
        /// LimitToDossierSecurityGroup force it to true and false. ClearAndInherit saves no groups
        /// and inherit true. The result is null when SetNodeSecurityGroups returns false, otherwise
        /// SetLastUpdated's result.
        /// </summary>
        public PartiesWithoutAccessResult ApplySecurityGroupChanges(
            F2Dossier.SecurityGroupActions securityGroupAction,
            List<NodeAccess> newDossierSecurityGroups,
            long dossierNodeId,
            bool? existingDossierInherit,
            bool allowUserNotInGroups,
            out bool? newInherit,
            bool readAccessPossible = false,
            bool updateDossierLastUpdated = false
            )
        {
            List<NodeAccess> newSecurityGroups = newDossierSecurityGroups;
            // The dossier's current groups are read before the switch. Only the extend case uses
            // them.
            List<NodeAccess> dossierSecurityGroups = NodeAccessHandler.GetSecurityGroups(dossierNodeId, true, CurrentUserInfo);

            switch (securityGroupAction)
            {
                case F2Dossier.SecurityGroupActions.DoNotModifySecurityGroups:
                    newInherit = existingDossierInherit;
                    return null;
                case F2Dossier.SecurityGroupActions.ModifyDossierSecurityGroups:
                    newInherit = existingDossierInherit;
                    break;
                case F2Dossier.SecurityGroupActions.InheritFromParent:
                    newSecurityGroups = newDossierSecurityGroups;
                    newInherit = true;
                    break;
                case F2Dossier.SecurityGroupActions.LimitToDossierSecurityGroup:
                    newSecurityGroups = newDossierSecurityGroups;
                    newInherit = false;
                    break;
                case F2Dossier.SecurityGroupActions.ExtendCaseSecurityGroupsWithDossierSecurityGroups:
                    newSecurityGroups = newDossierSecurityGroups;
                    // Example: a dossier with no security groups gets inherit false, while one
                    // that has groups keeps its existing inherit flag.
                    newInherit = dossierSecurityGroups.Any() ? existingDossierInherit : false;
                    break;
                case F2Dossier.SecurityGroupActions.ClearAndInherit:
                    // The passed groups are ignored, so the dossier ends up with no groups of its
                    // own and inherits from its parent.
                    newSecurityGroups = new List<NodeAccess>();
                    newInherit = true;
                    break;
                default:
                    throw new ApplicationException("Unknown enum-value for F2Dossier.SecurityGroupActions");
            }

            // The inherit flag passed here is the value that Update copies back onto the dossier
            // through the out parameter.
            return NodeAccessHandler.SetNodeSecurityGroups(dossierNodeId, newSecurityGroups, newInherit, true, readAccessPossible, CurrentUserInfo, allowUserNotInGroups) ? SetLastUpdated(dossierNodeId, updateDossierLastUpdated) : null;                        
        }

        #endregion
    }
}
