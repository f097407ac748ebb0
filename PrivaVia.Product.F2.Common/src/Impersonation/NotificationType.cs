/*
 * Byte-sized notification targets for impersonation: the user's inbox, all unit inboxes, one
 * specific unit inbox, or none.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.Impersonation
{
	public enum NotificationType : byte
	{
		[Description("The user's inbox")]
		PersonalInbox,
		[Description("All of the user's unit inboxes")]
		UnitInboxes,
		[Description("Specific unit inbox")]
		SpecificUnitInbox,
		[Description("No notifications")]
		NoNotifications
	}
}
