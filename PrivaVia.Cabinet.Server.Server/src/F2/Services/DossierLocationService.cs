/*
 * Manages where dossiers appear for a user or an organizational unit: Inbox, Desktop, Archive,
 * Outbox and Bin. Per-owner rows go through UserDossierLocationHandler and per-location rows
 * through DossierLocationHandler. The owner is the docId, which is either the current user's id or
 * an organization id for unit locations. Adds first ensure the owner row exists and then create
 * the location; several of them also create or refresh an Archive entry. When delayed inbox is
 * licensed and the acting user has no urgent date set, inbox inserts outside work hours are queued
 * on DelayedTimerActionService instead of written. Deadline and flag changes check read access,
 * and unit changes are audit-logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.DelayedTimerActions;
using PrivaVia.Cabinet.Server.Server.DossierUnread;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.License;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using JetBrains.Annotations;
using PushService.Messages;
using static PrivaVia.Cabinet.Server.Server.EsdhPartyHandler;

using static PrivaVia.Product.F2.Common.DossierLocation;
namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public class DossierLocationService : IDossierLocationService
    {
        /// <summary>
        /// Localization shortcut: `_("text", args)` formats a localized message, and it is used for
        /// the exception texts below.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved from the container on every access rather than cached; the current user context
        /// and user info below are read through it each time.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        private ILicenseService LicenseService => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();

        
        /// <summary>
        /// Each handler is created on first use and reused for the lifetime of this service object,
        /// and the same lazy pattern repeats for every handler below.
        /// </summary>
        private UserDossierLocationHandler _userDossierLocationHandler;
        private UserDossierLocationHandler UserDossierLocationHandler
        {
            get
            {
                if(_userDossierLocationHandler == null)
                    _userDossierLocationHandler = new UserDossierLocationHandler();

                return _userDossierLocationHandler;
            }
        }

        private DossierLocationHandler _dossierLocationHandler;
        private DossierLocationHandler DossierLocationHandler
        {
            get
            {
                if (_dossierLocationHandler == null)
                    _dossierLocationHandler = new DossierLocationHandler();

                return _dossierLocationHandler;
            }
        }

        
        private PushNotificationsHandler _pushNotificationsHandler;
        private PushNotificationsHandler PushNotificationsHandler
        {
            get
            {
                if (_pushNotificationsHandler == null)
                    _pushNotificationsHandler = new PushNotificationsHandler();

                return _pushNotificationsHandler;
            }
        }

        private DossierService _dossierService;
        private DossierService DossierService
        {
            get
            {
                if (_dossierService == null)
                    _dossierService = new DossierService();

                return _dossierService;
            }
        }

        private DossierUnreadHandler _dossierUnreadHandler;
        private DossierUnreadHandler DossierUnreadHandler
        {
            get
            {
                if (_dossierUnreadHandler == null)
                    _dossierUnreadHandler = new DossierUnreadHandler();

                return _dossierUnreadHandler;
            }
        }

        public void AddDossierToInbox(long nodeId, int docId, PushServiceDossierBaseMessage pushMessage, bool skipCreationOfDomainEvents = false)
        {
            // Queuing needs all of these: delayed inbox is licensed, the acting user has no urgent
            // timestamp, the recipient docId is an existing user, and it is outside work hours.
            // The queued args carry the push message and the domain-event flag, and nothing is
            // written now.
            if (LicenseService.LicenseInformation.DelayedInboxLicensed
                && !CurrentUserInfo.UrgentSetDateTime.HasValue && UserHandler.UserExists(docId))
            {
                var delayedManager = new DelayedTimerActionService();
                if(delayedManager.IsOutsideWorkHours() && UserHandler.UserExists(docId))
                {
                    delayedManager.DelayedAddToInbox(new DelayedActionAddToInboxArgs(docId)
                    {
                        NodeId = nodeId,
                        PushMessage = pushMessage,
                        SkipCreationOfDomainEvents = skipCreationOfDomainEvents,
                    });
                    return;
                }
            }

            // The owner row is created before its location rows. Inbox moves to the top of the
            // sort order, the Archive entry keeps its existing sort date, and any Bin entry for
            // this owner is removed.
            UserDossierLocationHandler.CreateIfNotExists(nodeId, docId);
            DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Inbox, SortDateOperation.MoveToTop);
            DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Archive, SortDateOperation.LeaveAlone);
            DossierLocationHandler.DeleteDossierLocations(nodeId, docId, Locations.Bin);
            // Only this recipient is marked unread, and the locations' modified markers are left
            // untouched, unlike InsertDossierLocation, which marks them.
            DossierUnreadHandler.MarkDossierAsUnreadLeaveLocationsModifiedAlone(nodeId, new[] { docId });

            // Pushes go only to existing users, and none at all when skipCreationOfDomainEvents is
            // true; a null pushMessage is ignored by SendDossierPushMessage.
            if (!skipCreationOfDomainEvents)
            {
                bool sendPushEvents = UserHandler.UserExists(userId: docId);
                if (sendPushEvents)
                {
                    SendDossierPushMessage(pushMessage, docId);
                }
            }
        }

        /// <summary>
        /// Unlike the inbox path, desktop adds are never delayed, leave any Bin entry in place and
        /// mark nothing unread or modified.
        /// </summary>
        public void AddDossierToDesktop(long nodeId, int docId)
        {
            UserDossierLocationHandler.CreateIfNotExists(nodeId, docId);
            DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Desktop, SortDateOperation.MoveToTop);
            DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Archive, SortDateOperation.LeaveAlone);
        }

        /// <summary>
        /// Here Archive itself moves to the top, while AddDossierToInbox and AddDossierToDesktop
        /// leave its sort date alone; a Bin entry is removed.
        /// </summary>
        public void AddDossierToArchive(long nodeId, int docId)
        {
            UserDossierLocationHandler.CreateIfNotExists(nodeId, docId);
            DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Archive, SortDateOperation.MoveToTop);
            DossierLocationHandler.DeleteDossierLocations(nodeId, docId, Locations.Bin);
        }

        /// <summary>
        /// Creates only the Outbox entry; no Archive entry is added here.
        /// </summary>
        public void AddDossierToOutbox(long nodeId, int docId)
        {
            UserDossierLocationHandler.CreateIfNotExists(nodeId, docId);
            DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Outbox, SortDateOperation.MoveToTop);
        }

        /// <summary>
        /// Deletes the Outbox entry by dossier id alone without naming an owner, whereas the
        /// private overload below targets one docId.
        /// </summary>
        public void RemoveDossierFromOutbox(long nodeId)
        {
            DossierLocationHandler.DeleteLocationForDossier(dossierNodeId: nodeId, location: Locations.Outbox);
        }

        private void RemoveDossierFromOutbox(long dossierNodeId, int docId)
        {
            DossierLocationHandler.DeleteDossierLocations(dossierNodeId, docId, Locations.Outbox);
        }

        /// <summary>
        /// A null args throws from the Requires check before any lookup. Only dossiers whose
        /// delivery has failed may be removed, and only from the current user's own outbox; the
        /// removal is then audit-logged with the current user as sender party.
        /// </summary>
        public void RemoveDossierFromMyOutbox(RemoveDossierFromMyOutboxArgs args)
        {
            args.Requires(nameof(args)).IsNotNull();

            if (DossierService.HasDossierDeliveryFailed(args.DossierNodeId) == false)
                throw new ValidationException(_("Only failed dossiers can be removed from the outbox."));

            RemoveDossierFromOutbox(args.DossierNodeId, CurrentUserInformation.CurrentUserId);
            var sender = GetUserAsEsdhParty(CurrentUserInfo.OrganizationId, CurrentUserInformation.CurrentUserId, CurrentUserInformation.CurrentUserInfo);
            LogDB.WriteDossierManuallyRemovedFromOutbook(CurrentUserInformation.CurrentUserInfo, sender, args.DossierNodeId);
        }

        public bool IsDossierInMyOutbox(long dossierNodeId)
        {
            return DossierLocationHandler.LocationExists(dossierNodeId, CurrentUserInformation.CurrentUserId, Locations.Outbox);
        }

        /// <summary>
        /// Adds Bin with the dossier at the top; this method removes no other location, so entries
        /// such as Archive stay.
        /// </summary>
        public void AddDossierToMyBin(long dossierNodeId)
        {
            var docId = CurrentUserInformation.CurrentUserId;
            UserDossierLocationHandler.CreateIfNotExists(dossierNodeId, docId);
            DossierLocationHandler.CreateDossierLocation(dossierNodeId, docId, Locations.Bin, SortDateOperation.MoveToTop);
        }

        public void RemoveDossierFromMyBin(long dossierNodeId)
        {
            RemoveLocation(Locations.Bin, dossierNodeId, CurrentUserInformation.CurrentUserId);
        }

        /// <summary>
        /// Passes the current user's access dimension to AccessRightRead, unlike the insert and
        /// move checks below, which call it without one; a denial is flagged to be shown on the
        /// client.
        /// </summary>
        private void CheckReadAccessOnDossier(long nodeId)
        {
            if (!AccessHandler.AccessRightRead(nodeId, CurrentUserInformation.CurrentUserInfo.StaffId, accessDimension: AccessHandler.GetAccessDimension(CurrentUserInformation.CurrentUserInfo)))
                throw new AccessDeniedException(_("You don't have access to read one or more dossiers."), localizeMsg: false, showMessageOnClient: true);
        }

        /// <summary>
        /// The three public entry points share one read-access check and differ only in the insert
        /// delegate. The personal variant does exactly what InsertDossierLocation does, and the
        /// unit variant also logs.
        /// </summary>
        public void InsertDossierInPersonalLocationWithAccessCheck(Locations location, long nodeId, int docId) => InsertDossierLocationWithAccessCheck(location, nodeId, docId, InsertDossierInPersonalLocation);

        public void InsertDossierInUnitLocationWithAccessCheck(Locations location, long nodeId, int docId) => InsertDossierLocationWithAccessCheck(location, nodeId, docId, InsertDossierInUnitLocation);

        public void InsertDossierLocationWithAccessCheck(Locations location, long nodeId, int docId) => InsertDossierLocationWithAccessCheck(location, nodeId, docId, InsertDossierLocation);

        /// <summary>
        /// The check runs before the delegate, so nothing is written when access is denied. The
        /// exception carries a detailed message naming the staff id and node id, plus a generic one
        /// that does not say which case applied.
        /// </summary>
        private void InsertDossierLocationWithAccessCheck(Locations location, long nodeId, int docId, Action<Locations, long, int> insertDossier)
        {
            if (!AccessHandler.AccessRightRead(nodeId, CurrentUserInformation.CurrentUserInfo.StaffId))
                throw new AccessDeniedException(_("User with staff id: {0} doesn't have read access to dossier with nodeid: {1}", CurrentUserInformation.CurrentUserInfo.StaffId, nodeId), _("Either the dossier does not exist or you do not have access to it"), localizeMsg: false);

            insertDossier(location, nodeId, docId);
        }

        public void InsertDossierInPersonalLocation(Locations location, long dossierNodeId, int docId) => InsertDossierLocation(location, dossierNodeId, docId);

        /// <summary>
        /// The log uses the current organization, not docId, and covers only Inbox and Desktop; a
        /// missing party registry entry logs a null unit name. The log is written even when
        /// InsertDossierLocation queued the inbox insert instead of writing it.
        /// </summary>
        public void InsertDossierInUnitLocation(Locations location, long dossierNodeId, int docId)
        {
            InsertDossierLocation(location, dossierNodeId, docId);

            var unit = GetOrganizationNameAndEmailFromPartyRegistry(CurrentUserInformation.CurrentOrganizationId, CurrentUserInfo);
            if (location == Locations.Inbox)
                LogDB.WriteDossierAddedToUnitInbox(dossierNodeId, CurrentUserInfo, unit?.Item1);
            else if(location == Locations.Desktop)
                LogDB.WriteDossierAddedToUnitDesktop(dossierNodeId, CurrentUserInfo, unit?.Item1);
        }

        public void InsertDossierLocation(Locations location, long nodeId, int docId)
        {
            // Same delayed-inbox rule as AddDossierToInbox, but it applies only when the target
            // location is Inbox.
            if (LicenseService.LicenseInformation.DelayedInboxLicensed
                && location == Locations.Inbox
                && !CurrentUserInfo.UrgentSetDateTime.HasValue)
            {
                var delayedManager = new DelayedTimerActionService();
                if (delayedManager.IsOutsideWorkHours() && UserHandler.UserExists(docId))
                {
                    delayedManager.DelayedInsertDossierLocation(new DelayedActionInsertDossierLocationArgs(docId)
                    {
                        NodeId = nodeId,
                        Location = location,
                    });
                    return;
                }
            }

            UserDossierLocationHandler.CreateIfNotExists(nodeId, docId);
            DossierLocationHandler.CreateDossierLocation(nodeId, docId, location, SortDateOperation.MoveToTop);

            // Every non-Archive insert also moves Archive to the top, and both touched locations
            // are then marked modified. Example: inserting into Desktop marks {Desktop, Archive},
            // while inserting into Archive marks just {Archive}.
            var modifiedLocations = new HashSet<Locations> { location };
            if (location != Locations.Archive)
            {
                DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Archive, SortDateOperation.MoveToTop);
                modifiedLocations.Add(Locations.Archive);
            }

            DossierLocationHandler.MarkLocationsAsModified(nodeId, docId, modifiedLocations);
            new DossierLastModifiedHandler().SetLastModified(CurrentUserInfo, nodeId);
        }

        /// <summary>
        /// With unitLocation the deadline is set on the current user's organization, so
        /// OrganizationId must have a value or .Value throws. Only unit changes are logged, with
        /// the old and new deadline; personal deadlines are not logged.
        /// </summary>
        public void UpdateDeadline([CanBeNull] DateTime? deadline, long nodeId, bool unitLocation)
        {
            CheckReadAccessOnDossier(nodeId);

            var docId = unitLocation ? CurrentUserInformation.CurrentUserInfo.OrganizationId.Value : CurrentUserInformation.CurrentUserId;
            var result = UserDossierLocationHandler.UpdateDeadline(deadline, nodeId, docId);
            if (unitLocation)
                LogDB.WriteDossierUnitDeadlineChanged(CurrentUserInformation.CurrentUserInfo, nodeId, docId, result.OldDeadline, result.NewUserDossierLocation.Deadline);
        }

        /// <summary>
        /// Runs the single-node overload in list order, so each dossier gets its own access check.
        /// If one check fails, the exception stops the loop and earlier dossiers stay updated; an
        /// empty list does nothing.
        /// </summary>
        public void UpdateDeadline([CanBeNull] DateTime? deadline, List<long> nodeIds, bool unitLocation)
        {
            foreach (var nodeId in nodeIds)
                UpdateDeadline(deadline, nodeId, unitLocation);
        }

        /// <summary>
        /// Here docId is given directly, so whether to log is decided by looking it up as an
        /// organization party. A null party or a non-organization skips the log.
        /// </summary>
        public void UpdateDeadline([CanBeNull] DateTime? deadline, long nodeId, int docId)
        {
            CheckReadAccessOnDossier(nodeId);

            var result = UserDossierLocationHandler.UpdateDeadline(deadline, nodeId, docId);

            bool? isOrganization = EsdhPartyHandler.GetOrganizationAsEsdhParty(docId, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)?.IsOrganization;
            if (isOrganization.HasValue && isOrganization.Value)
                LogDB.WriteDossierUnitDeadlineChanged(CurrentUserInformation.CurrentUserInfo, nodeId, docId, result.OldDeadline, result.NewUserDossierLocation.Deadline);
        }

        /// <summary>
        /// Resolves docId the same way as the deadline overload and passes unitLocation on as
        /// docIsUnit.
        /// </summary>
        public void UpdateFlag([CanBeNull] int? flag, long nodeId, bool unitLocation)
        {
            CheckReadAccessOnDossier(nodeId);

            var docId = unitLocation ? CurrentUserInformation.CurrentUserInfo.OrganizationId.Value : CurrentUserInformation.CurrentUserId;
            UpdateFlag(flag, nodeId, docId, unitLocation);
        }

        public void UpdateFlag([CanBeNull] int? flag, List<long> nodeIds, bool unitLocation)
        {
            foreach (var nodeId in nodeIds)
                UpdateFlag(flag, nodeId, unitLocation);
        }

        /// <summary>
        /// The handler returns the old flag and the updated location. For units, both flag values
        /// are turned into enum names (null stays null) and logged with the raw values. A location
        /// push event is sent in every case, marked as unit or personal.
        /// </summary>
        public void UpdateFlag([CanBeNull] int? flag, long nodeId, int docId, bool docIsUnit)
        {
            CheckReadAccessOnDossier(nodeId);

            var result = UserDossierLocationHandler.UpdateFlag(flag, nodeId, docId);

            if (docIsUnit)
            {
                var oldFlag = result.OldFlag;
                var newFlag = result.NewUserDossierLocation.Flag;
                var oldFlagName = oldFlag != null ? DynamicEnumHandler.GetEnumName(oldFlag.Value) : null;
                var newFlagName = newFlag != null ? DynamicEnumHandler.GetEnumName(newFlag.Value) : null;

                LogDB.WriteDossierUnitFlagChanged(CurrentUserInformation.CurrentUserInfo, nodeId, docId, oldFlagName, newFlagName, result.OldFlag, result.NewUserDossierLocation.Flag);
            }

            SendLocationPushEvent(result.NewUserDossierLocation, docIsUnit, PushNotificationOrigin.UserDossierLocationFlag);
        }

        /// <summary>
        /// Removes only this one location for this owner, with no audit log and no modified
        /// marking.
        /// </summary>
        public void RemoveLocation(Locations location, long nodeId, int docId)
        {
            DossierLocationHandler.DeleteDossierLocations(nodeId, docId, location);
        }

        /// <summary>
        /// Unit removals are logged against the current organization rather than docId, and only
        /// for Inbox and Desktop.
        /// </summary>
        public void RemoveLocation(Locations location, long nodeId, bool unitLocation)
        {
            var docId = unitLocation ? CurrentUserInformation.CurrentUserInfo.OrganizationId.Value : CurrentUserInformation.CurrentUserId;
            RemoveLocation(location, nodeId, docId);

            if (unitLocation)
            {
                var unit = GetOrganizationNameAndEmailFromPartyRegistry(CurrentUserInformation.CurrentOrganizationId, CurrentUserInfo);

                if (location == Locations.Inbox)
                    LogDB.WriteDossierRemovedFromUnitInbox(nodeId, CurrentUserInfo, unit?.Item1);
                else if(location == Locations.Desktop)
                    LogDB.WriteDossierRemovedFromUnitDesktop(nodeId, CurrentUserInfo, unit?.Item1);
            }
        }

        /// <summary>
        /// Deletes both the per-owner rows and the location rows by dossier id alone, with no owner
        /// filter.
        /// </summary>
        public void DeleteAllLocationsForDossier(long nodeId)
        {
            UserDossierLocationHandler.DeleteAllLocationsForDossier(nodeId);
            DossierLocationHandler.DeleteAllLocationsForDossier(nodeId);
        }

        /// <summary>
        /// Read access is the only right checked before moving, and it is checked without an access
        /// dimension.
        /// </summary>
        public void MoveDossierWithAccessCheck(long nodeId, Locations location, bool unitLocation, [CanBeNull] int? orgId)
        {
            if (!AccessHandler.AccessRightRead(nodeId, CurrentUserInformation.CurrentUserInfo.StaffId))
                throw new AccessDeniedException(_("User with staff id: {0} doesn't have read access to dossier with nodeid: {1}", CurrentUserInformation.CurrentUserInfo.StaffId, nodeId), _("Either the dossier does not exist or you do not have access to it"), localizeMsg: false);

            MoveDossier(nodeId, location, unitLocation, orgId);
        }

        /// <summary>
        /// orgId is used only when unitLocation is true, falling back to the current organization.
        /// Example: unitLocation false and orgId 7 gives docId = current user id. The handler
        /// returns the set of locations it changed, and only those are marked modified.
        /// </summary>
        public void MoveDossier(long nodeId, Locations location, bool unitLocation, [CanBeNull] int? orgId)
        {
            var docId = unitLocation ? orgId ?? CurrentUserInformation.CurrentUserInfo.OrganizationId.Value : CurrentUserInformation.CurrentUserId;

            var modifiedLocations = DossierLocationHandler.MoveDossierLocation(nodeId, docId, location);
            DossierLocationHandler.MarkLocationsAsModified(nodeId, docId, modifiedLocations);
        }

        public UserDossierLocation GetMyUserDossierLocation(long nodeId, bool autoCreate)
        {
            return GetUserDossierLocation(nodeId, CurrentUserInformation.CurrentUserId, autoCreate);
        }

        /// <summary>
        /// With autoCreate, a read may write: the owner row is created if missing and Archive moves
        /// to the top. Without it, the existing row is fetched and nothing is created.
        /// </summary>
        public UserDossierLocation GetUserDossierLocation(long nodeId, int docId, bool autoCreate)
        {
            UserDossierLocation userDossierLocation;

            if (autoCreate)
            {
                userDossierLocation = UserDossierLocationHandler.CreateIfNotExists(nodeId, docId);
                DossierLocationHandler.CreateDossierLocation(nodeId, docId, Locations.Archive, SortDateOperation.MoveToTop);
            }
            else
            {
                userDossierLocation = UserDossierLocationHandler.GetDossierLocation(nodeId, docId, false);
            }

            return userDossierLocation;
        }

        public UserDossierLocation GetMyUnitUserDossierLocation(long nodeId)
        {
            return GetUserDossierLocation(nodeId, CurrentUserInformation.CurrentUserInfo.OrganizationId.Value, false);
        }

        /// <summary>
        /// Returns one entry per distinct organization where the user holds a job membership, and
        /// none are auto-created. Two job memberships in the same organization yield one entry; no
        /// job memberships yield an empty list.
        /// </summary>
        public List<UserDossierLocation> GetMyUnitsUserDossierLocations(long nodeId)
        {
            var userDossierLocations = new List<UserDossierLocation>();

            foreach (var orgId in CurrentUserInformation.CurrentUserInfo.Memberships.Where(m => m.IsJob).Select(m => m.OrgId).Distinct())
            {
                userDossierLocations.Add(GetUserDossierLocation(nodeId, orgId, false));
            }

            return userDossierLocations;
        }

        /// <summary>
        /// Status is evaluated for the current user as owner.
        /// </summary>
        public DossierLocationStatusDTO GetDossierLocationStatus(DossierLocationStatusArgs args) => DossierLocationHandler.GetDossiersLocationStatus(args, CurrentUserInformation.CurrentUserId);

        /// <summary>
        /// Sets the recipient docId on the passed message object itself before sending; a null
        /// message sends nothing.
        /// </summary>
        private void SendDossierPushMessage(PushServiceDossierBaseMessage pushMessage, int userDocId)
        {
            if (pushMessage != null)
            {
                pushMessage.DocId = userDocId;
                PushNotificationsHandler.SendMessage(pushMessage);
            }
        }

        /// <summary>
        /// The fixed string names this service as the source of the event.
        /// </summary>
        private void SendLocationPushEvent(UserDossierLocation location, bool isUnitLocation, PushNotificationOrigin origin)
        {
            var message = PushNotificationsHandler.CreateDossierLocationEvent(location, isUnitLocation, origin, "DossierLocationService");
            PushNotificationsHandler.SendMessage(message);
        }
    }
}
