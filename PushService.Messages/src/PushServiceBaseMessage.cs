/*
 * Abstract base for push notifications aimed at a user doc id. It defaults to a UTC trigger time,
 * non-silent and normal priority. Subclasses must supply a type, custom payload items and template
 * merge data. Its log properties add the message type and DocId to the base set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using PushService.Common;

namespace PushService.Messages
{
    public abstract class PushServiceBaseMessage : PushServiceBaseItem
    {
        public int DocId { get; set; }
        public string OriginatingClientHash { get; set; }
        public bool SilentNotification { get; set; }
        public bool HighPriority { get; set; }

        //Parameterfri konstruktør er nødvendig for at kunne løse binding
        public PushServiceBaseMessage()
        {
            TriggerTime = DateTime.UtcNow;
            SilentNotification = false;
            HighPriority = false;
        }

        /// <summary>
        /// XML serialization skips it, and subclasses rebuild it from their own properties on each
        /// read.
        /// </summary>
        [XmlIgnore]
        public abstract Dictionary<string, object> CustomItems { get; }

        public abstract PushNotificationMessageType Type { get; }

        /// <summary>
        /// In the shown subclasses this may be null or an empty table when no template text is
        /// built.
        /// </summary>
        public abstract Hashtable GenerateTemplateMergeData();

        [XmlIgnore]
        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["MessageType"] = Type.ToString();
                properties["DocId"] = DocId;

                return properties;
            }
        }
    }
}
