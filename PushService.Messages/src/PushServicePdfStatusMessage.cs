/*
 * Silent notification that reports the PDF status of a node. Merge data is an empty table, and the
 * payload and the log carry the node id and the status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using PushService.Common;
using PrivaVia.PdfGenerator.Common.Domain;

namespace PushService.Messages
{
    public class PushServicePdfStatusMessage : PushServiceBaseMessage
    {
        public PushServicePdfStatusMessage()
        {
            // Runs after the base constructor, so it overrides that constructor's default of
            // false.
            SilentNotification = true;
        }

        public long NodeId { get; set; }
        public PdfStatusType PdfStatus { get; set; }

        public override Hashtable GenerateTemplateMergeData()
        {
            return new Hashtable();
        }

        public override Dictionary<string, object> CustomItems => new Dictionary<string, object>
        {
            { "Type", (int) Type },
            { "NodeId", NodeId },
            { "PdfStatus", (int) PdfStatus },
        };

        public override PushNotificationMessageType Type => PushNotificationMessageType.PdfStatus;

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["NodeId"] = NodeId;
                properties["PdfStatus"] = PdfStatus;

                return properties;
            }
        }
    }
}
