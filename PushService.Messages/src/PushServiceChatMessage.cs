/*
 * Chat notification for a dossier. Its template merge data is the object's own properties plus a
 * sender name and localized labels. Its payload carries the type, dossier id, chat id and the
 * dossier's last-updated time. Logging adds the chat id and chat type to the dossier-level
 * properties.
 */
using JetBrains.Annotations;
using PrivaVia.Product.F2.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using PushService.Common;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Utility;

namespace PushService.Messages
{
    public class PushServiceChatMessage : PushServiceDossierBaseMessage
    {
        /// <summary>
        /// Localizer delegate named _ so label strings read as _("text") calls.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long ChatId { get; [UsedImplicitly] set; }
        public F2Chat.F2ChatTypes ChatType { get; [UsedImplicitly] set; }
        public string ChatTitle { get; [UsedImplicitly] set; }
        public string ChatEntry { get; [UsedImplicitly] set; }


        public override Hashtable GenerateTemplateMergeData()
        {
            var fromName = From;
            var result = HashtableUtil.ConvertObjectToHashtable(this);
            // Add throws if the converted table already has that key, while type and Type below
            // are set by indexer and replace any existing entry.
            result.Add("fromText", fromName);
            result.Add("unreadStr", _(@"unread"));
            result.Add("unreadStrCap", _(@"Unread"));
            result[@"type"] = _(@"chat");
            result[@"Type"] = _(@"chat");
            result.Add("typeCap", _(@"Chat"));
            return result;
        }

        [XmlIgnore]
        public override Dictionary<string, object> CustomItems =>
            new Dictionary<string, object>
            {
                { "Type", (int) Type },
                { "DossierId", DossierId },
                { "ChatId", ChatId },
                { "LastChatEntryDate", LastUpdated },
            };

        public override PushNotificationMessageType Type => PushNotificationMessageType.Chat;

        [XmlIgnore]
        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["ChatId"] = ChatId;
                properties["ChatType"] = ChatType.ToString();

                return properties;
            }
        }
    }
}
