/*
 * Maintains the parties attached to a dossier node: the responsible unit and case worker, chat
 * participants, access-type representation rows and receiver registrations, plus inbox locations
 * for internal receivers. It also classifies receivers as internal, external or external on a
 * trusted domain. Most operations read or change nodeParty records through helpers on the same
 * partial class, such as GetNodeParties, CreateNodeParty, DeactivateDossierNodeParty and
 * InternalUpdateNodeParty. The UpdateDossierNodeAccesAction argument decides whether a method
 * calls AccessHandler.UpdateDossierNodeAccess itself or leaves that to its caller. Changes to
 * responsibility and receiver registrations raise domain events after the records are written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Chat;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Cabinet.Server.Server.ReceiverRegistration;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Dossiers;
using PushService.Messages;
using PrivaVia.Product.F2.Common;
using Rebus.Config;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using static PrivaVia.Cabinet.Server.Log.LogDB;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace PrivaVia.Cabinet.Server.Server {
    public static partial class EsdhPartyHandler {
        /// <summary>
        /// Sets the responsible unit and the case worker together from one party. Null clears both.
        /// An organization becomes the responsible unit and the case worker is cleared. A user
        /// becomes the case worker, and the organization found through the user's membership
        /// becomes the unit.
        /// </summary>
        public static void SetResponsible(F2Dossier dossier, EsdhParty responsible, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo uinf, bool skipCreateLocation = false) {
            if (responsible == null) {
                SetResponsibleUnit(dossier, null, true, true, updateDossierNodeAccesAction, uinf);
                SetCaseWorker(dossier, null, updateDossierNodeAccesAction, uinf);
            } else {
                // Only organizations and users get past these checks. Each rejected kind throws
                // ValidationException with reason BadResponsible before anything on the dossier is
                // changed.
                if (responsible.IsAccessGroup) throw new ValidationException(DossierErrorReason.BadResponsible, _("You cannot set an access group as responsible."));
                if (responsible.IsDistributionList) throw new ValidationException(DossierErrorReason.BadResponsible, _("You cannot set a distribution list as responsible."));
                if (responsible.IsPrivate) throw new ValidationException(DossierErrorReason.BadResponsible, _("You cannot set a private party as responsible."));
                if (responsible.IsExternal) throw new ValidationException(DossierErrorReason.BadResponsible, _("You cannot set an external party as responsible."));
                if (responsible.IsTeam) throw new ValidationException(DossierErrorReason.BadResponsible, _("You cannot set a team as responsible."));

                if (responsible.IsOrganization) {
                    // An organization with zero active users is refused here, before the case
                    // worker or the unit is touched.
                    var no = GetNumberOfActiveUsersInOrganization(responsible.DocId.Value, uinf);
                    if (no == 0) throw new ValidationException(DossierErrorReason.BadResponsible, _("The responsible cannot be set to '{0}' because there is no users in that unit.", responsible.Name));


                    // The case worker is cleared before the unit is set, so a user case worker
                    // from an earlier assignment does not stay next to an organization
                    // responsible.
                    SetCaseWorker(dossier, null, updateDossierNodeAccesAction, uinf);
                    SetResponsibleUnit(dossier, responsible, true, true, updateDossierNodeAccesAction, uinf, skipCreateLocation);

                    // The same skipCreateLocation flag is also passed to SetResponsibleUnit. When
                    // it is true, no dossier location is created for the unit.
                    if (skipCreateLocation == false) {
                        CreateDossierLocationFromNodeParty(responsible, dossier, uinf);
                    }
                } else {//User
                    //Find parent org
                    var responsibleOrg = GetOrganizationByMembershipId(responsible.MembershipId.Value, uinf);
                    // A user whose membership resolves to no organization stops the whole change
                    // before the case worker is set.
                    if (responsibleOrg == null) throw new UIApplicationException(_("Unable to find responsible unit (for membershipid = {0})", responsible.MembershipId.Value));
                    var responsibleUnitWithAccess = GetResponsibleUnitWithAccess(dossier.NodeId);
                    // Only Involved dossiers withhold general access from the unit. Example:
                    // AccessType Unit gives giveAccess = true and read = true. AccessType Involved
                    // with a current unit record whose ReadAccessToNode is false gives false and
                    // false. Involved with no current unit record also gives read = false.
                    bool giveAccess = dossier.AccessType != F2Dossier.AccessTypes.Involved;
                    bool giveReadAccessToCurrentUnitUser = true;

                    if (dossier.AccessType == F2Dossier.AccessTypes.Involved) {
                        if (responsibleUnitWithAccess == null) {
                            giveReadAccessToCurrentUnitUser = false;
                        } else if (!responsibleUnitWithAccess.ReadAccessToNode)
                            giveReadAccessToCurrentUnitUser = false;
                    }

                    // As in the organization branch, the case worker is written first and the unit
                    // second.
                    SetCaseWorker(dossier, responsible, updateDossierNodeAccesAction, uinf, skipCreateLocation);
                    SetResponsibleUnit(dossier, responsibleOrg, giveReadAccessToCurrentUnitUser, giveAccess, updateDossierNodeAccesAction, uinf, skipCreateLocation);
                }
            }

            // Raised on every path that completes, including the one that clears both roles.
            PrivaVia.Utility.DomainEvents.Raise(new Dossier.DomainEvents.DossierModifiedDomainEvent(uinf, dossier.NodeId));
        }
        /// <summary>
        /// Looks up the ChatParticipant party of one user on a node. No record returns null and one
        /// record is returned as it is. More than one throws, because the node and user pair is
        /// expected to hold at most one record.
        /// </summary>
        private static EsdhParty GetChatParticipant(long dossierNodeId, int userDocId, UserInfo userinfo) {
            var participants = GetNodeParties(dossierNodeId, true, "nodeParty.partyType = @partyType and nodeParty.docId = @docId", new Dictionary<string, object>() {
                { "@partyType", PartyType.ChatParticipant },
                { "@docId", userDocId },
            }, userinfo, false);
            if (participants.Count == 0) return null;
            if (participants.Count == 1) return participants[0];
            throw new ApplicationException("Found more than one chatparticipant-record for user with docId=" + userDocId + " on node " + dossierNodeId);
        }
        /// <summary>
        /// Same lookup as GetChatParticipant, but it returns the record with its nodeParty Id. The
        /// Id is needed for the access calls made on an existing participant.
        /// </summary>
        private static EsdhPartyWithId GetChatParticipantWithId(long dossierNodeId, int userDocId, UserInfo userinfo) {
            var participants = GetNodePartiesWithId(dossierNodeId, "nodeParty.partyType = @partyType and nodeParty.docId = @docId", new Dictionary<string, object>() {
                { "@partyType", PartyType.ChatParticipant },
                { "@docId", userDocId },
            }, false);
            if (participants.Count == 0) return null;
            if (participants.Count == 1) return participants[0];
            throw new ApplicationException("Found more than one chatparticipant-record for user with docId=" + userDocId + " on node " + dossierNodeId);
        }

        /// <summary>
        /// The acting user comes from the container, not from a parameter, and a missing chat
        /// returns silently. The participant is looked up on chat.ParentNodeId. A user with no
        /// record gets a new ChatParticipant party copied from the party registry. A user who
        /// already has a record gets access granted on that record.
        /// </summary>
        public static void AddChatParticipant(long chatId, int userDocId, F2Dossier dossier, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, bool giveParticipantDossierWriteAccess = true) {
            var uinf = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var chatHandler = new ChatHandler();
            var chat = chatHandler.GetChat(chatId, false);
            if (chat == null) return;

            var chatParticipant = GetChatParticipantWithId(chat.ParentNodeId, userDocId, uinf);
            if (chatParticipant == null) {
                var chatPerson = GetPartyFromPartyRegistry(userDocId, null, uinf);
                if (chatPerson != null) {
                    chatPerson.Type = PartyType.ChatParticipant;
                    chatPerson.ReadAccessToNode = true;

                    if (dossier != null) {
                        // Write access needs both the argument and dossier.CanEdit(). Example:
                        // giveParticipantDossierWriteAccess true with CanEdit() false gives
                        // DocumentWriteAccess = false.
                        chatPerson.DocumentWriteAccess = giveParticipantDossierWriteAccess && dossier.CanEdit();
                        // When dossier is null, the party is prepared but no node party is created
                        // and nothing is logged.
                        CreateNodeParty(dossier, chatPerson, uinf, updateDossierNodeAccesAction);
                        LogDB.WriteAddDossierParty(uinf, dossier.NodeId, chatPerson);
                    }
                } else throw new ValidationException(_("Chat participant not found"));

            } else {
                // On an existing record, read access is always granted. Write access follows the
                // same two conditions as for a new participant.
                GiveReadAccessToNode(chatParticipant.Id.Value, uinf);
                if (giveParticipantDossierWriteAccess && dossier != null && dossier.CanEdit())
                    GiveDocumentWriteAccess(chatParticipant);
                // Here the node access update runs only when the caller asks for it. In the
                // new-record branch the same choice is passed to CreateNodeParty instead.
                if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess) AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
            }
        }
        /// <summary>
        /// Does nothing, and logs nothing, when the user has no chat participant record on the
        /// node. Otherwise it deactivates the record, updates node access if the caller asks, and
        /// then logs the removal.
        /// </summary>
        public static void RemoveChatParticipant(long dossierNodeId, int userDocId, UserInfo uinf, UpdateDossierNodeAccesAction updateDossierNodeAccesAction) {
            var chatParticipant = GetChatParticipantWithId(dossierNodeId, userDocId, uinf);
            if (chatParticipant != null) {
                DeactivateDossierNodePartyForChat(chatParticipant, updateDossierNodeAccesAction);
                if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess) AccessHandler.UpdateDossierNodeAccess(dossierNodeId);
                LogDB.WriteDeleteDossierParty(uinf, dossierNodeId, chatParticipant);
            }
        }
        /// <summary>
        /// Rebuilds the single party row that represents the dossier's access type. For Unit, the
        /// representation is the responsible unit with write access. For All, it is the authority,
        /// with write access taken from the application setting. Involved gets no representation
        /// and instead takes access away from the unit and from deactivated parties.
        /// </summary>
        public static void UpdateDossierAccessTypeRepresentation(F2Dossier dossier, F2Dossier.AccessTypes dossierAccessType, int? responsibleUnitDocId, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo uinf) {
            //ForceDeactivate all organization-parties
            var deactivateSQL = @"DELETE FROM nodeParty where nodeId = @dossierNodeId AND partyType = @partyType";

            var dbHandler = new DBHandler();
            var command = dbHandler.BuildCommand(deactivateSQL);
            command.Parameters.AddWithValue("@dossierNodeId", dossier.NodeId);
            command.Parameters.AddWithValue("@partyType", PartyType.DossierAccessTypeRepresentation);
            dbHandler.ExecuteNonQuery(command);
            // The cache is cleared right after the delete, before the lookups below read the
            // node's parties.
            ClearCache(dossier.NodeId);

            EsdhParty newResponsibleUnit = null;

            if (dossierAccessType == F2Dossier.AccessTypes.Unit) {
                // When this throws, the old representation rows have already been deleted by the
                // statement above.
                if(responsibleUnitDocId == null)
                    throw new UIApplicationException(_("{0}(Id-{1}): The access-type cannot be 'unit' when no responsible is selected.", dossier.Title, dossier.DocumentNumber));
                newResponsibleUnit = GetPartyFromPartyRegistry(responsibleUnitDocId.Value, null, uinf, false);
                newResponsibleUnit.WriteAccessToNode = true;

            } else if (dossierAccessType == F2Dossier.AccessTypes.All) {
                newResponsibleUnit = GetPartyFromPartyRegistry(uinf.AuthorityId.Value, null, uinf, true);

                //Force readaccess and writeaccess for current responsible on next UpdateParties
                var currentResponsibleUnit = GetResponsibleUnitWithId(dossier.NodeId);
                if (currentResponsibleUnit != null) {
                    // When the type is All, the current responsible unit keeps read and write
                    // access on the next party update, whatever it had before.
                    GiveReadAccessToNode(currentResponsibleUnit);
                    GiveWriteAccessToNode(currentResponsibleUnit);
                }

                // Write access for the whole authority follows the application setting.
                newResponsibleUnit.WriteAccessToNode = DossierAppSettings.WriteAccessToAccessTypeAll;

            } else if (dossierAccessType == F2Dossier.AccessTypes.Involved) {
                var currentResponsibleUnit = GetResponsibleUnitWithId(dossier.NodeId);
                var currentCaseworker = GetCaseWorkerWithId(dossier.NodeId);
                // A unit loses read and write access only when a case worker exists as well. A
                // unit that is the only responsible keeps its access.
                if (currentResponsibleUnit != null && currentCaseworker != null) { //If we have both, then remove readaccess to responsible (segment org)
                    RemoveReadAccessToNode(currentResponsibleUnit);
                    RemoveWriteAccessToNode(currentResponsibleUnit);

                }
                RemoveReadAccessToNodeForDeactivatedParties(dossier.NodeId);
            }

            //If new responsibleunit has been set we can add it to node and then update dossier node access to sgi
            if (newResponsibleUnit != null) {
                // Type and read access are set here for both the Unit and All cases. HandledByMe
                // is passed because this method runs the node access update itself just below.
                newResponsibleUnit.Type = PartyType.DossierAccessTypeRepresentation;
                newResponsibleUnit.ReadAccessToNode = true;
                CreateNodeParty(dossier, newResponsibleUnit, uinf, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);
            }
            //Update sgi and other rs-apps
            if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess) AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);

            // Cleared again so the newly created representation row is not hidden by cached party
            // data.
            ClearCache(dossier.NodeId);
        }

        /// <summary>
        /// Looks the registration up by its nodeParty id alone.
        /// </summary>
        public static EsdhParty GetReceiverRegistration(long dossierNodeId, long receiverRegId, UserInfo userInfo) {
            return GetNodeParty(receiverRegId, userInfo);
        }

        /// <summary>
        /// Returns the first receiver registration on the node that is addressed to the current
        /// user or the user's organization, or null. A registration matches by DocId equal to the
        /// user's organization id or user id. Failing that, it matches when its MembershipId
        /// resolves to the user's organization.
        /// </summary>
        public static EsdhParty GetReceiverRegistrationForMe(long nodeId, UserInfo userInfo) {
            //Vi kender ikke departmentId, så orgId er den jeg har i userinfo
            var userId = UserHandler.GetUserId(userInfo);
            var sender = GetSender(nodeId, userInfo);
            if (sender == null) { return null; } //No need to bother to go any further.
            // The order in which GetReceiverRegistrations returns records decides which match is
            // returned.
            foreach (var r in GetReceiverRegistrations(nodeId, userInfo)) {
                var isForMe = false;
                //When sent to organization
                if (r.DocId != null && (r.DocId == userInfo.OrganizationId.Value || r.DocId == userId)) isForMe = true;
                else if (r.MembershipId != null) {
                    var o = GetOrganizationByMembershipIdWithId(r.MembershipId.Value);
                    if (o != null && o.DocId == userInfo.OrganizationId.Value) isForMe = true;
                }

                // The sender is the same for every iteration. When the current user sent the
                // dossier, each registration is rejected and the method returns null.
                if (sender.DocId == userId) //Sent by me, so this is not in my inbox
                    isForMe = false;
                if (isForMe)
                    return r;
            }
            return null;


        }
        /// <summary>
        /// Only registrations that already have an Id are handled, and one without an Id is
        /// silently ignored. A stored record that is now inactive means someone else replaced it,
        /// so the save is refused. A changed DocId swaps the record for a new one, and any other
        /// change updates it in place.
        /// </summary>
        public static void UpdateReceiverRegistration(F2Dossier dossier, EsdhParty receiverRegistration, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo uinf) {
            if (receiverRegistration.Id != null) {
                EsdhParty storedRegistration = GetReceiverRegistration(dossier.NodeId, receiverRegistration.Id.Value, uinf);
                // Example: user A loads the registration, user B redistributes it (which
                // deactivates it), and then A saves. NodePartyActive is false, so A gets
                // UpdatedByAnotherUserException.
                if (storedRegistration != null && storedRegistration.NodePartyActive == false) throw new UpdatedByAnotherUserException(_("The receiverregistration has been changed by another user. Your changes will not be saved."));
                if (storedRegistration != null && storedRegistration.DocId != receiverRegistration.DocId) { //Docid has been changed
                    DeactivateDossierNodeParty(dossier, storedRegistration, updateDossierNodeAccesAction, uinf);
                    CreateNodeParty(dossier, receiverRegistration, uinf, updateDossierNodeAccesAction);
                } else {
                    InternalUpdateNodeParty(dossier, receiverRegistration, uinf);
                }
                PrivaVia.Utility.DomainEvents.Raise(new ReceiverRegistrationUpdatedDomainEvent(uinf, receiverRegistration));
            }
        }
        /// <summary>
        /// An unknown nodePartyId does nothing. Otherwise the registration is closed and marked
        /// read for both the user and the user's organization, then saved, and an update event is
        /// raised.
        /// </summary>
        public static void CloseReceiverRegistration(F2Dossier dossier, long nodePartyId, EsdhUserInfo uinf) {
            EsdhParty receiverRegistration = GetNodeParty(nodePartyId, uinf);
            if (receiverRegistration != null) {
                receiverRegistration.Status = DossierStatusTypes.Closed;
                // The read flags are compared with != true, so both null and false become true.
                if (receiverRegistration.DossierRead != true)
                    receiverRegistration.DossierRead = true;

                if (receiverRegistration.DossierReadByUserOrg != true)
                    receiverRegistration.DossierReadByUserOrg = true;

                InternalUpdateNodeParty(dossier, receiverRegistration, uinf);

                PrivaVia.Utility.DomainEvents.Raise(new ReceiverRegistrationUpdatedDomainEvent(uinf, receiverRegistration));
            }
        }
        /// <summary>
        /// Moves a receiver registration to another party and returns the new registration, or null
        /// when the target party cannot be found. The target is one of three: the current user
        /// under the given membershipId when newParty is null, an organization, or a user looked up
        /// through newParty's membership.
        /// </summary>
        public static EsdhParty DistributeReceiverRegistration(EsdhParty receiverRegistration, EsdhParty newParty, int? membershipId, EsdhUserInfo userInfo) {
            EsdhParty res = null;

            EsdhParty newReceiverRegistrationParty = null;
            if (newParty == null && membershipId != null) {
                // When the current user takes the registration under a membership, it is created
                // already marked as read for the user and the organization.
                newReceiverRegistrationParty = GetUserAsEsdhParty(userInfo.OrganizationId.Value, UserHandler.GetUserId(userInfo), userInfo);
                newReceiverRegistrationParty.DossierRead = true;
                newReceiverRegistrationParty.DossierReadByUserOrg = true;
                newReceiverRegistrationParty.MembershipId = membershipId.Value;
            } else if (newParty.IsOrganization) {
                newReceiverRegistrationParty = GetOrganizationAsEsdhParty(newParty.DocId.Value, userInfo);
            } else {
                newReceiverRegistrationParty = GetUserByMembershipId(newParty.MembershipId.Value, userInfo);
            }

            if (newReceiverRegistrationParty != null) {
                // Reading the dossier, deactivating the old registration and creating the new one
                // all run as userInfo. The node access update runs once after that block, which is
                // why HandledByMe is passed inside it.
                Session.Impersonate(userInfo, _ => {
                    //find dossier
                    var f2DossierServices = new F2DossierHandler();
                    var dossier = f2DossierServices.Read(receiverRegistration.NodeId.Value, false);
                    //Kill gamle
                    DeactivateDossierNodeParty(dossier, receiverRegistration, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, userInfo);

                    newReceiverRegistrationParty.Type = PartyType.ReceiverRegistration;
                    newReceiverRegistrationParty.NodeId = receiverRegistration.NodeId;
                    // External parties become receivers without read access to the node.
                    if (newReceiverRegistrationParty.IsExternal == false)
                        newReceiverRegistrationParty.ReadAccessToNode = true;
                    res = CreateDossierParty(dossier, newReceiverRegistrationParty, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, userInfo);
                });
                AccessHandler.UpdateDossierNodeAccess(newReceiverRegistrationParty.NodeId.Value);

            }
            return res;
        }
        /// <summary>
        /// Puts the dossier in the inbox of each party that gets it inside the system rather than
        /// by mail. A party qualifies when it has a DocId, is internal to the authority and is a
        /// Receiver, CopyTo or BCCReceiver. It must also either not be mailbox-only or have no
        /// e-mail address.
        /// </summary>
        public static void CreateDossierLocationsForParties(F2Dossier dossier, List<EsdhParty> parties, EsdhUserInfo uinf) {
            var dossierLocationService = new DossierLocationService();
            foreach (var party in parties) {
                if (party.DocId != null) {
                    if (party.IsInternalToAuthority(uinf.AuthorityId)) {
                        // This is the same as AlwaysUseMailBox == false or EMail null or empty.
                        // Example: AlwaysUseMailBox true with EMail "" still gets an inbox entry,
                        // while AlwaysUseMailBox true with a non-empty address does not.
                        if (party.AlwaysUseMailBox == false || (party.AlwaysUseMailBox == true && (party.EMail == null || (party.EMail != null && party.EMail.Length == 0)))) {
                            if (party.Type == PartyType.Receiver || party.Type == PartyType.CopyTo || party.Type == PartyType.BCCReceiver) {
                                // The push key is namespace, class and method name, for example
                                // "PrivaVia.Cabinet.Server.Server.EsdhPartyHandler.CreateDossierLocationsForParties".
                                string pushKey = typeof(EsdhPartyHandler).Namespace + "." + typeof(EsdhPartyHandler).Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                                dossierLocationService.AddDossierToInbox(dossier.NodeId, party.DocId.Value, PushNotificationsHandler.CreateDossierPushMessage(dossier,null,pushKey,PushNotificationOrigin.UserDossierLocation), false);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||. A party is sent by e-mail when it is mailbox-only with
        /// a non-empty address, or when it is outside the authority. Example: an internal party
        /// with AlwaysUseMailBox true and EMail "" gives false, and any external party gives true.
        /// </summary>
        public static bool SendToThisPartyAsEmail(EsdhParty party, UserInfo userInfo) {
            return party.AlwaysUseMailBox && party.EMail != null && party.EMail.Length > 0 || party.IsInternalToAuthority(userInfo.AuthorityId.Value) == false;
        }
        /// <summary>
        /// A node party counts as internal whenever it carries an AuthorityId, whatever that value
        /// is.
        /// </summary>
        public static bool IsNodePartyInternal(EsdhParty party) {
            return party.AuthorityId != null;
        }
        /// <summary>
        /// Returns flags for the receivers that go out by e-mail: ExternalReceiver for an untrusted
        /// one and ExternalTrustedReceiver for one on a listed internal domain. With
        /// internalDomains null, every e-mail receiver counts as untrusted. With domains given,
        /// only parties outside the authority are checked. A mailbox-only party inside the
        /// authority sets neither flag.
        /// </summary>
        public static ExternalReceiverTypes HasExternalReceiverAndTrustedReceiver(List<EsdhParty> receivers, int? authorityId, string[] internalDomains, bool checkDistributionLists, EsdhUserInfo userInfo) {
            bool hasTrustedReceivere = false;
            bool hasUntrustedReceivere = false;

            foreach (var r in receivers) {
                if (r.IsDistributionList == false) {
                    if (EsdhPartyHandler.SendToThisPartyAsEmail(r, userInfo)) {//Send as external
                        if (internalDomains != null && r.IsInternalToAuthority(userInfo.AuthorityId.Value) == false) {
                            if (string.IsNullOrEmpty(r.EMail) == false) {
                                int i = r.EMail.IndexOf('@');
                                if (i != -1) { //SikkerhedsFARE! Det er jo nemt at snyde med email
                                    String domain = r.EMail.Substring(i + 1).ToLower();
                                    if (domain == null) {
                                        hasUntrustedReceivere = true;
                                    }
                                    if (domain != null && internalDomains.Contains(domain)) {
                                        hasTrustedReceivere = true;
                                    } else {
                                        hasUntrustedReceivere = true;
                                    }
                                } else {
                                    // An address without '@', and below it an empty address,
                                    // counts as untrusted.
                                    hasUntrustedReceivere = true;
                                }
                            } else {
                                hasUntrustedReceivere = true;
                            }
                        } else if (internalDomains == null) {
                            hasUntrustedReceivere = true;
                        }
                    }
                } else if (checkDistributionLists) {
                    // Distribution lists are looked at only when checkDistributionLists is true,
                    // and otherwise they add no flag.
                    if (internalDomains != null) {
                        /*
                         * Hvis vi ikke er kørt med trustedDomains, så false rekursion,
                         * fordi vi så ikke skal undersøge om sendelisten evt bare indeholder intern email 

                         * */
                        var distributionListService = new DistributionListService();
                        // The list is expanded to users only and classified by calling this method
                        // again with the same arguments. A null expansion adds no flag.
                        var listMembers = distributionListService.ExpandDistributionList(r.DocId.Value, returnOnlyUsers: true);
                        var listReceivers = listMembers == null ? ExternalReceiverTypes.None : HasExternalReceiverAndTrustedReceiver(listMembers, authorityId, internalDomains, checkDistributionLists, userInfo);
                        // The flags from the expanded list are merged into this level's flags, so
                        // one untrusted member marks the whole result untrusted.
                        if ((listReceivers & ExternalReceiverTypes.ExternalReceiver) == ExternalReceiverTypes.ExternalReceiver)
                            hasUntrustedReceivere = true;
                        if ((listReceivers & ExternalReceiverTypes.ExternalTrustedReceiver) == ExternalReceiverTypes.ExternalTrustedReceiver)
                            hasTrustedReceivere = true;
                    } else {
                        // Without a domain list, the list is not expanded. Any external party in
                        // it makes the result untrusted.
                        if (DistributionListHandler.ExternalPartiesInDistributionList(r.DocId.Value))
                            hasUntrustedReceivere = true;
                    }
                }
                // The loop stops once the result can no longer change: both flags have been seen,
                // or untrusted has been seen when no domain list exists and trusted can never be
                // set.
                if (hasUntrustedReceivere && (hasTrustedReceivere == true || internalDomains == null)) { //Hvis der ikke er tillid overhovedet, er det ligegyldigt hvad vi har at gøre med
                    break;
                }
            }
            // Example: one untrusted and one trusted receiver give ExternalReceiver |
            // ExternalTrustedReceiver. Only trusted receivers give ExternalTrustedReceiver, and
            // none of either give None.
            ExternalReceiverTypes hasExternalReceiverAndTrustedReceivers = ExternalReceiverTypes.None;
            if (hasUntrustedReceivere)
                hasExternalReceiverAndTrustedReceivers = ExternalReceiverTypes.ExternalReceiver;

            if (hasTrustedReceivere)
                hasExternalReceiverAndTrustedReceivers = hasExternalReceiverAndTrustedReceivers | ExternalReceiverTypes.ExternalTrustedReceiver;

            return hasExternalReceiverAndTrustedReceivers;
        }
        /// <summary>
        /// Any flag counts, so a receiver only on a trusted internal domain still makes this return
        /// true.
        /// </summary>
        public static bool HasExternalReceiver(List<EsdhParty> receivers, int? authorityId, string[] internalDomains, bool checkDistributionLists, EsdhUserInfo userInfo) {
            return HasExternalReceiverAndTrustedReceiver(receivers, authorityId, internalDomains, checkDistributionLists, userInfo) != ExternalReceiverTypes.None;
        }

        /// <summary>
        /// Adds the dossier's CC and BCC parties to the receiver list before classifying them all
        /// together.
        /// </summary>
        public static bool HasExternalReceiver(long dossierNodeId, int? authorityId, string[] internalDomains, bool checkDistributionLists, EsdhUserInfo userInfo) {
            var receivers = GetReceivers(dossierNodeId, userInfo);
            receivers.AddRange(GetCCList(dossierNodeId, userInfo));
            receivers.AddRange(GetBccList(dossierNodeId, userInfo));
            return HasExternalReceiver(receivers, authorityId, internalDomains, checkDistributionLists, userInfo);
        }
        /// <summary>
        /// A receiver is internal when it is not a distribution list and is not sent by e-mail.
        /// Distribution lists never make this true.
        /// </summary>
        public static bool HasInternalReceiver(List<EsdhParty> allReceivers, UserInfo userInfo) {
            return allReceivers.Exists(p => p.IsDistributionList == false && SendToThisPartyAsEmail(p, userInfo) == false);
        }
        /// <summary>
        /// Returns the responsible unit's DocId. An organization gives its own DocId, and a user
        /// gives the DocId of the organization found through the membership. Null input, a user
        /// without a membership or an unresolved membership gives null.
        /// </summary>
        public static int? GetUnitDocId(EsdhParty responsible) {
            int? docId = null;
            if (responsible != null) {
                if (responsible.IsOrganization) {
                    docId = responsible.DocId.Value;
                } else if (responsible.MembershipId.HasValue) {
                    var responsibleUnit = GetOrganizationByMembershipIdWithId(responsible.MembershipId.Value);
                    if (responsibleUnit != null) docId = responsibleUnit.DocId;

                }
            }
            return docId;
        }
        /// <summary>
        /// Counts only active parties of the given type, unlike the DELETE above, which removes
        /// rows whether active or not. count(*) comes back from the database as an int, which the
        /// direct cast relies on.
        /// </summary>
        public static int GetPartyCount(long dossierNodeId, PartyType partyType) {
            string sql = "SELECT count(*) from nodeparty where nodeId=@dossierNodeId and Active=1 and partyType=@partyType";
            var dbHandler = new DBHandler();
            var command = dbHandler.BuildCommand(sql);
            command.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            command.Parameters.AddWithValue("@partyType", (int)partyType);
            return (int)dbHandler.ExecuteScalar(command);
        }
    }
}
