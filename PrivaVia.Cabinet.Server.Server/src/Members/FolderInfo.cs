using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Security.Authentication;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Members
{
	/// <summary>
	/// Hämtar info om organisationsmappar
	/// </summary>
	public class FolderInfo
	{
		/// <summary>
		/// Shorthand for the file localizer, so localized strings read as _(key).
		/// </summary>
		private static LocalizeFormatDelegate _;

		static FolderInfo()
		{
			_ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
		}

		/// <summary>
		///     Hämtar lista av organisationsmappar som tillhör organisationsenheterna kopplade till en användare baserad på DocId
		/// </summary>
		/// <param name="userDocId">Användarens id i DOCUMENT</param>
		public static List<OrganizationTrustFolder> GetUserOrganizationFoldersByUserDocId(int userDocId)
		{
			var staffId = UserHandler.GetStaffId(userDocId);

			return GetUserOrganizationFolders(staffId);
		}

		/// <summary>
		/// Hämtar lista på organisationsmappar som tillhör organisationsenheterna kopplade till ett set användare baserat på deras DocIds
		/// </summary>
		public static List<UserOrganizationTrustFolders> GetUserOrganizationFoldersByDocIds(List<int> docIds)
		{
			var res = new List<UserOrganizationTrustFolders>();

			// Builds one entry per docId in input order. Duplicate docIds give duplicate entries,
			// each looked up again.
			foreach (var docId in docIds)
			{

				var folders = new UserOrganizationTrustFolders { UserDocId = docId };

				var staffId = UserHandler.GetStaffId(docId);

				folders.OrganizationTrustFolders = GetUserOrganizationFolders(staffId);

				res.Add(folders);
			}

			return res;
		}

		/// <summary>
		///     Hämtar lista av organisationsmappar som tillhör organisationsenheterna kopplade till en användare baserad på STAFFID
		/// </summary>
		public static List<OrganizationTrustFolder> GetUserOrganizationFolders(int staffId)
		{
			var dt = MembershipEsdhApi.GetJobMemberships(staffId, null);

			var res = new List<OrganizationTrustFolder>(dt.Rows.Count);
			// A null orgInitials or organizationEMail becomes "", and a null
			// organizationfolderNode becomes 0. Every other column is cast directly, so a null in
			// any of them throws.
			for (var i = 0; i < dt.Rows.Count; i++) res.Add(new OrganizationTrustFolder((int)dt.Rows[i]["orgId"], (string)dt.Rows[i]["orgName"],
				(string)(dt.Rows[i]["orgInitials"] == DBNull.Value ? "" : dt.Rows[i]["orgInitials"]), (string)dt.Rows[i]["trustName"],
				dt.Rows[i]["organizationfolderNode"] == DBNull.Value ? 0 : (long)dt.Rows[i]["organizationfolderNode"],
				(string)(dt.Rows[i]["organizationEMail"] == DBNull.Value ? "" : dt.Rows[i]["organizationEMail"]), (int)dt.Rows[i]["id"],
				(DateTime)dt.Rows[i]["startDate"], (bool)dt.Rows[i]["isDecentral"]));

			foreach (var folder in res)
			{
				// Role names are passed through the localizer with the "#Role{noext}" key suffix.
				// Empty role names are left as they are.
				if (!string.IsNullOrEmpty(folder.RoleName))
					folder.RoleName = _(folder.RoleName + "#Role{noext}");
			}

			return res;
		}

		/// <summary>
		///     Hämtar lista av organisationsmappar som tillhör organisationsenheterna kopplade till en användare baserad på STAFFID
		/// </summary>
		/// <param name="staffId">Användarens STAFFID</param>
		/// <param name="login">True om det rör sig om ett inlogg.</param>
		/// <param name="language">Språk (Null eller tom sträng om ingen specifik språkinställning ska användas)</param>
		public static List<OrganizationTrustFolder> GetUserOrganizationFolders(int staffId, bool login, string language)
		{
			// Setting the language changes FileLocalizer.Default for every later caller, not just
			// this request, and it must happen before the role names are localized.
			if (!string.IsNullOrEmpty(language))
				FileLocalizer.Default.LanguageService.CurrentLanguage = language;

			var userOrgFolders =  GetUserOrganizationFolders(staffId);

			if(login)
			{
				// At login the whole list is returned as soon as one membership is not decentral.
				// If every membership is decentral, or there are none, an empty list is returned
				// instead.
				foreach (OrganizationTrustFolder orgFolder in userOrgFolders)
					if(!orgFolder.IsDecentral)
						return userOrgFolders;

				return new List<OrganizationTrustFolder>();
			}

			return userOrgFolders;
		}

		/// <summary>
		/// Gets the current default organization for a user, and if not set, selects the earliest used one.
		/// </summary>
		public static OrganizationTrustFolder GetDefaultOrganizationFolder(EsdhUserInfo uinf)
		{
			List<OrganizationTrustFolder> uof = GetUserOrganizationFolders(uinf.StaffId);
			return GetDefaultOrganizationFolder(uinf, uof);
		}

		/// <summary>
		/// Gets the current default organization for a user, and if not set, selects the earliest used one.
		/// </summary>
		/// <param name="userOrganizationFolders">List of user memberships, sorted by start date.</param>
		public static OrganizationTrustFolder GetDefaultOrganizationFolder(EsdhUserInfo uinf, List<OrganizationTrustFolder> userOrganizationFolders)
		{
			Condition.Requires(uinf, "uinf").IsNotNull();
			// An empty membership list is rejected here, so the earliest-start fallback always has
			// a first element.
			Condition.Requires(userOrganizationFolders, "userOrganizationFolders").IsNotEmpty();

			F2UserSettingsHandler fsh = new F2UserSettingsHandler(uinf);
			F2UserSettings userSettings = fsh.GetSettingsForUser(0, null);

			// A saved DefaultJobRole_MembershipId that no longer matches any current membership
			// falls through to the earliest-start fallback below.
			OrganizationTrustFolder preferredOrgFolder = userOrganizationFolders.FirstOrDefault(o => o.MembershipId == userSettings.DefaultJobRole_MembershipId);
			if (preferredOrgFolder != null)
				return preferredOrgFolder;

			// Sorts the caller's list in place by membership start date, so the passed list is
			// reordered. Only reached when no membership matches the saved preference.
			userOrganizationFolders.Sort((f1,f2) => f1.MembershipStartDate.CompareTo(f2.MembershipStartDate));

			OrganizationTrustFolder orgNewDefaultFolder = userOrganizationFolders.FirstOrDefault();

			// Turning the role chooser on is saved only when the default came from the fallback
			// and the flag was still off, so repeated calls write at most once.
			if (!userSettings.ShowRoleChooserAtLogin)
			{
				userSettings.ShowRoleChooserAtLogin = true;
				fsh.SaveSettingsForUser(userSettings);
			}

			return orgNewDefaultFolder;
		}
	}
}
