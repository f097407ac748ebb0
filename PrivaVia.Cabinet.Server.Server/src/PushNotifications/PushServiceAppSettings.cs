/*
 * Declares the database-backed settings the push service reads: the Firebase key file name and the
 * TextMerge templates for the title and text of each kind of notification (dossier, chat, system
 * message, meeting). Each setting has a key prefixed "PushService.", a default value, a
 * description, a list holding 35 and one or more setting groups. The templates are stored with
 * every $ doubled, so a stored "$$title$$" reaches TextMerge as "$title$". The placeholder names
 * in a template must match the fields the push service merges in for that kind of message.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.PushNotifications
{
    public static class PushServiceAppSettings
    {
        /// <summary>
        /// Holds only the file name. The description says the file itself goes in the PushService
        /// Resources directory. The default name is a placeholder the deployment replaces with its
        /// own file.
        /// </summary>
        public static readonly DBAppSetting<string> FirebasePrivateKeyFile = new DBAppSetting<string>("PushService.FirebasePrivateKeyFile",
                                                                                                   "FIREBASE_PRIVATE_KEY_FILE.json",
                                                                                                   "Private key file for Firebase, used for push notifications via Firebase Cloud Messaging (FCM). Filename only; file should be placed in PushService\\Resources directory.",
                                                                                                   new List<int> { 35 },
                                                                                                   new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Push, DBAppSettingGroupEnum.Chat });

        /// <summary>
        /// With the $ unescaped, the default uses fromText as the title. When fromText has length
        /// zero it falls back to Type, so a dossier with no sender text still gets a title.
        /// </summary>
        public static readonly DBAppSetting<string> DossierTitleTemplate = new DBAppSetting<string>("PushService.DossierTitleTemplate",
                                                                                                      "$$[ if len(fromText) = 0 ]$$$$Type$$$$[ else ]$$$$fromText$$$$[ end ]$$",
                                                                                                      "Template for push messages: Title of notification for new dossier. See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Push, DBAppSettingGroupEnum.Chat });
		/// <summary>
		/// By default the text merges DossierTitle and Reason. Reason corresponds to the reason
		/// passed to CreateDossierPushMessage.
		/// </summary>
		public static readonly DBAppSetting<string> DossierTextTemplate = new DBAppSetting<string>("PushService.DossierTextTemplate",
                                                                                                      "$$DossierTitle$$$$ (:Reason:)$$",
                                                                                                      "Template for push messages: Text of notification for new dossier. See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Push, DBAppSettingGroupEnum.Chat });
		/// <summary>
		/// By default the title merges ChatTitle and DossierTitle, joined by a bullet.
		/// </summary>
		public static readonly DBAppSetting<string> ChatTitleTemplate = new DBAppSetting<string>("PushService.ChatTitleTemplate",
                                                                                                      "$$ChatTitle: • $$$$DossierTitle$$",
                                                                                                      "Template for push messages: Title of notification for new chat. See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Push, DBAppSettingGroupEnum.Chat });
		/// <summary>
		/// By default the text is the sender (fromText) followed by the chat entry. The entry is
		/// the latestChatEntry given to CreateChatPushMessage.
		/// </summary>
		public static readonly DBAppSetting<string> ChatTextTemplate = new DBAppSetting<string>("PushService.ChatTextTemplate",
                                                                                                      "$$fromText$$: $$ChatEntry$$",
                                                                                                      "Template for push messages: Text of notification for new chat. See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Push, DBAppSettingGroupEnum.Chat });
        /// <summary>
        /// By default the title joins the message Type and Title with a colon.
        /// </summary>
        public static readonly DBAppSetting<string> SystemMessageTitleTemplate = new DBAppSetting<string>("PushService.SystemMessageTitleTemplate",
                                                                                                      "$$Type$$: $$Title$$",
                                                                                                      "Template for push messages: Title of notification for system message. See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Push, DBAppSettingGroupEnum.Chat });
        /// <summary>
        /// By default the text is only the merged body. The push message's Text is already plain
        /// text, cut to 1200 characters by GetSystemMessageText.
        /// </summary>
        public static readonly DBAppSetting<string> SystemMessageTextTemplate = new DBAppSetting<string>("PushService.SystemMessageTextTemplate",
                                                                                                      "$$body$$",
                                                                                                      "Template for push messages: Text of notification for system message. See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Push, DBAppSettingGroupEnum.Chat });
        /// <summary>
        /// Unlike the templates above, the two meeting templates are registered only in the Chat
        /// group. The default uses the lowercase placeholder title.
        /// </summary>
        public static readonly DBAppSetting<string> MeetingTitleTemplate = new DBAppSetting<string>("PushService.MeetingTitleTemplate",
                                                                                                      "$$title$$",
                                                                                                      "Template for push messages: Title of notification for new or changed meeting (F2 Manager). See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Chat });
        /// <summary>
        /// By default the text merges type and time, separated by a bullet.
        /// </summary>
        public static readonly DBAppSetting<string> MeetingTextTemplate = new DBAppSetting<string>("PushService.MeetingTextTemplate",
                                                                                                      "$$type$$ • $$time$$",
                                                                                                      "Template for push messages: Text of notification for new or changed meeting (F2 Manager). See TextMerge manual for syntax help. Note that $ is escaped as $$ for DBAppSettings.",
                                                                                                      new List<int> { 35 },
                                                                                                      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.Chat });
    }
}
