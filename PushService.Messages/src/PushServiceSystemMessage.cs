/*
 * System-wide notice with an id, a title, HTML text and a message type. Its merge data is the
 * object's own properties plus a localized type label and a plain-text body made from the HTML.
 * The payload sends only the type and the system message type, both as integers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PushService.Common;
using SystemMessage = PrivaVia.Product.F2.Common.SystemMessage;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PushService.Messages
{
    public class PushServiceSystemMessage : PushServiceBaseMessage
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public SystemMessage.SystemMessageType SystemMessageType { get; set; }

        public override Hashtable GenerateTemplateMergeData()
        {
            Hashtable result = HashtableUtil.ConvertObjectToHashtable(this);

            result[@"type"] = _(@"System Message");
            result[@"Type"] = _(@"System Message");
            // Templates get a plain-text form of the HTML Text; Add throws if the conversion
            // already produced a body key.
            result.Add(@"body", HtmlToText.ConvertHtml(Text));

            return result;
        }

        public override Dictionary<string, object> CustomItems => new Dictionary<string, object>
        {
            { "Type", (int) Type },
            { "SystemMessageType", (int) SystemMessageType },
        };

        public override PushNotificationMessageType Type => PushNotificationMessageType.System;
    }
}
