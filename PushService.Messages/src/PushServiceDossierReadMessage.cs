/*
 * Tells clients that a dossier has been read. The payload carries the type and dossier id, no
 * template merge data is produced, and DossierId is added to the logged properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using PushService.Common;
using PrivaVia.Utility;

namespace PushService.Messages
{
    public class PushServiceDossierReadMessage : PushServiceBaseMessage
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Declared here because this class derives directly from the base message, not from the
        /// dossier base message.
        /// </summary>
        public long DossierId { get; [UsedImplicitly] set; }

        /// <summary>
        /// Null, not an empty table.
        /// </summary>
        public override Hashtable GenerateTemplateMergeData() => null;

        public override Dictionary<string, object> CustomItems => new Dictionary<string, object>
        {
            { "Type", (int) Type },
            { "DossierId", DossierId },
        };

        public override PushNotificationMessageType Type => PushNotificationMessageType.DossierRead;

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["DossierId"] = DossierId;

                return properties;
            }
        }
    }
}
