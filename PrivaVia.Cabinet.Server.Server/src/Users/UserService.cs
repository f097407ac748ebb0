using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using CuttingEdge.Conditions;
using PrivaVia.Functional;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.PartyProperties;
using PrivaVia.Product.F2.Common.PartyProperties.Args;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Product.F2.Common.Users;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.Parsing;
using PrivaVia.Cabinet.Server.Server.PartyProperties;
using PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing;

namespace PrivaVia.Cabinet.Server.Server.Users
{
	/// <summary>
	/// Wraps user updates for the current caller, checking each requested field against its dialog
	/// definition before anything is saved.
	/// </summary>
	public class UserService
	{
		private ICurrentUserInformation _currentUserInformation;
		private MembershipEsdhApi _membershipEsdhApi;
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		private ICurrentUserInformation CurrentUserInformation
		{
			get
			{
				if (_currentUserInformation == null)
				{
					// Resolved on first use and cached for the life of this instance, so one
					// service object keeps the context it first saw.
					_currentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
				}
				return _currentUserInformation;
			}
		}
		
		private MembershipEsdhApi MembershipEsdhApi
		{
			get
			{
				if (_membershipEsdhApi == null)
				{
					// Built once from the current user at first use; later changes to the current
					// user do not reach this cached instance.
					_membershipEsdhApi = new MembershipEsdhApi(CurrentUser);
				}
				return _membershipEsdhApi;
			}
		}
		
		private EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

		/// <summary>
		/// Updates some given user properties. MembershipProperties are not properties that can be updated through this method.
		/// </summary>
		/// <param name="args">User properties argument set.</param>
		/// <returns><see cref="EsdhParty"/></returns>
		public EsdhParty UpdateUser(SaveUserPropertiesArgs args)
		{
			//get all properties that can be set for users:
			var propertyFields =
				new PartyPropertiesType[] { PartyPropertiesType.User }
				.ToList()
				.Select(t => new PartyDialogsParser().GetPartyDialog(t))
				.SelectMany(definition => definition.Tabs)
				.SelectMany(tab => tab.Sections)
				.SelectMany(section => section.DataFields)
				.ToDictionary(propertyField => propertyField.Name.ToLowerInvariant());

			//match each property we want to set with it's definition:
			var propertiesToSet = args.Args
				.Select(arg => (arg: arg, field: propertyFields[arg.GetFieldName().ToLowerInvariant()]));
			// An argument key with no matching field definition throws KeyNotFoundException here,
			// since the lookup is by lower-cased name.
			var customPropertiesToSet = args.CustomArgs
				.Select(arg => (arg: arg, field: propertyFields[arg.Key.ToLowerInvariant()]));

			var partyPropertiesService = new PartyPropertiesService();
			// Computed once per call; each field's editability is still decided by its own
			// expression below.
			bool isUserAdministratorCurrent = UserHandler.IsUserAdministrator(CurrentUser);

			// Throws on the first field that is not editable, so no property is populated unless
			// every requested field passes.
			void validatePrivileges(PartyDialogDataFieldDefinition field)
			{
				var isEditable = partyPropertiesService
					.ParseAndEvaluateIsEditable(
						propertiesSubject: PartyPropertiesType.User,
						isEditable: field.IsEditable,
						type: ElementType.DataField,
						fieldName: field.Name,
						partyDocId: args.PartyDocId)
					.Apply(result => result.GetValueOrDefault());

				//if property can't be edited for user, throw an exception
				if (!isEditable)
				{
					// A null evaluation result counts as not editable, because GetValueOrDefault
					// yields false.
					throw new MissingPrivilegesException(
						_("You do not have sufficient privileges to alter the user properties."), false,
						true, new List<PrivilegeTypeType>
						{
							PrivilegeTypeType.CanEditSelectUserProperties,
							PrivilegeTypeType.UserAdministrator
						});
				}
			}

			//run validation for normal properties:
			foreach (var (arg, field) in propertiesToSet)
			{
				// These sequences are lazy, so the field lookups run here while enumerating, and
				// again when populating below.
				validatePrivileges(field);
			}

			//run validation for custom properties
			foreach (var (arg, field) in customPropertiesToSet)
			{
				validatePrivileges(field);
			}
			
			//populate party with properties:
			var party = EsdhPartyHandler.GetPartyFromPartyRegistry(args.PartyDocId.Value, CurrentUser);
			// Every field has passed validation by this point; the party is changed only in memory
			// until the update below.
			partyPropertiesService.PopulatePartyAndHandleSpecialFieldsFromArgs(party, 
				propertiesToSet.Select(pair => pair.arg),
				customPropertiesToSet.Select(pair => pair.arg),
				args.DuplicateCPRConfirmed);

			//update user with the changes:
			UpdateUser(new UpdateUserArgs(party), uinf => { });
			
			//return party:
			return party;
		}
		
		/// <summary>
		/// Updates some given user properties. Memberships will only be updated if not null.
		/// </summary>
		/// <param name="args">The user properties, that should be updated.</param>
		/// <param name="validateUserPrivileges">
		/// Reference to method which validates privileges. 
		/// If it is null, <see cref="UserHandler.ValidateIsUserAdministrator(UserInfo)"/> will be called.
		/// </param>
		public void UpdateUser(UpdateUserArgs args, Action<EsdhUserInfo> validateUserPrivileges = null)
		{
			// These checks run before any lookup, so a bad argument fails fast without touching
			// memberships or the employee record.
			Condition.Requires(args, nameof(args)).IsNotNull();
			Condition.Requires(args.User, nameof(args.User)).IsNotNull();
			Condition.Requires(args.User.DocId, nameof(args.User.DocId)).IsNotNull();
			Condition.Requires(args.User.PartyCategory, nameof(args.User.PartyCategory)).IsEqualTo(PartyCategory.User);

			// Lazy so the employee is loaded at most once, and only when login or limited access
			// is missing from the arguments.
			var lazyUserEmployee = new Lazy<Employee>(() => GetEmployee(args.User.DocId.Value));

			// Null memberships mean keep the current ones: they are reloaded and passed back
			// unchanged.
			UserHandler.UpdateUser(
				userAsParty: args.User,
				memberships: args.Memberships ?? MembershipEsdhApi.GetMemberships(args.User.DocId.Value, null),
				login: args.Login ?? lazyUserEmployee.Value.Login,
				limitedUserAccess: args.LimitedUserAccess ?? lazyUserEmployee.Value.LimitedUserAccess,
				uinf: CurrentUser,
				validatePrivileges: validateUserPrivileges ?? UserHandler.ValidateIsUserAdministrator);
		}

		/// <summary>
		/// Returns a <see cref="EsdhParty"/> object for a given login name
		/// </summary>
		/// <param name="userLogin">String with login name</param>
		/// <param name="includeTeamOnlyMembers">If <c>true</c> then team only members are included</param>
		/// <returns><see cref="EsdhParty"/></returns>
		public EsdhParty GetUserAsEsdhParty(string userLogin, bool includeTeamOnlyMembers)
		{
			return EsdhPartyHandler.GetPartyFromLogin(userLogin, CurrentUser, includeTeamOnlyMembers);
		}

		/// <summary>
		/// Gets employee user information
		/// </summary>
		/// <param name="party"><see cref="EsdhParty"/></param>
		/// <returns><see cref="EsdhUserInfo"/></returns>
		public static EsdhUserInfo GetUserAsEsdhUserInfo(EsdhParty party)
		{
			return EmployeeHandler.GetCompleteUserInfoFromParty(party);
		}


		/// <summary>
		/// Gets the user by the given ID.
		/// </summary>
		public EsdhUserInfo GetUserAsEsdhUserInfo(int docId, int? organizationId)
		{
			return EmployeeHandler.GetCompleteUserInfo(docId, organizationId: organizationId);
		}

		/// <summary>
		/// Users are stored by document id but employees by staff id, so the staff id is looked up
		/// first.
		/// </summary>
		private Employee GetEmployee(int userDocId)
		{
			var staffId = UserHandler.GetStaffId(userDocId);
			var employee = EmployeeHandler.GetEmployee(staffId);

			return employee;
		}
	}
}
