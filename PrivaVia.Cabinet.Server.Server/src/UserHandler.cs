/*
 * Static helpers that read, create, update, deactivate and reactivate user records, keeping three
 * stores in step: the employee record through EmployeeHandler, the user document written by a
 * GenericHandler<User>, and memberships saved through MembershipEsdhApi. The create and update
 * paths first check the caller's privilege and validate the proposed login and memberships. They
 * then write the employee, then the user document, then the memberships, and finally raise a
 * domain event. Staff-id-to-user-id lookups go through a shared cache that InternalCreateUser
 * clears, while the other lookups query the database on every call. A notification receiver
 * attached to every GenericHandler<User> built here rejects mailbox settings that turn on both
 * options at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.loggingProvider.Impl;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.ErrorHandling;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Caching;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.Server.Users.DomainEvents;
using PrivaVia.CPR;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Cabinet.Server.Server.Members;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server
{
	public static class UserHandler
	{
		/// <summary>
		/// Localizing delegate used for every user-facing message here; extra arguments fill the
		/// {0} placeholders, as in the trust-code and minister messages.
		/// </summary>
		static PrivaVia.Utility.LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
		static readonly ILog logger = LogManager.GetLogger(typeof(UserHandler));
		/// <summary>
		/// Shared by TryGetUserId and ClearCache; both build the key as UserId:{staffId}, and they
		/// must keep the same format or a removal will miss the entry a lookup stored.
		/// </summary>
		static ICache UserCache;
        /// <summary>
        /// Trust codes that ValidateProposedMembershipChanges allows at most once in one user's
        /// membership list.
        /// </summary>
        static List<TrustCodes> TrustCodesLimitedToOnePerUser = new List<TrustCodes> { TrustCodes.MINISTER, TrustCodes.DEPARTEMENTHEAD };
		/// <summary>
		/// Employee access group that CreateUser and ReactivateUser put the staff id into and
		/// DeactivateUserCore takes it out of.
		/// </summary>
		const int AllEmployeeAccessGroup = 1;

        static UserHandler() 
        {
			// The static constructor runs once before the class is first used, so every method
			// shares this one "UserDetails" cache.
			ICacheFactory cacheFactory = CacheFactory.GetCacheFactory();
			UserCache = cacheFactory.GetCache("UserDetails");
        }

        public static void ClearCache(int staffId)
		{
			var key = string.Format("UserId:{0}", staffId);
			UserCache.Remove(key);
		}

		public static int GetUserId(this UserInfoBasic userinfo)
		{
			return GetUserId(userinfo.StaffId);
		}

		public static int GetUserId(int staffId)
		{
			int userId;
			// Unlike TryGetUserId, a missing userDetails row ends in MissingResourceException
			// rather than -1.
			if (TryGetUserId(staffId, out userId))
			{
				return userId;
			}

			throw new MissingResourceException("Unable to find userDetails for staffid '" + staffId + "'");
		}

        public static bool TryGetUserId(int staffId, out int userId)
        {
            var key = $"UserId:{staffId}";
            // The lambda is the loader handed to the cache with a 10-second span; it reads
            // userDetails, and a missing row comes back as a null int?, which the check below
            // turns into false.
            var value = UserCache.Get<int?>(key, TimeSpan.FromSeconds(10), () =>
            {
                DBHandler dbHandler = new DBHandler();
                string query = "select userId from userDetails where StaffId = @staffId";
                SqlCommand command = dbHandler.BuildCommand(query);
                command.Parameters.AddWithValue("@staffId", staffId);
                var result = dbHandler.ExecuteScalar(command);
                return (int?)result;
            });

            if (value.HasValue)
            {
                userId = value.Value;
                return true;
            }

            // On a miss userId is -1, so callers must test the returned bool before using it.
            userId = -1;
            return false;
        }


        /// <summary>
        /// Reads [user], not userDetails, and counts a user as active only when a row with
        /// docActive=1 exists; TryGetUserId still finds an id for a deactivated user.
        /// </summary>
        public static bool IsUserActive(int staffId)
		{
			DBHandler dbHandler = new DBHandler();
			string query = "select userId from [user] where StaffId = @staffId and docActive=1";
			SqlCommand command = dbHandler.BuildCommand(query);
			command.Parameters.AddWithValue("@staffId", staffId);
			object result = dbHandler.ExecuteScalar(command);
			return result != null;
		}
		public static string GetDocTitleFromStaffId(int staffId)
		{
			DBHandler dbHandler = new DBHandler();
			string query = "select docTitle from [user] where StaffId = @staffId";
			SqlCommand command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@staffId", staffId);

			// Returns null when no row matches the staff id.
			return (string)dbHandler.ExecuteScalar(command);

			
		}

		public static int GetDocSearchIdFromStaffId(int staffId)
		{
			DBHandler dbHandler = new DBHandler();
			string query = "select docSearchId from [user] where StaffId = @staffId";
			SqlCommand command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@staffId", staffId);
			// Unboxing a null result to int throws, so the staff id must have a row.
			return (int)dbHandler.ExecuteScalar(command);
		}

		public static int GetStaffIdByEmail(string email)
		{
			DBHandler dbHandler = new DBHandler();
			string query = "select StaffId from userDetails where userEmail = @email";
			SqlCommand command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@email", email);
			
			var result = dbHandler.ExecuteScalar(command);
			if (result != null)
				return (int)result;

			// Reached only when no userDetails row has this email.
			throw new MissingResourceException("Unable to find userDetails for email '" + email + "'");
		}

		/// <summary>
		/// Runs the same docTitle query as GetDocTitleFromStaffId, but with userinfo.StaffId, and
		/// throws instead of returning null when no row matches.
		/// </summary>
		public static string GetUserName(UserInfoBasic userinfo)
		{
			DBHandler dbHandler = new DBHandler();
			string query = "select docTitle from [user] where StaffId = @staffId";
			SqlCommand command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@staffId", userinfo.StaffId);
			
			var result = dbHandler.ExecuteScalar(command);

			if (result != null)
				return (string)result;

			throw new MissingResourceException("Unable to find userDetails for staffid '" + userinfo.StaffId + "'");
		}

		public static bool UserExists(int userId)
		{
			DBHandler dbHandler = new DBHandler();
			string query = @"SELECT COUNT(*) FROM [User] WHERE id = @userId";
			SqlCommand command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@userId", userId);
			// COUNT(*) yields one row even when nothing matches, so the cast always gets an int;
			// any count above zero means the id exists.
			return ((int)dbHandler.ExecuteScalar(command)) > 0;
		}

		/// <summary>
		/// Gets the draft folder for logged in user based on organization
		/// </summary>
		/// <returns>Node Id</returns>
		public static long  GetDraftFolderForUser()
        {
            // .Value on OrganizationId or AuthorityId throws if the branch below reads one that is
            // null.
            var u = ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo;
			Employee e = EmployeeHandler.GetEmployee(u.StaffId);
            long listNodeId;
            // Limited-access employees get the draft folder under their own organization's folder;
            // all others get the one under their authority's folder.
            if(e.LimitedUserAccess)
                listNodeId = NodeHandler.GetFolderNodeIdOfType(EsdhOrganization.GetOrganizationFolderNodeId(u.OrganizationId.Value),NodeTypes.EsdhDraftFolder);
            else
                listNodeId = NodeHandler.GetFolderNodeIdOfType(EsdhOrganization.GetOrganizationFolderNodeId(u.AuthorityId.Value), NodeTypes.EsdhDraftFolder);
			return listNodeId;
		}

		/// <summary>
		/// Finds next available staffid.
		/// </summary>
		static int GetNextStaffId()
		{
			// Example: a highest StaffId of 1041 gives 1042. On an empty table MAX is NULL, and
			// casting the resulting DBNull to int throws.
			string sql = "SELECT MAX(StaffId) + 1 FROM UserDetails";

			DBHandler dbHandler = new DBHandler();

			DataSet ds = dbHandler.SqlQuery(sql);
				
			return (int)ds.Tables[0].Rows[0][0];
		}

		/// <summary>
        /// Converts esdhparty object to User
		/// </summary>
        /// <returns>User object</returns>
        static User EsdhPartyToUser(EsdhParty userAsParty, int staffId)
        {
			// Copies fields one for one into a new record; CVRCPR is copied as given, whereas
			// UpdateUserFromEsdhParty strips its hyphen.
			return new User
			{
				DocType = "user",
                DocTitle = userAsParty.Name,
                StaffId = staffId,
                UserEMail = userAsParty.EMail,
                UserPrivatePhone = userAsParty.PrivatePhone,
                UserWorkPhone = userAsParty.Phone,
                UserWorkLocal = userAsParty.Local,
                UserMobilePhone = userAsParty.MobilePhone,
                UserTelefax = userAsParty.Telefax,
                UserWebSite = userAsParty.Web,
                MailserverAccountId = userAsParty.MailServerAccountId,
                MailserverAddress = userAsParty.MailServerAddress,
                CheckMailbox = userAsParty.CheckMailBox,
                AlwaysUseMailbox = userAsParty.AlwaysUseMailBox,
                UserCPR = userAsParty.CVRCPR,
                UserAddress1 = userAsParty.Address1,
                UserAddress2 = userAsParty.Address2,
                UserPostalCode = userAsParty.PostalCode,
                UserCity = userAsParty.City,
                UserCountryCode = userAsParty.CountryCode,
                LastUpdatedFromCPR = userAsParty.LastUpdatedFromCPR,
                LastUpdatedFromCPRAbonnement = userAsParty.LastUpdatedFromCPRAbonnement,
                UserJobTitle = userAsParty.JobTitle,
                Initials = userAsParty.Initials,
			};
		}

		public static int GetStaffId(int userId)
		{
			DBHandler dbHandler = new DBHandler();
			string query = "select StaffId from userDetails where userId = @userId";
			SqlCommand command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@userId", userId);

			object res = dbHandler.ExecuteScalar(command);
			// A missing userDetails row throws here rather than at the unboxing cast below.
			if (res == null)
				throw new MissingResourceException($"Unable to find userDetails for userId {userId}");
			return (int)res;
		}

        internal static EsdhParty DelayedActionCreateUser(DelayedActionCreateUserArgs args)
        {
            // Only the queued arguments are passed on, so staffId is always allocated fresh and
            // skipMembershipValidationIfEmpty stays false.
            return CreateUser(args.UserAsParty, args.Memberships, args.Login, args.LimitedUserAccess, args.GetExecutingUserInfo(), membershipApproved: args.ControlledMembership);
        }

		public static EsdhParty CreateUser(EsdhParty userAsParty, List<MembershipObject> memberships, string login, bool limitedUserAccess, EsdhUserInfo uinf, int? staffId = null, bool skipMembershipValidationIfEmpty = false, ControlledMembership membershipApproved = null)
		{
			// All validation runs before the first write, so a rejected request leaves no employee
			// or user record behind.
			ValidateIsUserAdministrator(uinf);

			ValidateProposedLoginChange(userAsParty.DocId, login);
			ValidateProposedMembershipChanges(userAsParty.DocId, memberships, uinf);
            userAsParty.TrimAndValidateEmailAndAccounts();

			// The caller's staff id wins when given; the same value links the employee row and the
			// user document.
			var staffid = staffId ?? GetNextStaffId();
			var employee = new Employee(staffid, userAsParty.Name, login, null, "", limitedUserAccess);
			// The employee row is written before the user document; UserLoginTaken relies on both
			// sharing this staff id in its join.
			EmployeeHandler.Create(employee, AllEmployeeAccessGroup);

			User user = EsdhPartyToUser(userAsParty, staffid);
			InternalCreateUser(user);

			// This is the new employee's own user info, not uinf, so the private external
			// organization is created for the new user when it is missing.
			var executinguser = EmployeeHandler.GetUserInfo(employee.Staffid);
			var externalorg = EsdhPartyHandler.GetPrivateExternalOrganization(executinguser);
			if (externalorg == null)
				EsdhOrganization.CreatePrivateExternalOrganization(executinguser);

            var membershipApi = new MembershipEsdhApi(uinf);
            
            // Validation is skipped only when the list is empty and the skip flag is set. Example:
            // empty list with skip=true passes false; empty list with skip=false passes true; one
            // membership always passes true. memberships is dereferenced here, so callers must
            // pass a list.
            membershipApi.SaveMemberships(user.Id, memberships,saveDecentralPermissionsForEveryone: false, incrementalSave:true,throwExceptionIfMembershipsNotValid : memberships.Count > 0 || ! skipMembershipValidationIfEmpty, controlledMembership:membershipApproved);

            // DocId is set only after the memberships are saved, so the returned party carries the
            // new user's id.
            userAsParty.DocId = user.Id;

			PrivaVia.Utility.DomainEvents.Raise(new UserCreatedDomainEvent(uinf, userAsParty));

			return userAsParty;
		}

		private static GenericHandler<User> GetHandler()
		{
			// A new handler per call; the attached UserNotificationReceiver makes every Create and
			// Update through it run ValidateCheckEmailSettings.
			return new GenericHandler<User>(new UserNotificationReceiver(), new UserLoggingProvider());
		}

        public static void ValidateIsUserAdministrator(EsdhUserInfo uinf)
        {
			if (!IsUserAdministrator(uinf))
				throw new MissingPrivilegeException(_("Only user administrators can edit users"), false, true, PrivilegeTypeType.UserAdministrator);
        }

		public static bool IsUserAdministrator(EsdhUserInfo uinf)
		{
			return uinf.HasUserPrivilege(PrivilegeTypeType.UserAdministrator);
		}

		private static void ValidateProposedLoginChange(int? userDocId, string login)
        {
			// A null DocId (new user) passes -1, so the id <> condition excludes only a row with
			// id -1; for an existing user it excludes that user's own document.
			if (UserLoginTaken(login, userDocId??-1))
				throw new ValidationException(_("There is another user with this login"));
        }

        private static void ValidateCheckEmailSettings(User user)
        {
            if (user.CheckMailbox && user.AlwaysUseMailbox)
                throw new ValidationException(_("Cannot enable both 'Check E-mail' and 'Always use mailbox'"));
        }
		public static void ValidateProposedMembershipChanges(int? userDocId, List<MembershipObject> memberships, EsdhUserInfo uinf )
		{
			// A null list means no membership change, and all checks below are skipped.
			if (memberships == null)
				return;
			// check limited trust codes
            foreach (var limitedTrustCode in TrustCodesLimitedToOnePerUser)
            {
				// Example: two memberships with TrustCodes.MINISTER's code make this count 2, and
				// the trust's display name is fetched only to build the message.
				if (memberships.Count(ms => ms.TrustCode == (int)limitedTrustCode) > 1)
                {
					var msAdmin = new MembershipEsdhApi(uinf);
					var trustCode = msAdmin.GetTrustCodeByTrustCode((int)limitedTrustCode);

                    throw new ValidationException(_("A user must not have multiple '{0}' roles.", trustCode.TrustName));
                }
            }

            // check both minister and secretary roles
            if (memberships.Exists(ms => ms.TrustCode == 3001))
			{
				var minister = EsdhPartyHandler.GetMinister(uinf);
				if (minister != null && minister.DocId != userDocId && minister.PartyActive)
					throw new ValidationException(_("There is already defined a minister. You must deactivate the existing minister '{0}' before creating a new !", minister.Name));
			}
			// Code 3000 gets the same check against GetDepartementBoss.
			if (memberships.Exists(ms => ms.TrustCode == 3000))
            {
                var secretary = EsdhPartyHandler.GetDepartementBoss(uinf);
                if (secretary != null && secretary.DocId != userDocId && secretary.PartyActive)
                    throw new ValidationException(_("There is already defined a department boss. You must deactivate the existing department boss '{0}' before creating a new !", secretary.Name));
            }
        }
        public static void CheckUnitAdminRights(MembershipObject membership, EsdhUserInfo uinf)
        {
            // Both conditions must hold: the membership's trust code is decentral, and the caller
            // holds UnitAdministrator at the membership's organization or one above it.
            if (!membership.IsDecentral)
                throw new AccessDeniedException(_("A unit administrator may only alter memberships with a decentral trust code"), false, true);
            if (!new RolePrivilegeHandler(uinf).HasUserPrivilegeAtSuperiorOrgLevel(membership.OrgId, PrivilegeTypeType.UnitAdministrator))
                throw new AccessDeniedException(_("A unit administrator may only alter users in or under the unit where the privilege is active"), false, true);
        }

        internal static void DelayedUpdateUser(DelayedActionUpdateUserArgs args)
        {
            UpdateUser(args.UserAsParty, args.Memberships, args.Login, args.LimitedUserAccess, args.GetExecutingUserInfo(), membershipApproved: args.ControlledMembership);
        }

		public static void UpdateUser(EsdhParty userAsParty, List<MembershipObject> memberships, string login, bool limitedUserAccess,
			EsdhUserInfo uinf, bool skipMembershipValidationIfEmpty = false, ControlledMembership membershipApproved = null)
			=> UpdateUser(userAsParty, memberships, login, limitedUserAccess, uinf, ValidateIsUserAdministrator, skipMembershipValidationIfEmpty, membershipApproved);

		/// <summary>
		/// validatePrivileges gates the whole update and also serves as the privilege callback in
		/// SaveMemberships, so a caller can swap the administrator check for its own.
		/// </summary>
		public static void UpdateUser(EsdhParty userAsParty, List<MembershipObject> memberships, string login, bool limitedUserAccess, EsdhUserInfo uinf, Action<EsdhUserInfo> validatePrivileges, bool skipMembershipValidationIfEmpty = false, ControlledMembership membershipApproved = null)
		{
			// Any AccessDeniedException escaping this block sends control to the catch below.
			// There, a unit administrator may still save the memberships if each added or removed
			// one passes CheckUnitAdminRights; any other caller gets the exception rethrown.
			try
			{
				validatePrivileges(uinf);
                ValidateProposedLoginChange(userAsParty.DocId, login);
				ValidateProposedMembershipChanges(userAsParty.DocId, memberships, uinf);

				// Update employee
				var staffId = GetStaffId(userAsParty.DocId.Value);
				var employee = EmployeeHandler.GetEmployee(staffId);
				employee.Login = login;
				employee.Name = userAsParty.Name;
				employee.LimitedUserAccess = limitedUserAccess;
				EmployeeHandler.Update(employee);

                userAsParty.TrimAndValidateEmailAndAccounts();

				UpdateUserFromEsdhParty(userAsParty, staffId);

				var membershipApi = new MembershipEsdhApi(uinf);

				// The callback returns true only when validatePrivileges does not throw for the
				// user info SaveMemberships passes in.
				membershipApi.SaveMemberships(userAsParty.DocId.Value, memberships, (userInfo) =>
				{
                    // User with normal permissions is trying to save memberships
                    validatePrivileges(userInfo);
					return true;
				}
                ,false, incrementalSave:true, throwExceptionIfMembershipsNotValid : memberships.Count > 0 || !skipMembershipValidationIfEmpty, controlledMembership: membershipApproved);

				PrivaVia.Utility.DomainEvents.Raise(new UserModifiedDomainEvent(uinf, userAsParty));
				
			}
			catch (AccessDeniedException)
			{
				// Check if user could be editing his decentral and local permissions
				if (uinf.HasUserPrivilege(PrivilegeTypeType.UnitAdministrator))
				{	
					var membershipApi = new MembershipEsdhApi(uinf);
					// Compared by Id with the request, so only membership rows that differ in
					// presence are privilege-checked.
					var dbMemberships = membershipApi.GetMemberships(userAsParty.DocId.Value);

					// Memberships in the request but not stored count as additions and must pass
					// the unit-admin check.
					foreach (var membership in memberships)
					{
						if (!dbMemberships.Exists(m => m.Id == membership.Id))
                            CheckUnitAdminRights(membership, uinf);
					}

					// Stored memberships missing from the request count as removals; memberships
					// present in both lists are not checked here.
					foreach (var membership in dbMemberships)
					{
						if (!memberships.Exists(m => m.Id == membership.Id))
                            CheckUnitAdminRights(membership, uinf);
					}

					// Privileges were OK, save memberships for user as if he were an admin
					var membershipApi2 = new MembershipEsdhApi(uinf);
					// This path passes no controlled membership and raises no
					// UserModifiedDomainEvent.
					membershipApi2.SaveMemberships(userAsParty.DocId.Value, memberships,true,incrementalSave:true,controlledMembership:null);
				}
				else
					throw;
			}
		}

        /// <summary>
        /// Inserts base user information.
        /// </summary>
		public static int InternalCreateUser(User user)
		{
			// The created date comes from DBHandler's Now; DocActive=1 makes the user count as
			// active for IsUserActive and UserLoginTaken.
			user.DocType = "user";
			user.DocCreatedDate = new DBHandler().Now;
			user.DocActive = 1;

			GetHandler().Create(user);

			// Clears any lookup for this staff id cached before the row existed, so TryGetUserId
			// sees the new user at once.
			ClearCache(user.StaffId);

			return user.Id;
		}

        public static void InternalUpdateUser(User user)
		{
			GetHandler().Update(user);
		}

        private static void UpdateUserFromEsdhParty(EsdhParty userAsParty, int staffId)
        {
            var handler = GetHandler();
            // The document is loaded by DocId; staffId is used only in the not-found message and
            // to overwrite StaffId below.
            User user = handler.Get(userAsParty.DocId.Value, true);

			if (user == null)
				throw new UnknownUserException($"Unable to find F2 user with staffId {staffId}");

			user.DocTitle = userAsParty.Name;
			user.StaffId = staffId;
			user.UserEMail = userAsParty.EMail;
            user.UserPrivatePhone = userAsParty.PrivatePhone;
			user.UserWorkPhone = userAsParty.Phone;
			user.UserWorkLocal = userAsParty.Local;
			user.UserMobilePhone = userAsParty.MobilePhone;
			user.UserTelefax = userAsParty.Telefax;
			user.UserWebSite = userAsParty.Web;
			user.MailserverAccountId = userAsParty.MailServerAccountId;
			user.MailserverAddress = userAsParty.MailServerAddress;
			user.CheckMailbox = userAsParty.CheckMailBox;
			user.AlwaysUseMailbox = userAsParty.AlwaysUseMailBox;


			// Stored without the hyphen, unlike the unchanged copy in EsdhPartyToUser.
			user.UserCPR = CPRUtility.StripCPRHyphen(userAsParty.CVRCPR);

			user.UserAddress1 = userAsParty.Address1;
			user.UserAddress2 = userAsParty.Address2;
			user.UserPostalCode = userAsParty.PostalCode;
			user.UserCity = userAsParty.City;
			user.UserCountryCode = userAsParty.CountryCode;
			user.LastUpdatedFromCPR = userAsParty.LastUpdatedFromCPR;
			user.LastUpdatedFromCPRAbonnement = userAsParty.LastUpdatedFromCPRAbonnement;

            user.UserJobTitle = userAsParty.JobTitle;
            user.Initials = userAsParty.Initials;

            handler.Update(user);
		}

		private static bool UserLoginTaken(string login, int docId)
		{
			var db = new DBHandler();
			// Joins the document, userDetails and Employees to find an active user other than
			// docId with this login; no row gives null, which GetValueOrDefault turns into false.
			return ((bool?)db.ExecuteScalar("SELECT cast(1 as bit) FROM Doc JOIN UserDetails ON Doc.id = UserDetails.userId " +
					"JOIN Employees ON UserDetails.StaffId = Employees.staffid " +
					"WHERE [login] = @param1 AND docActive = 1 AND id <> @param2", login, docId)).GetValueOrDefault();
		}


		public static DeactivateUserDTO DeactivateUser(EsdhParty p, EsdhUserInfo uinf)
		{
			// DocId.Value must be set; GetStaffId throws when no userDetails row matches.
			var staffId = GetStaffId(p.DocId.Value);
			return DeactivateUserCore(p, staffId, uinf);
		}

		public static void DeactivateUserByStaffId(int staffId, EsdhUserInfo uinf)
		{
			// Document id comes through the cached TryGetUserId path, and a missing row throws
			// MissingResourceException.
			var docId = GetUserId(staffId);
			EsdhParty p = EsdhPartyHandler.GetUserAsEsdhParty(null, docId, uinf, true);
			DeactivateUserCore(p, staffId, uinf);
		}
		public static void DeactivateUser(int userDocId, EsdhUserInfo uinf)
		{
			
			var staffId = GetStaffId(userDocId);
			EsdhParty p = EsdhPartyHandler.GetUserAsEsdhParty(null, userDocId, uinf, true);
			DeactivateUserCore(p, staffId, uinf);
		}

		private static DeactivateUserDTO DeactivateUserCore(EsdhParty userAsParty, int staffId, EsdhUserInfo uinf)
		{
			// Deactivation itself checks the privilege, so all three public entry points are
			// covered.
			if (!uinf.HasUserPrivilege(PrivilegeTypeType.UserAdministrator))
				throw new MissingPrivilegeException(PrivilegeTypeType.UserAdministrator);

			DBHandler dBHandler = new DBHandler();
			string _query = "Update doc set docactive = 0, docactiveto = @param1 where id = @param2";
			// docactiveto gets the local time of the call, and the document becomes inactive for
			// IsUserActive and UserLoginTaken.
			dBHandler.ExecuteNonQuery(_query, DateTime.Now, userAsParty.DocId);

			// Only the passed-in object is changed; the returned DTO holds a freshly read party
			// instead.
			userAsParty.PartyActive = false;

			// Create event and raise its creation
			PrivaVia.Utility.DomainEvents.Raise(new UserDeactivatedDomainEvent(uinf, userAsParty.DocId.Value));

			// Removing the staff id from the all-employee group is undone by CreateEmployeeGroup
			// in ReactivateUser.
			EmployeeHandler.DeleteEmployeeFromGroup(staffId, AllEmployeeAccessGroup);

			var uavr = new UserEventLogHandler();
			uavr.LogUserDeactivated(staffId);

			// Get deactivated EsdhParty
			EsdhParty panew = EsdhPartyHandler.GetUserAsEsdhParty(userAsParty.MembershipOrganizationId, userAsParty.DocId.Value, uinf, true, false);
			return new DeactivateUserDTO { UpdatedUser = panew };
		}

		public static void ReactivateUser(int docId, int staffId, EsdhUserInfo uinf)
		{
			ValidateIsUserAdministrator(uinf);

			string _query = "update doc set docactive = 1, docactiveto = @param1 where id = @param2";

			DBHandler dBHandler = new DBHandler();
			// DateTime.MaxValue marks the document as active with no end.
			dBHandler.ExecuteNonQuery(_query, DateTime.MaxValue, docId);

			PrivaVia.Utility.DomainEvents.Raise(new UserReactivatedDomainEvent(uinf, docId));

			EmployeeHandler.CreateEmployeeGroup(staffId, AllEmployeeAccessGroup);

			var uavr = new UserEventLogHandler();
			uavr.LogUserReactivated(staffId);
		}

		public static ReactivateUserDTO ReactivateUser(EsdhParty p, EsdhUserInfo uinf)
		{
			int? staffId = null;
			var membershipApi = new MembershipEsdhApi(uinf);
			// Stored memberships are revalidated, because another user may have taken a
			// one-per-user role while this one was inactive.
			var memberships = membershipApi.GetMemberships(p.DocId.Value);

			if (p != null && p.DocId != null)
				staffId = GetStaffId(p.DocId.Value);
			else
				throw new ValidationException(_("User {0} does not appear to have a Doc Id.", p.Name));

			if (staffId == null || !staffId.HasValue)
				throw new ValidationException(_("Could not retrieve 'staff id' for user {0}", p.Name));

			var employee = EmployeeHandler.GetEmployee((int)staffId);
			if (employee == null || string.IsNullOrEmpty(employee.Login))
				throw new ValidationException(_("Could not find login for the deactivated user {0}", p.Name));

			// Validate user data
			ValidateProposedLoginChange(p.DocId, employee.Login);
			ValidateProposedMembershipChanges(p.DocId, memberships, uinf);

			UserHandler.ReactivateUser(p.DocId.Value, staffId.Value, uinf);

			// Validate and possibliy throw Exception : Not a valid user according to license count
			(bool licenseOk, var productServiceRole) = RolePrivilegeHandler.ValidateUserPrivileges(staffId.Value);
			if (!licenseOk) // Price plan does not allow this user to be activated
				throw new ValidationException(_("Could not reactivate user as that would violate the allowed number of licenses for '{0}'", productServiceRole));

			// Get activated EsdhParty
			EsdhParty panewa = EsdhPartyHandler.GetUserAsEsdhParty(p.MembershipOrganizationId, p.DocId.Value, uinf, true, false);
            return new ReactivateUserDTO{ UpdatedUser = panewa };
		}

		public static int EnsureUserHasOnBehalfOfApproverGroup(UserIdentification user, EsdhUserInfo uinf)
		{
			// Returns the existing group id, or creates a group and stores its id when none is
			// set.
			var approverGroupIdIfExists = GetOnBehalfOfApproverGroupId(user, uinf);

			if (approverGroupIdIfExists.HasValue)
			{
				return approverGroupIdIfExists.Value;
			}
			return CreateOnBehalfOfApproverGroup(user, uinf);
		}

		public static int? GetOnBehalfOfApproverGroupId(UserIdentification user, EsdhUserInfo uinf)
		{
			int staffId = new UserIdEvaluator(user).StaffId;
			var sql = "select OnBehalfOfApproverGroupId from userdetails where StaffId = @staffId";

			var command = new DBCommand(new DBHandler(), sql);

			var result = command
				.Parameter("@staffId", staffId)
				.Scalar<object>();
			// null means no userDetails row; DBNull.Value means the row exists but has no group
			// set.
			if (result == DBNull.Value || result == null)
				return null;
			// result is either DBNull.Value or int - it cannot be another type because of the primary and foreign keys 
			else
				return (int)result;
		}

		private static int CreateOnBehalfOfApproverGroup(UserIdentification user, EsdhUserInfo uinf)
		{
			int staffId = new UserIdEvaluator(user).StaffId;
			var docTitle = GetDocTitleFromStaffId(staffId);
			// Example: a user titled Clerk gets a group named Clerk-approver described as On
			// behalf of approvals for Clerk.
			var groupId = GroupHandler.CreateGroup($"{docTitle}-approver", $"On behalf of approvals for {docTitle}");

			var sql = "update userdetails set OnBehalfOfApproverGroupId = @groupId where StaffId = @staffId";

			var command = new DBCommand(new DBHandler(), sql);

			command
				.Parameter("@groupId", groupId)
				.Parameter("@staffId", staffId)
				.Execute();

			return groupId;
		}

		public static int? TryGetStaffIdFromMailServerAccount(string mailserverAccountId)
		{
			var sql = @"SELECT StaffId
                       FROM [User] 
                      WHERE MailServerAccountId = @mailServerAccountId 
                        AND DocActive = 1";

			// Only active users match, so a deactivated user's mail account id resolves to null.
			var staffId = new DBCommand(new DBHandler(), sql)
							.Parameter("@mailServerAccountId", mailserverAccountId)
							.Scalar<object>();

			if (staffId == DBNull.Value || staffId == null)
				return null;
			// staffId is either DBNull.Value or int - it cannot be another type because of the primary and foreign keys 
			else
				return (int)staffId;
		}

		public static User TryGetUser(int staffId)
		{
			// ReadSingleNullable returns null when no user has the staff id; GetUser turns that
			// into UnknownUserException.
			return GetHandler().ReadSingleNullable($"StaffId = @param1", staffId);
		}

		public static User GetUser(int staffId)
		{
			var user = TryGetUser(staffId);
			if (user == null)
				throw new UnknownUserException($"Unable to find F2 user with staffId {staffId}");
			return user;
		}

        public static User GetUserById(int userId)
        {
            var user = GetHandler().Get(userId);
            if (user == null)
                throw new UnknownUserException($"Unable to find F2 user with userId {userId}");
            return user;
        }

        /// <summary>
        /// Runs ValidateCheckEmailSettings after the base hooks on both create and update, so no
        /// write through GetHandler stores CheckMailbox and AlwaysUseMailbox both true.
        /// </summary>
        private class UserNotificationReceiver : NotificationReceiver
        {
            public override void BeforeCreate(object obj)
            {
                base.BeforeCreate(obj);
                ValidateCheckEmailSettings((User)obj);
            }

            public override void BeforeUpdate(object obj, object original)
            {
                base.BeforeUpdate(obj, original);
                ValidateCheckEmailSettings((User)obj);
            }
        }
	}
}
