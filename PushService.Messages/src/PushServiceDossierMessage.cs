/*
 * Dossier notification carrying content, reason, mail details and who last updated or is
 * responsible for the dossier. Its merge data starts from the object's own properties and adds
 * localized labels and a sender name. Its payload sends only the type and the dossier id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using JetBrains.Annotations;
using PushService.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PushService.Messages
{
    public class PushServiceDossierMessage : PushServiceDossierBaseMessage
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public string Content { get; [UsedImplicitly] set; }
        public string Reason { get; [UsedImplicitly] set; }
        public DateTime? MailReceivedDate { get; [UsedImplicitly] set; }
        public bool IsEmail { get; [UsedImplicitly] set; }
        public string LastUpdatedBy { get; [UsedImplicitly] set; }
        public string Responsible { get; [UsedImplicitly] set; }

        public override Hashtable GenerateTemplateMergeData()
        {
            // Falls back to Responsible only when From is null; an empty From is kept as it is.
            var fromName = From ?? Responsible;

            var result = HashtableUtil.ConvertObjectToHashtable(this);
            result.Add("unreadStr", _(@"unread"));
            result.Add("unreadStrCap", _(@"Unread"));
            // These are set by indexer, so they replace any entry the conversion produced, while
            // the Add calls throw on a key that already exists.
            result[@"type"] = _(@"dossier");
            result[@"Type"] = _(@"dossier");
            result.Add("typeCap", _(@"Dossier"));
            result.Add("fromText", fromName);
            return result;
        }

        [XmlIgnore]
        public override Dictionary<string, object> CustomItems =>
            new Dictionary<string, object>
            {
                { "Type", (int) Type },
                { "DossierId", DossierId },
            };

        public override PushNotificationMessageType Type => PushNotificationMessageType.Dossier;
    }
}
