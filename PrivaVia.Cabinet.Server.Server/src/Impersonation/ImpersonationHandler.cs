/*
 * Reads, creates and deletes single impersonation rows through a GenericHandler that is given this
 * object as its first argument. It also overrides the after-create and after-delete notifications:
 * for Approvals-scope rows these keep the acting user's membership in the on-behalf-of user's
 * approver group in step, and every create and delete is logged. Query methods get a WHERE clause
 * and its parameter dictionary from ImpersonationUtility.BuildWhere and pass both to the generic
 * handler. Create runs a duplicate check before inserting, then rereads the stored row. The
 * current user's information is resolved once per instance from the object container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Impersonation
{
    /// <summary>
    /// Handler for Impersonation.
    /// Only use this handler to read/write single Impersonations to DB.
    /// To work with multiple Impersonations use ImpersonationService.
    /// </summary>
    public class ImpersonationHandler : NotificationReceiver
    {
        /// <summary>
        /// Localization shortcut used to build the user-facing error message in Create.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        // ReSharper disable twice InconsistentNaming
        private readonly ICurrentUserInformation CurrentUserInformation =
            ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;


        /// <summary>
        /// All database reads, writes and deletes in this class go through this handler.
        /// </summary>
        private readonly GenericHandler<Impersonation> Handler;

        public ImpersonationHandler()
        {
            // Each instance owns its own generic handler, and this instance is passed in as the
            // handler's first argument.
            Handler = new GenericHandler<Impersonation>(this, null, null);
        }

        /// <summary>
        /// Runs after a row is stored. Only Approvals-scope rows touch group membership; every
        /// created row is logged whatever its scope.
        /// </summary>
        public override void AfterCreate(object obj)
        {
            base.AfterCreate(obj);
            var impersonation = (Impersonation) obj;
            
            if (impersonation.Scope == ImpersonationScope.Approvals)
            {
                // StaffId is the user who will act, and OnBehalfOfStaffId is the user acted for.
                // For example, staff 12 acting for staff 34 makes 12 a member of 34's approver
                // group.
                int userToImpersonateStaffId = impersonation.StaffId;
                int onBehalfOfUserId = impersonation.OnBehalfOfStaffId;
                // The Ensure call returns the on-behalf-of user's approver group id, so the
                // membership created on the next line always has a group to point to.
                int groupId = UserHandler.EnsureUserHasOnBehalfOfApproverGroup(UserIdentification.FromStaffId(onBehalfOfUserId), CurrentUserInformation.CurrentUserInfo);
                EmployeeHandler.CreateEmployeeGroup(userToImpersonateStaffId, groupId);
            }
            
            // log changes
            new ImpersonationEventLogHandler().LogImpersonationCreated(impersonation);
        }

        /// <summary>
        /// Mirror of AfterCreate: for Approvals scope it may remove the acting user from the
        /// approver group, and every deleted row is logged.
        /// </summary>
        public override void AfterDelete(object obj)
        {
            base.AfterDelete(obj);
            var impersonation = (Impersonation) obj;

            if (impersonation.Scope == ImpersonationScope.Approvals)
            {
                int userToImpersonateStaffId = impersonation.StaffId;
                int onBehalfOfUserId = impersonation.OnBehalfOfStaffId;
                // Another active or future Approval entry for the same pair still needs the group
                // membership, which it got when it was created, so it is removed only when none is left.
                Impersonation imp = GetListOfUsersWhoCanImpersonate(onBehalfOfUserId, ImpersonationScope.Approvals, ActiveIntervals.ActiveAndFutrure).FirstOrDefault(i => i.StaffId == userToImpersonateStaffId);
                if (imp == null)
                {
                    // Only looks the group up and never creates one. When no group exists there is
                    // no membership to remove.
                    int? groupId = UserHandler.GetOnBehalfOfApproverGroupId(UserIdentification.FromStaffId(onBehalfOfUserId), CurrentUserInformation.CurrentUserInfo);
                    if (groupId.HasValue)
                        EmployeeHandler.DeleteEmployeeFromGroup(userToImpersonateStaffId, groupId.Value);
                }
            }

            // log changes
            new ImpersonationEventLogHandler().LogImpersonationDeleted(impersonation);
        }

        /// <summary>
        /// Get an Impersonation object based on id.
        /// </summary>
        public Impersonation GetImpersonation(long id, bool useLock = false)
        {
            // Filter object with only Id set. Callers check the result for null when no row
            // matches.
            var filter = new Impersonation {Id = id};
            return Handler.Read(filter, useLock, true);
        }

        /// <summary>
        /// Gets an active Impersonation based on user to impersonate, 
        /// user inpersonating for and scope of granting.
        /// </summary>
        public Impersonation GetImpersonation(int staffId, int onBehalfOfStaffId, ImpersonationScope scope)
        {
            Dictionary<string, object> parameters;
            // Active means the row has not ended and has either no start or a start already
            // passed. If several rows match, the first one in read order is returned.
            var where = ImpersonationUtility.BuildWhere(out parameters, ActiveIntervals.Active, staffId, onBehalfOfStaffId, scope);
            var impersonations = Handler.Read(where, parameters);
            return impersonations.FirstOrDefault();
        }

        /// <summary>
        /// Get Impersonations based on staffId, onBehalfOfStaffId, scope, activeFrom and activeTo.
        /// </summary>
        public List<Impersonation> GetImpersonations(int staffId, int onBehalfOfStaffId, ImpersonationScope scope, DateTime? activeFrom, DateTime? activeTo)
        {
            Dictionary<string, object> parameters;
            // Dates are matched exactly, and a null date matches only a NULL column. This makes
            // the query an exact-interval lookup, which Create uses as its duplicate check.
            var where = ImpersonationUtility.BuildWhere(out parameters, staffId, onBehalfOfStaffId, scope, activeFrom, activeTo);
            return Handler.Read(where, parameters);
        }

        /// <summary>
        /// Get all Impersonations that is active or in the future.
        /// </summary>
        public List<Impersonation> GetAllImpersonations()
        {
            Dictionary<string, object> parameters;
            // Active and future rows for all users, with no staff or scope filter.
            var where = ImpersonationUtility.BuildWhere(out parameters, ActiveIntervals.ActiveAndFutrure);
            return Handler.Read(where, parameters);
        }

        /// <summary>
        /// Rows where staffId is the acting user. A null scope returns rows of every scope.
        /// </summary>
        public List<Impersonation> GetImpersonationsForUser(int staffId, ImpersonationScope? onlyThisScope)
        {
            Dictionary<string, object> parameters;
            var where = ImpersonationUtility.BuildWhere(out parameters, ActiveIntervals.ActiveAndFutrure, staffId, null, onlyThisScope);
            return Handler.Read(where, parameters);
        }

        /// <summary>
        /// Rows where staffId is the user acted for, limited to active and future rows. It is the
        /// same query as GetListOfUsersWhoCanImpersonate with that interval fixed.
        /// </summary>
        public List<Impersonation> GetOnBehalfOfForUser(int staffId, ImpersonationScope? onlyThisScope)
        {
            Dictionary<string, object> parameters;
            var where = ImpersonationUtility.BuildWhere(out parameters, ActiveIntervals.ActiveAndFutrure, null, staffId, onlyThisScope);
            return Handler.Read(where, parameters);
        }


        /// <summary>
        /// Lists who may act for staffId within the given interval. AfterDelete uses it to see
        /// whether any Approvals row still links the same pair.
        /// </summary>
        public List<Impersonation> GetListOfUsersWhoCanImpersonate(int staffId, ImpersonationScope? onlyThisScope, ActiveIntervals activeInterval)
        {
            Dictionary<string, object> parameters;
            var where = ImpersonationUtility.BuildWhere(out parameters, activeInterval, null, staffId, onlyThisScope);
            return Handler.Read(where, parameters);
        }


        /// <summary>
        /// A row counts as a duplicate when staff, on-behalf-of staff, scope and both dates are
        /// identical. Only a duplicate created by the current user raises the error; any other
        /// duplicate does not block the insert.
        /// </summary>
        public Impersonation Create(int staffId, int onBehalfOfStaffId, ImpersonationScope scope, NotificationType notificationType, int? notificationOrgId, DateTime? activeFrom, DateTime? activeTo)
        {
            // Make sure the new configuration is not duplicated
            var existingImpersonations = GetImpersonations(staffId, onBehalfOfStaffId, scope, activeFrom, activeTo);
            if (existingImpersonations.Any(e => e.CreatedByDocId == CurrentUserInformation.CurrentUserId)) // Just for cleaner warning...
                throw new ValidationException(_("The user {0} is already allowed to run on behalf of {1}.", existingImpersonations.First().Username, existingImpersonations.First().OnBehalfOfUsername));

            // CreatedBy is the current user's document id, and CreatedDate is local server time.
            var imp = new Impersonation
                      {
                          StaffId = staffId,
                          OnBehalfOfStaffId = onBehalfOfStaffId,
                          Scope = scope,
                          CreatedByDocId = CurrentUserInformation.CurrentUserId,
                          CreatedDate = DateTime.Now,
                          NotificationType = notificationType,
                          NotificationOrgId = notificationOrgId,
                          ActiveFrom = activeFrom,
                          ActiveTo = activeTo
                      };

            Handler.Create(imp);
            // Rereads the row just inserted, using imp as the filter, so the caller gets the
            // stored version.
            return Handler.Read(imp, false, true);
        }

        public void Delete(long impersonationId)
        {
            // Locked read before deleting. An unknown id is silently ignored.
            var imp = GetImpersonation(impersonationId, true);
            if (imp != null)
                Handler.Delete(imp);
        }

        public List<Impersonation> GetImpersonationsForLogonUser(ImpersonationScope? onlyThisScope)
        {
            // Uses the log-on user's staff id, not the effective user's, so the list reflects the
            // person actually logged in.
            int staffId = CurrentUserInformation.CurrentUserInfo.GetLogOnUserStaffId();
            return GetImpersonationsForUser(staffId, onlyThisScope);
        }

        /// <summary>
        /// Builds the list of selectable contexts. The log-on user's contexts come first, sorted by
        /// title, followed by the sorted contexts of every user reachable through SwitchToUser
        /// rows. Distinct keeps the first occurrence of each item, so the log-on user's entries
        /// stay at the top.
        /// </summary>
        public List<UserMembershipContext> GetUserMembershipContexts(List<Impersonation> impersonations)
        {
            var logOnUserStaffId = CurrentUserInformation.CurrentUserInfo.GetLogOnUserStaffId();
            var logOnUserName = CurrentUserInformation.CurrentUserInfo.GetLogOnUsername();

            var logOnContext = GetContexts(logOnUserStaffId, logOnUserName);
            var impersonationsContext = new List<UserMembershipContext>();
            // Rows of any other scope in the list are ignored here.
            foreach (Impersonation imp in impersonations.Where(i => i.Scope == ImpersonationScope.SwitchToUser))
            {
                impersonationsContext.AddRange(GetContexts(imp.OnBehalfOfStaffId, imp.OnBehalfOfUsername));
            }

            var all = new List<UserMembershipContext>();
            all.AddRange(logOnContext.OrderBy(c => c.DisplayTitle)); // Logon user should be default - show first
            all.AddRange(impersonationsContext.OrderBy(c => c.DisplayTitle));
            var result = all.Distinct().ToList();
            return result;
        }

        private List<UserMembershipContext> GetContexts(int staffId, string username)
        {
            var contexts = new List<UserMembershipContext>();
            // Produces one context per organization folder of the user. For example, username u1
            // with OrganizationAndRole "Finance, Clerk" gets the DisplayTitle "u1, Finance,
            // Clerk".
            var tfs = Members.FolderInfo.GetUserOrganizationFolders(staffId);

            foreach (var tf in tfs)
            {
                var context = new UserMembershipContext
                {
                    MembershipId = tf.MembershipId,
                    DisplayTitle = String.Format("{0}, {1}", username, tf.OrganizationAndRole),
                    OrganizationAndRole = tf.OrganizationAndRole,
                    OrganizationId = tf.OrganizationId,
                    OrganizationName = tf.OrganizationName,
                    OrganizationInitials = tf.OrganizationInitials,
                    StaffId = staffId
                };
                contexts.Add(context);
            }

            return contexts;
        }

        /// <summary>
        /// Removes rows whose ActiveTo is set and already past, one at a time through the generic
        /// handler. It returns how many rows were read for deletion.
        /// </summary>
        public int DeleteExpiredImpersonations()
        {
            Dictionary<string, object> parameters;
            var where = ImpersonationUtility.BuildWhere(out parameters, ActiveIntervals.Expired);
            var impersonations = Handler.Read(where, parameters, -1, null, null, null, true);
            foreach (var impersonation in impersonations)
                Handler.Delete(impersonation);

            return impersonations.Count;
        }
    }
}
