/*
 * Applies the business rules and privilege checks for impersonation and leaves storage to
 * ImpersonationHandler. Creating a row resolves both users to staff ids and validates them. The
 * administrator privilege is required unless the current user is the one being acted for. A
 * pending administrator approval can block the insert unless the call is marked approved. Removal
 * lets the on-behalf-of user who created a row delete it; anyone else needs the privilege. Query
 * results are turned into DTOs relative to the current user id. CanImpersonate judges switch-user
 * checks by the logged-on identity rather than the effective one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.AdministratorControl;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using log4net;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Impersonation
{
    /// <summary>
    /// Contains methods for managing user impersonation.
    /// </summary>
    public class ImpersonationService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImpersonationService));
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        // ReSharper disable twice InconsistentNaming
        public readonly ICurrentUserInformation CurrentUserInformation = 
            ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;

        // ReSharper restore twice InconsistentNaming

        private readonly ImpersonationHandler Handler;

        public ImpersonationService()
        {
            // Each service instance creates its own handler, and with it its own generic database
            // handler.
            Handler = new ImpersonationHandler();
        }

        /// <summary>
        /// Configures that <c>args.User</c> can impersonate <c>args.OnBehalfOfUser</c>.
        /// No evaluation of the activeFrom/activeTo is done in impersonation handler.
        /// </summary>
        public ImpersonationDTO CreateImpersonation(CreateImpersonationArgs args, bool approved = false)
        {
            // These checks throw before any lookup when args or either user is null.
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.User, "args.User").IsNotNull();
            Condition.Requires(args.OnBehalfOfUser, "args.OnBehalfOfUser").IsNotNull();

            // Both users are converted to staff ids, and the rest of the method works only with
            // these ids.
            int userToImpersonateStaffId = new UserIdEvaluator(args.User).StaffId;
            int onBehalfOfUserId = new UserIdEvaluator(args.OnBehalfOfUser).StaffId;

            // Validation runs before the approval check, so an invalid request fails with its own
            // error even while approvals are pending.
            ValidateCreateImpersonation(userToImpersonateStaffId, onBehalfOfUserId, args);

            // This runs before the row is created, so nothing is stored while the change waits
            // for approval.
            if (!approved && new AdministratorControlService().IsOnBehalfOfUnderApproval)
                throw new AdministratorControlChangesException(_("Adding on-behalf-of is under approval. Do you want to start the approval now?"), _("Adding on-behalf-of is under approval"));

            Logger.DebugFormat("Adding impersonation. User {0} can now act on behalf of on user {1}", args.User, args.OnBehalfOfUser);

            // The handler runs its own exact-interval duplicate check before inserting.
            var impersonation = Handler.Create(userToImpersonateStaffId, onBehalfOfUserId, 
                args.Scope, args.NotificationType, args.NotificationOrgId, args.ActiveFrom, args.ActiveTo);

            return impersonation.ToDTO(CurrentUserInformation.CurrentUserId);
        }

        /// <summary>
        /// Checks run in this order: privilege, two different users, date order, not already ended,
        /// both staff exist, same authority, notification target. The first failing check decides
        /// the exception.
        /// </summary>
        private void ValidateCreateImpersonation(int userStaffId, int onBehalfOfStaffId,
                                                 CreateImpersonationArgs args)
        {
            // Example: if the current user is staff 34, letting 12 act for 34 needs no privilege,
            // but letting 12 act for 56 does.
            if (onBehalfOfStaffId != CurrentUserInformation.CurrentUserInfo.StaffId)
            {
                // Only administrator can add an impersonation other that "CurrentUser gets impersonated".
                AssertCurrentUserIsAdministrator();
            }

            if (userStaffId == onBehalfOfStaffId)
                throw new ValidationException(_("An impersonation can only be defined between two different users."));

            // Equal from and to dates pass, because only a strictly later ActiveFrom fails.
            if (args.ActiveFrom.HasValue && args.ActiveTo.HasValue &&
                args.ActiveFrom.Value > args.ActiveTo.Value)
            {
                throw new ValidationException(_("Active from must be before active to."));
            }

            // Only ActiveTo is compared with the current time. A past ActiveFrom is accepted when
            // ActiveTo is null or still in the future.
            if (args.ActiveTo.HasValue && args.ActiveTo.Value < DateTime.Now)
                throw new ValidationException(_("Cannot create impersonations in the past."));

            if (!EmployeeHandler.Exists(userStaffId))
                throw new ImpersonationException(string.Format("Unknown staffId specified in 'StaffId' parameter: {0}", userStaffId));

            if (!EmployeeHandler.Exists(onBehalfOfStaffId))
                throw new ImpersonationException(string.Format("Unknown staffId specified in 'OnBehalfOfStaffId' parameter: {0}", onBehalfOfStaffId));

            // Both users' authority ids are looked up with the current user's information, and
            // they must be equal.
            var api = new MembershipEsdhApi(CurrentUserInformation.CurrentUserInfo);
            var userIAllowstAuthorityId = api.GetAuthorityIdForUser(userStaffId);
            var userWhoImpersonatesAuthorityId = api.GetAuthorityIdForUser(onBehalfOfStaffId);
            
            if (userIAllowstAuthorityId != userWhoImpersonatesAuthorityId)
                throw new ValidationException(string.Format("Cannot create impersonation between users in different authorities. User-authorityId={0}, On-behalf-of-user-authorityId={1}", userIAllowstAuthorityId, userWhoImpersonatesAuthorityId));


            // Validate notification chosen
            ValidateNotificationType(userStaffId, args.NotificationType, args.NotificationOrgId);
        }

        /// <summary>
        /// Only SpecificUnitInbox needs an organization id, and the acting user must belong to that
        /// unit. Other types pass without any check of notificationOrgId.
        /// </summary>
        private void ValidateNotificationType(int userStaffId, NotificationType notificationType, int? notificationOrgId)
        {
            if (notificationType == NotificationType.SpecificUnitInbox)
            {
                if (!notificationOrgId.HasValue || !IsUserInOrganization(userStaffId, notificationOrgId.Value))
                {
                    // No proper notificationOrgId or user not in chosen unit
                    throw new ValidationException(_("No chosen unit inbox or user not in unit."));
                }
            }
        }

        private bool IsUserInOrganization(int userStaffId, int orgId)
        {
            // Membership in a unit is judged by whether any of the user's organization folders has
            // that organization id.
            var tfs = FolderInfo.GetUserOrganizationFolders(userStaffId);
            return tfs.Any(o => o.OrganizationId == orgId);
        }

        public void RemoveImpersonation(RemoveImpersonationArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // Unlocked read, used only for the checks. Handler.Delete reads the row again with a
            // lock before deleting it.
            var imp = Handler.GetImpersonation(args.ImpersonationId, false);
            if (imp == null)
                throw new ImpersonationException(string.Format("Unknown id specified: {0}", args.ImpersonationId));
            // special case: the on-behalf-of user who created the impersonation can remove it without being administrator
            if (imp.OnBehalfOfStaffId != CurrentUserInformation.CurrentUserInfo.StaffId ||
                imp.CreatedByDocId != CurrentUserInformation.CurrentUserId)
            {
                AssertCurrentUserIsAdministrator();
            }

            Logger.DebugFormat("Removing impersonation. {0} can not longer act on behalf of {1} in scope {2}", imp.StaffId, imp.OnBehalfOfStaffId, imp.Scope.ToString());
            Handler.Delete(args.ImpersonationId);
        }

        /// <summary>
        /// Administrator only. Returns active and future rows for all users.
        /// </summary>
        public List<ImpersonationDTO> GetAllImpersonations()
        {
            AssertCurrentUserIsAdministrator();
            var impersonations = Handler.GetAllImpersonations();
            Logger.DebugFormat("Returning list of impersonations - found {0}", impersonations.Count);
            var impersonationDTOs = new List<ImpersonationDTO>(impersonations.Count);
            impersonations.ForEach(i => impersonationDTOs.Add(i.ToDTO(CurrentUserInformation.CurrentUserId)));
            return impersonationDTOs;
        }

        /// <summary>
        /// Uses StaffId, the effective user, which CanImpersonate treats as separate from the
        /// log-on staff id while impersonating. Returns who may act for that user now or later.
        /// </summary>
        public List<ImpersonationDTO> GetAllImpersonateCurrentUser()
        {
            var logOnUserStaffId = CurrentUserInformation.CurrentUserInfo.StaffId;
            var impersonations = Handler.GetListOfUsersWhoCanImpersonate(logOnUserStaffId, null, ActiveIntervals.ActiveAndFutrure);
            Logger.DebugFormat("Returning list of impersonations - found {0}", impersonations.Count);
            var impersonationDTOs = new List<ImpersonationDTO>(impersonations.Count);
            impersonations.ForEach(i => impersonationDTOs.Add(i.ToDTO(CurrentUserInformation.CurrentUserId)));
            return impersonationDTOs;
        }

        /// <summary>
        /// Returns the OnBehalfOfUserId of each active or future SwitchToUser row where staffId is
        /// the acting user.
        /// </summary>
        public List<int> GetImpersonationDocIdsForUser(int staffId)
        {
            var impersonations = Handler.GetImpersonationsForUser(staffId, ImpersonationScope.SwitchToUser);
            Logger.DebugFormat("Returning list of impersonations - found {0}", impersonations.Count);
            return (from i in impersonations
                    select i.OnBehalfOfUserId).ToList();
        }

        /// <summary>
        /// Active and future Approvals-scope rows where staffId is the acting user, returned as
        /// entities rather than DTOs.
        /// </summary>
        public List<Impersonation> GetApprovalImpersonationsForUser(int staffId)
        {
            var impersonations = Handler.GetImpersonationsForUser(staffId, ImpersonationScope.Approvals);
            Logger.DebugFormat("Returning list of approval impersonations - found {0}", impersonations.Count);
            return impersonations;
        }

        /// <summary>
        /// For use by code checking if user on behalf of has approved a change.
        /// </summary>
        public bool CanImpersonate(CanImpersonateArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            int userId;
            string userName;
            // While impersonating, a SwitchToUser check uses the real logged-on user, since the
            // question is whether that person may switch. Every other case uses the effective
            // user.
            if (CurrentUserInformation.CurrentUserInfo.IsImpersonating &&
                args.Scope == ImpersonationScope.SwitchToUser)
            {
                userId = CurrentUserInformation.CurrentUserInfo.LogOnUserStaffId.Value;
                userName = CurrentUserInformation.CurrentUserInfo.LogOnUsername;
            }
            else
            {
                userId = CurrentUserInformation.CurrentUserInfo.StaffId;
                userName = CurrentUserInformation.CurrentUserInfo.Username;
            }


            Logger.DebugFormat("Checking if {0} can impersonate user with staffId {1} in scope {2}", userName, args.OnBehalfOfStaffId, args.Scope.ToString());

            // when using on behalf of everyone can run impersonation
            if (args.Scope == ImpersonationScope.SwitchToUser && userId == args.OnBehalfOfStaffId)
                return true;

            // Find an active impersonation
            return Handler.GetImpersonation(userId, args.OnBehalfOfStaffId, args.Scope) != null;
        }

        /// <summary>
        /// Contexts for the log-on user plus the users their active or future SwitchToUser rows let
        /// them act for.
        /// </summary>
        public List<UserMembershipContext> GetUserMembershipContexts()
        {
            var impersonations = Handler.GetImpersonationsForLogonUser(ImpersonationScope.SwitchToUser);
            return Handler.GetUserMembershipContexts(impersonations);
        }


        private void AssertCurrentUserIsAdministrator()
        {
            // Holding the ImpersonationAdministrator privilege counts as being a user
            // administrator here.
            if (!CurrentUserInformation.HasPrivilege(PrivilegeTypeType.ImpersonationAdministrator))
                throw new PrivaVia.Product.F2.Common.ErrorHandling.MissingPrivilegeException(_("Only user-administrators can access setup of user-impersonation."), 
                    missingPrivilege: PrivilegeTypeType.ImpersonationAdministrator);
        }

    }

    /// <summary>
    /// Raised for unknown impersonation ids and for staff ids that do not exist.
    /// </summary>
    public class ImpersonationException : Exception
    {
        public ImpersonationException(string msg) : base(msg)
        {
        }
    }
}
