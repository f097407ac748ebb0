/*
 * Creates and updates party rows in the nodeParty table for dossier and case nodes. Both create
 * paths run the node lock check unless the party type is exempt. They insert one row with an
 * open-ended active period and with access flags that are kept only for parties internal to the
 * caller's authority. They then read back the new identity and clear the node's cache. Dossier
 * creation also checks and normalises the CPR/CVR value, can place the dossier in the party's
 * inbox, desktop or an organisation archive depending on party type, and can recompute dossier
 * node access; the public wrappers then write an audit log entry. The update path checks the
 * CPR/CVR value the same way, skips the write when nothing changed, and refuses to change a DocId
 * that is already set.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Product.F2.Common;
using PrivaVia.CPR;
using PrivaVia.Database;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Cabinet.Server.Server.ReceiverRegistration;
using PushService.Messages;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Log;

namespace PrivaVia.Cabinet.Server.Server
{
    public static partial class EsdhPartyHandler 
    {
        /// <summary>
        /// Handle the creation of an ESDH party entry
        /// </summary>
        /// <param name="nodeId">The node the party belongs to</param>
        /// <param name="party">The party to create</param>
        private static EsdhParty CreateCaseNodeParty(long nodeId, EsdhParty party, EsdhUserInfo userinfo)
        {
            // The lock check runs before any field is touched or any row is written, so a party of
            // a non-exempt type never reaches the insert on a locked node; exempt types, such as a
            // FointAction party, are inserted regardless.
            if (EnforceNodeLock(party.Type)) lockService.AssertNotLocked(nodeId);

            // Case parties always start with all three access flags cleared, so whatever the
            // caller requested, the access parameters added below evaluate to false; this also
            // changes the caller's own object, which is the one returned.
            party.WriteAccessToNode = false;
            party.ReadAccessToNode = false;
            party.DocumentWriteAccess = false;

            DBHandler db = new DBHandler();
            // One row is inserted with INSERT ... SELECT over parameters, and the same batch then
            // selects SCOPE_IDENTITY(), the identity generated in this scope, which ExecuteScalar
            // returns as the first column of the first row. INSERT ... SELECT matches columns by
            // position (the three access parameters have no alias), so both lists must stay in the
            // same order when a column is added.
            string query = @"insert into nodeParty (nodeId,
                                            docId,
                                            isOrganization,
                                            name,
                                            role,
                                            organizationTitle,
                                            organizationType,
                                            addressCo,
                                            addressRoadName,
                                            addressHouseNumber,
                                            addressHouseLetter,
                                            addressFloor,
                                            addressDoor,
                                            address1,
                                            address2,
                                            countryCode,
                                            postalCode,
                                            city,
                                            postageGroup,
                                            phone,
                                            mobilephone,
                                            local,
                                            privatePhone,
                                            telefax,
                                            eMail,
                                            web,
                                            contactPerson,
                                            isSender,
                                            isReceiver,
                                            partyType,
                                            dossierRead,
                                            status,
                                            deadline,
                                            membershipId,
                                            dossierReadByUserOrg,
                                            matchesNodeParty,
                                            sentByEmailAdress,
                                            sentByName,
                                            dossierReadDate,
                                            addedToInboxDate,
                                            updatedByDocId,
                                            updatedByName,
                                            CVRCPR,
                                            CVR_P,
                                            active,
                                            activeFrom,
                                            activeTo,
                                            readAccessToNode,
                                            writeAccessToNode,
                                            documentWriteAccess,
                                            FromDistributionListId,
                                            DossierPartyTypeId,
                                            ProtectedAddress,
                                            IsExtraEmail
                                            )
                     select @nodeId nodeId,
                            @docId docId,
                            @isOrganization isOrganization,
                            @name name,
                            @role role,
                            @organizationTitle organizationTitle,
                            @organizationType organizationType,
                            @addressCo addressCo,
                            @addressRoadName addressRoadName,
                            @addressHouseNumber addressHouseNumber,
                            @addressHouseLetter addressHouseLetter,
                            @addressFloor addressFloor,
                            @addressDoor addressDoor,
                            @address1 address1,
                            @address2 address2,
                            @countryCode countryCode,
                            @postalCode postalCode,
                            @city city,
                            @postageGroup postageGroup,
                            @phone phone,
                            @mobilePhone mobilephone,
                            @local local,
                            @privatePhone privatePhone,
                            @telefax telefax,
                            @eMail eMail,
                            @web web,
                            @contactPerson contactPerson,
                            @isSender isSender,
                            @isReceiver isReceiver,
                            @partyType partyType,
                            @dossierRead dossierRead,
                            @status status,
                            @deadline deadline,
                            @membershipId membershipId,
                            @dossierReadByUserOrg dossierReadByUserOrg,
                            @matchesNodeParty matchesNodeParty, 
                            @sentByEmailAdress sentByEmailAdress,
                            @sentByName sentByName,
                            @dossierReadDate dossierReadDate,
                            @addedToInboxDate addedToInboxDate,
                            @updatedByDocId updatedByDocId,
                            @updatedByName updatedByName,
                            @CVRCPR CVRCPR,
                            @CVR_P CVR_P,
                            @active active,
                            @activeFrom activeFrom,
                            @activeTo activeTo,
                            @readAccessToNode,
                            @writeAccessToNode,
                            @documentWriteAccess,
                            @FromDistributionListId,
                            @DossierPartyTypeId DossierPartyTypeId,
                            @ProtectedAddress ProtectedAddress,
                            @IsExtraEmail IsExtraEmail
                          SELECT SCOPE_IDENTITY() AS NewID";

            SqlCommand dbCommand = db.BuildCommand(query);
            // Only nodeId, the active period and the three access flags are added in this method;
            // every other parameter the query names is left to BuildSqlParameterForInsertUpdate,
            // which the insert paths call with false and the update path with true.
            dbCommand.Parameters.AddWithValue("@nodeId", nodeId);
            BuildSqlParameterForInsertUpdate(dbCommand, party, false);
            dbCommand.Parameters.AddWithValue("@active", true);
            // activeFrom is the server's local time at creation, and a null activeTo leaves the
            // active period open-ended.
            dbCommand.Parameters.AddWithValue("@activeFrom", System.DateTime.Now);
            dbCommand.Parameters.AddWithValue("@activeTo", DBNull.Value);

            // The user might be able to grant access, but should only be allowed set an org when they actually are in that org
            dbCommand.Parameters.AddWithValue("@readAccessToNode", party.ReadAccessToNode && party.IsInternalToAuthority(userinfo.AuthorityId));
            // Each flag is stored only when it was requested and the party is internal to the
            // caller's authority; for example ReadAccessToNode true on a party outside
            // userinfo.AuthorityId is stored as false. Here the flags were cleared above, so all
            // three store false.
            dbCommand.Parameters.AddWithValue("@writeAccessToNode", party.WriteAccessToNode && party.IsInternalToAuthority(userinfo.AuthorityId));
            dbCommand.Parameters.AddWithValue("@documentWriteAccess", party.DocumentWriteAccess && party.IsInternalToAuthority(userinfo.AuthorityId));

            logger.DebugFormat("Creating party '{0}' type {1}", party.Name, party.Type);

            // A null or DBNull result means no identity came back; the method then returns null
            // and leaves the cache untouched.
            var obj = db.ExecuteScalar(dbCommand);

            if (obj != null && obj != DBNull.Value)
            {
                // SCOPE_IDENTITY() is typed numeric in SQL Server, so the boxed value is a
                // decimal; it must be unboxed to decimal before converting to long, because
                // casting the object straight to long throws InvalidCastException.
                party.Id = (long)(decimal)obj;

                // Clear the cache to make sure we don't have wrong information available 
                ClearCache(nodeId);
                // The caller gets back the same instance it passed in, now carrying the new Id.
                return party;

            }
            return null;
        }

        /// <summary>
        /// Whether the node lock applies to parties of the given type. Parties of the listed types are exempt.
        /// </summary>
        /// <param name="partyType"></param>
        static bool EnforceNodeLock(PartyType? partyType)
        {
            // A null type is unequal to each listed value, so a party without a type is subject to
            // the lock.
            return
                partyType != PartyType.CitizenCustomerCenter &&
                partyType != PartyType.FointCitizenAction &&
                partyType != PartyType.FointWorkplaceAction &&
                partyType != PartyType.FointAction;
        }

        /// <summary>
        /// Handle the creation of an ESDH party entry
        /// </summary>
        /// <param name="dossier">The dossier the party belongs to</param>
        /// <param name="party">The party to create</param>
        /// <param name="userinfo"></param>
        /// <param name="CreateDossierLocations"></param>
        private static EsdhParty CreateNodeParty(F2Dossier dossier, EsdhParty party, EsdhUserInfo userinfo, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, bool CreateDossierLocations = true)
        {
            // The CPR/CVR value is checked before the lock or any write, so a malformed number
            // fails with a ValidationException whose localised message, built through _, lists the
            // accepted formats.
            if (!CPRCVRUtility.IsValidCprNumber(party.CVRCPR))
                throw new ValidationException(party.ToString() + ": " + _("Invalid CPR/CVR format\nValid formats\n{0}", CPRCVRUtility.CprCvrFormatTitle));

            // The value returned by StripCPRHyphen replaces the caller's value on the party object
            // and is the one bound into the row.
            party.CVRCPR = CPRUtility.StripCPRHyphen(party.CVRCPR);

            // Same lock rule as for case parties, but it runs after validation, so an invalid
            // number is reported even on a locked node.
            if (EnforceNodeLock(party.Type)) lockService.AssertNotLocked(dossier.NodeId);

            DBHandler db = new DBHandler();
            // Same INSERT ... SELECT as in CreateCaseNodeParty, with a semicolon ending the insert
            // before SCOPE_IDENTITY() is selected; the column and select lists must stay in
            // matching order.
            string query = @"insert into nodeParty (nodeId,
                                            docId,
                                            isOrganization,
                                            name,
                                            role,
                                            organizationTitle,
                                            organizationType,
                                            addressCo,
                                            addressRoadName,
                                            addressHouseNumber,
                                            addressHouseLetter,
                                            addressFloor,
                                            addressDoor,
                                            address1,
                                            address2,
                                            countryCode,
                                            postalCode,
                                            city,
                                            postageGroup,
                                            phone,
                                            mobilephone,
                                            local,
                                            privatePhone,
                                            telefax,
                                            eMail,
                                            web,
                                            contactPerson,
                                            isSender,
                                            isReceiver,
                                            partyType,
                                            dossierRead,
                                            status,
                                            deadline,
                                            membershipId,
                                            dossierReadByUserOrg,
                                            matchesNodeParty,
                                            sentByEmailAdress,
                                            sentByName,
                                            dossierReadDate,
                                            addedToInboxDate,
                                            updatedByDocId,
                                            updatedByName,
                                            CVRCPR,
                                            CVR_P,
                                            active,
                                            activeFrom,
                                            activeTo,
                                            readAccessToNode,
                                            writeAccessToNode,
                                            documentWriteAccess,
                                            FromDistributionListId,
                                            DossierPartyTypeId,
                                            ProtectedAddress,
                                            IsExtraEmail
                                            )
                     select @nodeId nodeId,
                            @docId docId,
                            @isOrganization isOrganization,
                            @name name,
                            @role role,
                            @organizationTitle organizationTitle,
                            @organizationType organizationType,
                            @addressCo addressCo,
                            @addressRoadName addressRoadName,
                            @addressHouseNumber addressHouseNumber,
                            @addressHouseLetter addressHouseLetter,
                            @addressFloor addressFloor,
                            @addressDoor addressDoor,
                            @address1 address1,
                            @address2 address2,
                            @countryCode countryCode,
                            @postalCode postalCode,
                            @city city,
                            @postageGroup postageGroup,
                            @phone phone,
                            @mobilePhone mobilephone,
                            @local local,
                            @privatePhone privatePhone,
                            @telefax telefax,
                            @eMail eMail,
                            @web web,
                            @contactPerson contactPerson,
                            @isSender isSender,
                            @isReceiver isReceiver,
                            @partyType partyType,
                            @dossierRead dossierRead,
                            @status status,
                            @deadline deadline,
                            @membershipId membershipId,
                            @dossierReadByUserOrg dossierReadByUserOrg,
                            @matchesNodeParty matchesNodeParty, 
                            @sentByEmailAdress sentByEmailAdress,
                            @sentByName sentByName,
                            @dossierReadDate dossierReadDate,
                            @addedToInboxDate addedToInboxDate,
                            @updatedByDocId updatedByDocId,
                            @updatedByName updatedByName,
                            @CVRCPR CVRCPR,
                            @CVR_P CVR_P,
                            @active active,
                            @activeFrom activeFrom,
                            @activeTo activeTo,
                            @readAccessToNode,
                            @writeAccessToNode,
                            @documentWriteAccess,
                            @FromDistributionListId,
                            @DossierPartyTypeId DossierPartyTypeId,
                            @ProtectedAddress ProtectedAddress,
                            @IsExtraEmail IsExtraEmail;
                          SELECT SCOPE_IDENTITY() AS NewID";

            SqlCommand dbCommand = db.BuildCommand(query);
            // The row belongs to the dossier's node; the dossier object itself is only used again
            // for locations, access and cache.
            dbCommand.Parameters.AddWithValue("@nodeId", dossier.NodeId);
            BuildSqlParameterForInsertUpdate(dbCommand, party, false);
            dbCommand.Parameters.AddWithValue("@active", true);
            dbCommand.Parameters.AddWithValue("@activeFrom", System.DateTime.Now);
            dbCommand.Parameters.AddWithValue("@activeTo", DBNull.Value);

            // The user might be able to grant access, but should only be allowed set an org when they actually are in that org
            dbCommand.Parameters.AddWithValue("@readAccessToNode", party.ReadAccessToNode && party.IsInternalToAuthority(userinfo.AuthorityId));
            // Unlike the case path, the requested flags are not cleared first, so an internal
            // party keeps the access it asked for while an external party's flags are stored as
            // false.
            dbCommand.Parameters.AddWithValue("@writeAccessToNode", party.WriteAccessToNode && party.IsInternalToAuthority(userinfo.AuthorityId));
            dbCommand.Parameters.AddWithValue("@documentWriteAccess", party.DocumentWriteAccess && party.IsInternalToAuthority(userinfo.AuthorityId));

            logger.DebugFormat("Creating party '{0}' type {1}", party.Name, party.Type);

            // A null or DBNull result skips every follow-up step and returns null.
            var result = db.ExecuteScalar(dbCommand);

            if (result != null && result != DBNull.Value)
            {
                // Same decimal-then-long conversion of the SCOPE_IDENTITY() value as for case
                // parties.
                party.Id = (long)(decimal)result;
                // Locations are created only when CreateDossierLocations is true;
                // CreateDossierParty passes the inverse of its skipCreateLocation argument.
                if (CreateDossierLocations) CreateDossierLocationFromNodeParty(party, dossier, userinfo);

                // Dossier node access is recomputed only when the caller asks for it, and only
                // after the insert and the location step have completed.
                if (updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                    AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);

                // Clear the cache to make sure we don't have wrong information available 
                ClearCache(dossier.NodeId);
                // Returns the caller's instance with its new Id; the node cache was cleared just
                // before.
                return party;

            }
            // No row id came back, so no locations, access update or cache clear happened.
            return null;
        }

        /// <summary>
        /// Chooses from the party type whether to put the dossier into the party's inbox or onto
        /// its desktop, and whether to archive it for the party's organisation, then calls
        /// DossierLocationService for each chosen entry. Only parties that have a DocId and are
        /// internal to the caller's authority get any location; all others are skipped entirely.
        /// </summary>
        private static void CreateDossierLocationFromNodeParty(EsdhParty party, F2Dossier dossier, EsdhUserInfo uinf)
        {
            if (party.DocId != null && party.IsInternalToAuthority(uinf.AuthorityId))
            {
                // Defaults are no per-party entry, Inbox as the target, and no organisation
                // archive; Organization, ExternalPerson, InternalPerson and any type not listed in
                // the switch keep these defaults and get nothing.
                bool addToInbox = false;
                PrivaVia.Product.F2.Common.DossierLocation.Locations locationToBeCreated = PrivaVia.Product.F2.Common.DossierLocation.Locations.Inbox;
                int? orgMembershipIdToCreateArchiveLocationFor = null;
                DossierLocationService dossierLocationService = new DossierLocationService();
                switch (party.Type)
                {
                    case PartyType.Organization:
                    case PartyType.ExternalPerson:
                    case PartyType.InternalPerson:
                        break;
                    // A trusted unit from mail gets an inbox entry, and the organisation found
                    // through its MembershipId gets an archive entry.
                    case PartyType.TrustedUnitFromMail:
                        addToInbox = true;
                        orgMembershipIdToCreateArchiveLocationFor = party.MembershipId;
                        break;
                    case PartyType.Applicant:
                        addToInbox = true;
                        break;
                    // A case worker gets the inbox entry unless it is the current user; for
                    // example, a user adding themselves as case worker gets no inbox entry but
                    // still triggers the archive entry for their membership organisation when
                    // MembershipId is set. DocId.Value is safe because DocId was checked above.
                    case PartyType.CaseWorker:
                        addToInbox = party.DocId.Value != UserHandler.GetUserId(uinf);
                        orgMembershipIdToCreateArchiveLocationFor = party.MembershipId;
                        break;
                    case PartyType.CaseSupervisor:
                        // don't add supervisors if they are assigned to the case (the assignee shoud have it on his desktop)
                        addToInbox = GetCaseWorkerWithId(dossier.NodeId) == null;
                        break;
                    // A sender always gets a per-party entry, but its kind depends on the dossier:
                    // Inbox when it was imported from mail, otherwise View, which puts the dossier
                    // on the sender's desktop instead.
                    case PartyType.Sender:
                        addToInbox = true;
                        locationToBeCreated = dossier.IsImportedFromMail ? PrivaVia.Product.F2.Common.DossierLocation.Locations.Inbox : PrivaVia.Product.F2.Common.DossierLocation.Locations.View;
                        break;
                    case PartyType.Receiver:
                        // A MembershipId is what marks the receiver as an organisation here.
                        if (party.MembershipId != null)
                        {
                            // The recipient is an org
                            addToInbox = (party.DocId != UserHandler.GetUserId(uinf));
                            // The receiving organisation also gets an archive entry, independent
                            // of whether the inbox entry was added.
                            orgMembershipIdToCreateArchiveLocationFor = party.MembershipId;
                        }
                        else
                        {
                            // The recipient is user, create location as defined by config
                            addToInbox = ReceiverRegistrationAppSettings.AddDossierToUnitInbox;
                        }
                        // For a user receiver no archive entry is made; only the configuration
                        // setting decides the inbox entry.
                        break;
                }

                // addToInbox gates every per-party location, whatever locationToBeCreated holds;
                // for example a Sender on a dossier not imported from mail reaches the View case
                // through here.
                if (addToInbox)
                {
                    // add a new location to the dossier
                    switch (locationToBeCreated)
                    {
                        case PrivaVia.Product.F2.Common.DossierLocation.Locations.Inbox:
                            // Builds the caller name for the push message by reflection as
                            // namespace, type and method joined with dots, i.e.
                            // PrivaVia.Cabinet.Server.Server.EsdhPartyHandler.CreateDossierLocationFromNodeParty.
                            string methodName = MethodBase.GetCurrentMethod().DeclaringType.Namespace + "." +
                                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                    MethodBase.GetCurrentMethod().Name;
                            // Only the inbox path builds and sends a push message, with no second
                            // dossier argument and the UserDossierLocation origin; desktop and
                            // archive entries are added without one.
                            dossierLocationService.AddDossierToInbox(dossier.NodeId, party.DocId.Value, PushNotificationsHandler.CreateDossierPushMessage(dossier, null, methodName, PushNotificationOrigin.UserDossierLocation));
                            break;
                        case PrivaVia.Product.F2.Common.DossierLocation.Locations.View:
                            // The View target puts the dossier on the party's own desktop.
                            dossierLocationService.AddDossierToDesktop(dossier.NodeId, party.DocId.Value);
                            break;
                        case PrivaVia.Product.F2.Common.DossierLocation.Locations.Archived:
                            dossierLocationService.AddDossierToArchive(dossier.NodeId, party.DocId.Value);
                            break;
                    }
                }

                // Should anyone from this org have the dossier on their desktop?
                if (orgMembershipIdToCreateArchiveLocationFor != null)
                {
                    // The archive entry goes to the organisation looked up by membership id, using
                    // that organisation's DocId rather than the party's; it is added independently
                    // of addToInbox, so a case worker who is the current user still has the
                    // dossier archived for their organisation.
                    var org = GetOrganizationByMembershipIdWithId(orgMembershipIdToCreateArchiveLocationFor.Value);
                    dossierLocationService.AddDossierToArchive(dossier.NodeId, org.DocId.Value);
                }
            }
        }

        /// <summary>
        /// Creates a party on a dossier and logs the addition
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="party"></param>
        /// <param name="userinfo"></param>
        /// <param name="skipCreateLocation"></param>
        public static EsdhParty CreateDossierParty(F2Dossier dossier, EsdhParty party, UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo userinfo, bool skipCreateLocation = false)
        {
            // The argument order differs between this wrapper (action before userinfo) and
            // CreateNodeParty (userinfo before action), and skipCreateLocation is inverted into
            // CreateDossierLocations.
            party = CreateNodeParty(dossier, party, userinfo, updateDossierNodeAccesAction, !skipCreateLocation);

            // An audit entry is written only for a party that was created and has a type; untyped
            // parties are stored but not logged.
            if (party != null && party.Type.HasValue)
            {
                LogDB.WriteAddDossierParty(userinfo, dossier.NodeId, party);
            }

            // Null when the insert returned no identity; otherwise the same instance with its new
            // Id.
            return party;
        }

        /// <summary>
        /// Public entry for case nodes: CreateCaseNodeParty clears the access flags and creates no
        /// locations and no access update, then a typed party is logged with WriteAddCaseParty.
        /// </summary>
        public static EsdhParty CreateCaseParty(long caseNodeId, EsdhParty party, EsdhUserInfo userinfo)
        {
            party = CreateCaseNodeParty(caseNodeId, party, userinfo);

            if (party != null && party.Type.HasValue)
            {
                // The log entry receives the case node id and the party after its Id has been set.
                LogDB.WriteAddCaseParty(userinfo, caseNodeId, party);
            }
            return party;
        }

        /// <summary>
        /// Update a node party without checking access
        /// </summary>
        /// <param name="party"></param>
        /// <param name="nodeId">The node id to which the nodeparty belongs</param>
        public static void UpdateNodePartyWithoutAccessCheck(long nodeId, EsdhParty party, EsdhUserInfo userInfo)
        {
            // Same CPR/CVR check and localised ValidationException as on creation, done before the
            // lock check or any read.
            if (!CPRCVRUtility.IsValidCprNumber(party.CVRCPR))
                throw new ValidationException(party.ToString() + ": " + _("Invalid CPR/CVR format\nValid formats\n{0}", CPRCVRUtility.CprCvrFormatTitle));

            // The stripped value replaces the caller's value on the object and is what the UPDATE
            // writes.
            party.CVRCPR = CPRUtility.StripCPRHyphen(party.CVRCPR);

            // The lock rule for updates matches creation: exempt party types can be updated on a
            // locked node.
            if (EnforceNodeLock(party.Type)) lockService.AssertNotLocked(nodeId);

            EsdhParty oldParty = null;

            // The stored row is loaded only when the party has an Id; GetNodeParty is given the
            // caller's userInfo.
            if (party.Id != null)
                oldParty = GetNodeParty(party.Id.Value, userInfo);

            // When EsdhParty.Equals reports the party unchanged against the stored row, the method
            // returns without writing anything.
            if (party.Equals(oldParty))
                return;

            // A DocId that is already set may not change: stored 5 and new 7 throws, while stored
            // null and new 7 is allowed and writes 7.
            if (oldParty != null && oldParty.DocId != null && party.DocId != oldParty.DocId)
                throw new Exception("DocId cannot be changed in an update of a nodeparty");

            // Rewrites the listed columns from the party for the single row with that Id; nodeId,
            // active, activeFrom, activeTo, the three access columns and IsExtraEmail are not in
            // the SET list and keep their stored values.
            string sqlq = @"UPDATE [nodeParty]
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

            DBHandler db = new DBHandler();
            SqlCommand dbCommand = db.BuildCommand(sqlq);
            // The row is chosen only by the party's Id; nodeId is used above for the lock check
            // but not in the WHERE clause.
            dbCommand.Parameters.AddWithValue("@Id", party.Id);
            // The update passes true where the inserts pass false, so the parameters must still
            // cover every name the SET list uses.
            BuildSqlParameterForInsertUpdate(dbCommand, party, true);
            // The affected-row count is not inspected, and this method clears no cache after the
            // write.
            db.ExecuteNonQuery(dbCommand);

        }
    }
}
