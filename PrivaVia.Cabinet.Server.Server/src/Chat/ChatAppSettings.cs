/*
 * Declares three client-visible database settings that control chat expiry. One is a main switch
 * for automatic deletion, one decides whether new chats are marked to expire, and one sets how
 * many days an expiring chat is kept after its last activity. All three need the F2Setter
 * privilege and belong to the Chat group. Both switches default to off, and the retention defaults
 * to 365 days.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.Chat;

/// <summary>
/// Settings for the automatic deletion of inactive chats; all are off unless turned on.
/// </summary>
public class ChatAppSettings
{
	public static readonly DBAppSetting<bool> AutoDeleteChatsEnabled = new DBAppSetting<bool>("AutoDeleteChatsEnabled",
		false, "Determines whether chats that have been inactive for the retention period are deleted automatically",
		(int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.Chat, DBAppSettingFlagEnum.ClientSetting);

	public static readonly DBAppSetting<bool> SetNewChatsToExpireAutomatically = new DBAppSetting<bool>("SetNewChatsToExpireAutomatically",
		false, "Determines whether new chats are marked to expire, when automatic deletion of chats is enabled",
		(int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.Chat, DBAppSettingFlagEnum.ClientSetting);

	/// <summary>
	/// With the default, an expiring chat last active on day 0 is kept through day 365 before it
	/// becomes due for deletion.
	/// </summary>
	public static readonly DBAppSetting<int> InactiveChatsRetentionDays = new DBAppSetting<int>("InactiveChatsRetentionDays",
		365, "Number of days a chat that expires is kept after its last activity before it is deleted",
		(int)DBAppSettingPrivileges.F2Setter, DBAppSettingGroupEnum.Chat, DBAppSettingFlagEnum.ClientSetting);
}
