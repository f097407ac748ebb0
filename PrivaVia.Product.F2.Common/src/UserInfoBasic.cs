using System;

namespace PrivaVia.Product.F2.Common
{
	[Serializable]
	public class UserInfoBasic
	{
		public int StaffId { get; set; }
		public string Username { get; set; }
		public string Login { get; set; }
		public int? OrganizationId { get; set; }
		/// <summary>
		/// If user is employee - then this is chief in organization.
		/// If user is chief then this is head of authority.
		/// </summary>
		public int? AuthorityId { get; set; }

		/// <summary>
		/// The LogOnUser* fields describe the person actually logged on when acting for someone
		/// else; they are null when not impersonating.
		/// </summary>
		public int? LogOnUserStaffId { get; set; }
		public string LogOnUsername { get; set; }
		public string LogOnUserLogin { get; set; }

		public string ExternalActor { get; set; }
		
		public UserInfoBasic()
		{ }

		public UserInfoBasic(int id, string initials, string username)
		{
			this.StaffId = id;
			this.Login = initials;
			this.Username = username;
		}
		/// <summary>
		/// Returns true if StaffId != LogOnUserStaffId 
		/// </summary>
		public bool IsImpersonating
		{
			// A null LogOnUserStaffId means no impersonation, even though it differs from StaffId.
			get { return LogOnUserStaffId != null && LogOnUserStaffId != StaffId; }
		}
		/// <summary>
		/// Gives the login-string to be shown in the login screen
		/// The LogOnUserLogin can only be set in ImpersonateUserContext, see ImpersonateUserContext.LogOn for an example
		/// </summary>
		public string LoginDescription
		{
			// Example: LogOnUserLogin "ab" acting for Login "cd" gives "ab on behalf of cd".
			get { return IsImpersonating ? LogOnUserLogin + " on behalf of " + Login : Login; }
		}
        public string UserDescription
        {
            get { return IsImpersonating ? LogOnUsername + " on behalf of " + Username : Username; }
        }
    }
}
