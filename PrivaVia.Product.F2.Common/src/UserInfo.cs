/*
 * Extends the basic user record with personal folder, client and session details, plus overridable
 * role checks that are false at this level.
 */
using System;
using System.Xml.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
	[Serializable]
    public class UserInfo : UserInfoBasic
    {
		public UserInfo()
			: base()
		{
		}
		public UserInfo(int staffid, string login, string username, long personalFolderNodeId)
			: base(staffid, login, username)
		{
			PersonalFolderNodeId = personalFolderNodeId;
		}
		public UserInfo(UserInfo userinfo)
		{
			// Copies properties from userinfo through ReflectionHelper instead of listing them
			// here.
			ReflectionHelper.MapPropertiesRecursive(userinfo, this);
		}

		public long PersonalFolderNodeId { get; set; }
		public int PersonalFolderQuota { get; set; }
		public string ClientHostAddress { get; set; }
		public string Language { get; set; }
		public DateTime? UrgentSetDateTime { get; set; }

		public virtual bool IsAdministrator
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsSystemUser
		{
			get
			{
				// Requires both staff id 0 and the exact, case-sensitive username "System".
				return this.StaffId == 0 && this.Username == "System";
			}
		}

		public virtual bool IsDocumentAdministrator
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Left out of XML serialization.
		/// </summary>
		[XmlIgnore]
		public Guid? SessionGuid { get; set; }

		public string GetSessionIdHash(string salt)
		{
			// Returns null when no session is set; otherwise an HMAC of the GUID's bytes, keyed
			// with the Base32-decoded salt.
			if (SessionGuid == null)
				return null;
			return CryptographicUtilities.GetHmac(SessionGuid.Value.ToByteArray(), Base32.ToByteArray(salt));
		}
	}
}
