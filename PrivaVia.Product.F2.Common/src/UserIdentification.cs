namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// Holds exactly one of the two ids, chosen by IdType; the other field stays 0.
	/// </summary>
	public class UserIdentification
	{
		public enum IdEnumType
		{
			UserId, StaffId
		}
		/// <summary>
		/// Either UserdId or StatffId - decends on IdType
		/// </summary>
		public IdEnumType IdType { get; set; }

		/// <summary>
		/// Only set data if IdType == UserId
		/// </summary>
		public int UserId { get; set; }

		/// <summary>
		/// Only set data if IdType == StaffId
		/// </summary>
		public int StaffId { get; set; }

		private UserIdentification()
		{

		}
		/// <summary>
		/// Private, so instances come only from the named factories, which makes the id kind
		/// explicit at every call site.
		/// </summary>
		private UserIdentification(int id, IdEnumType idType)
		{
			this.IdType = idType;
			if (this.IdType == IdEnumType.UserId)
				UserId = id;
			else
				StaffId = id;
		}

		public override string ToString()
		{
			//since both idType and userId are internal sizes, we just print the values
			if (IdType == IdEnumType.UserId)
				return string.Format("UserId: {0}", UserId);
			else
				return string.Format("StaffId: {0}", StaffId);
		}

		/// <summary>
		/// Make sure that userId is not mistaken for staffId or msgId because msgId is just long wich can be converted to int
		/// </summary>
		public static UserIdentification FromUserId(int userId)
		{
			return new UserIdentification(userId, IdEnumType.UserId);
		}
		/// <summary>
		/// Make sure that staffId is not mistaken for userId or msgId because msgId is just long wich can be converted to int
		/// </summary>
		public static UserIdentification FromStaffId(int staffId)
		{
			return new UserIdentification(staffId, IdEnumType.StaffId);
		}
	}
}
