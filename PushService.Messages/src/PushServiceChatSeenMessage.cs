/*
 * Tells clients that a chat has been seen. The payload carries the chat id and an optional last
 * entry date, no template merge data is produced, and the chat id is added to the logged base
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using PushService.Common;
using PrivaVia.Utility;

namespace PushService.Messages
{
    public class PushServiceChatSeenMessage : PushServiceBaseMessage
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long ChatId { get; [UsedImplicitly] set; }
        public DateTime? LastChatEntryDate { get; [UsedImplicitly] set; }

        /// <summary>
        /// Returns null rather than an empty table, so a caller that merges templates has to check
        /// for it.
        /// </summary>
        public override Hashtable GenerateTemplateMergeData() => null;

        public override Dictionary<string, object> CustomItems => new Dictionary<string, object>
        {
            { "Type", (int) Type },
            { "ChatId", ChatId },
            { "LastChatEntryDate", LastChatEntryDate },
        };

        public override PushNotificationMessageType Type => PushNotificationMessageType.ChatSeen;

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["ChatId"] = ChatId;

                return properties;
            }
        }
    }
}
